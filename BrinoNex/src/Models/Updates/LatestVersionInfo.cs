/*
 * Holds one available update as read from JSON: a version string, an optional description and
 * installer URLs for 64-bit and 32-bit systems. Url and ParsedVersion are computed and left out of
 * JSON. The validation attributes require a valid version and an .msi URL. GetUserMessage builds
 * the confirmation text shown before installing.
 */
using Newtonsoft.Json;
using BrinoNex.Attributes.Validation;
using System;
using System.ComponentModel.DataAnnotations;
using System.Text;

namespace BrinoNex.Models.Updates
{
	public class LatestVersionInfo
	{
		[Required]
		[ValidVersion]
		public string Version { get; set; }
		
		public string Description { get; set; }

        public string X64Url { get; set; }
        public string X86Url { get; set; }
        
        [JsonIgnore]
		[Required, Url, HasExtension(".msi", ErrorMessage = "Url must point to .msi file.")]
        public string Url
        { 
            get
            {
                // Chooses by operating system bitness, so a 32-bit process on a 64-bit system
                // still gets X64Url.
                if (Environment.Is64BitOperatingSystem)
                {
                    return X64Url;
                }
                return X86Url;
            }
        }

        [JsonIgnore]
		public System.Version ParsedVersion
		{
			get
			{
				System.Version parsedVersion;
				if (System.Version.TryParse(Version, out parsedVersion))
					return parsedVersion;
				return null;
			}
		}

		public string GetUserMessage()
		{
			var stringBuilder = new StringBuilder();
			stringBuilder.AppendLine("A new version of EvdaBex streaming is available:");
			stringBuilder.AppendLine(Version);
			stringBuilder.AppendLine();
			// The description block is left out entirely when the description is null or
			// whitespace.
			if (!string.IsNullOrWhiteSpace(Description))
			{
				stringBuilder.AppendLine("Description:");
				stringBuilder.AppendLine(Description);
				stringBuilder.AppendLine();
			}
			stringBuilder.AppendLine("The installer will be downloaded and started. Then you will need to go through the installation steps.");
			stringBuilder.AppendLine("Do you want to continue?");

			return stringBuilder.ToString();
		}
	}
}
