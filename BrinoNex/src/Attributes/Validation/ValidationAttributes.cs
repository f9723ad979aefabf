using System;
using System.ComponentModel.DataAnnotations;

namespace BrinoNex.Attributes.Validation
{
    /// <summary>
    /// A string that System.Version parses; null is left to [Required].
    /// </summary>
    public class ValidVersionAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            return value == null || (value is string text && Version.TryParse(text, out _));
        }
    }

    /// <summary>
    /// A URL or path ending in the extension; null is left to [Required].
    /// </summary>
    public class HasExtensionAttribute : ValidationAttribute
    {
        private readonly string extension;

        public HasExtensionAttribute(string extension)
        {
            this.extension = extension;
        }

        public override bool IsValid(object value)
        {
            if (value == null)
            {
                return true;
            }
            var text = value as string;
            if (text == null)
            {
                return false;
            }
            var path = Uri.TryCreate(text, UriKind.Absolute, out var uri) ? uri.AbsolutePath : text;
            return path.EndsWith(extension, StringComparison.OrdinalIgnoreCase);
        }
    }
}
