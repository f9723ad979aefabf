/*
 * An audio endpoint record whose values are fixed at construction, except ApoType, which can be
 * changed later; ToString leaves out IsDefault.
 */
using System;

namespace BrinoNex.Common.Models
{
    public class ScAudioDevice
    {
        public ScAudioDevice(string Name, Guid Id, string ApoType, bool IsDefault)
        {
            this.Name = Name;
            this.Id = Id;
            this.ApoType = ApoType;
            this.IsDefault = IsDefault;
        }

        public string Name {get;}
        public Guid Id {get;}
        public string ApoType { get; set;}
        public bool IsDefault { get; }

        public override string ToString()
        {
            return $"Name:{Name} GUID:{Id} ApoType:{ApoType}";
        }


    }
}
