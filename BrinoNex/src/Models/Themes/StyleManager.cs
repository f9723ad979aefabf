/*
 * Lazily creates one shared holder for a WPF Style, which any caller can read or replace.
 */
using System.Windows;

namespace BrinoNex.Models.Themes
{
    public class StyleManager
    {
        static private StyleManager _instance;
        /// <summary>
        /// Being private, GetInstance is the only way to get an instance.
        /// </summary>
        private StyleManager()
        {
        }
        public Style Style { get; set; }

        static public StyleManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new StyleManager();
            }
            return _instance;
        }
    }
}
