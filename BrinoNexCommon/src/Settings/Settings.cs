/*
 * Root object written to the settings file; both lists start empty, and the static FirstUser
 * belongs to the type, so Json.NET skips it when writing an instance.
 */
using BrinoNex.Common.Models;
using System.Collections.Generic;

namespace BrinoNex.Common.Settings
{
    public class Settings
    {
        public List<ScUser> Users { get; set; } =  new List<ScUser>();
        public List<ScAudioDevice> Devices { get; set; } = new List<ScAudioDevice>();
        public static ScUser FirstUser { get; set; } = new ScUser("F4F7329D-666B-4ECB-SONIC-F3BF4B87D763");
    }
}
