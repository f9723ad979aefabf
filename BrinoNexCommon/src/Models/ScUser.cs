/*
 * Per-user flags and preferences stored in the settings file and keyed by Id; every setting
 * defaults to false except Transparency, which defaults to 1.0.
 */
using System.Xml.Serialization;

namespace BrinoNex.Common.Models
{
    public class ScUser
    {
        public ScUser(string id, bool onGotItWatched=false, bool onBoardingWatched=false, bool wizardShown=false,
            bool wizardCompleted=false, bool rememberMe=false, double transparency=1.0, bool openAtLogin=false)
        {
            Id = id;
            GotItWatched = onGotItWatched;
            OnBoardingWatched = onBoardingWatched;
            WizardShown = wizardShown;
            WizardCompleted = wizardCompleted;
            RememberMe = rememberMe;
            Transparency = transparency;
            OpenAtLogin = openAtLogin;
        }

        public bool GotItWatched{get;set;}
        public bool OnBoardingWatched { get; set; }
        public bool WizardShown { get; set; }
        public bool WizardCompleted { get; set; }
        public bool RememberMe { get; set; }
        public double Transparency { get; set; }
        public bool OpenAtLogin { get; set; }
        
        /// <summary>
        /// Id is the one field that SaveUserSettings never overwrites on an existing entry, because
        /// it is the lookup key.
        /// </summary>
        public string Id { get; set; }
    }
}
