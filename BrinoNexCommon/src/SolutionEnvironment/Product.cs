/*
 * Reads company and product names from the version resource of this assembly's file and picks the
 * sc-apo.dll to use by default.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace BrinoNex.Common.SolutionEnvironment
{
    public class Product
    {
        public static readonly string CompanyName = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).CompanyName;
        public static readonly string ProductName = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductName;

        /// <summary>
        /// Static initializers run in textual order, so CompanyName must stay declared above this
        /// field to be set when it is used here.
        /// </summary>
        private static readonly string _scProgramDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
            + @"\" + CompanyName + @"\";

        private Product()
        {
        }

        public static string DefaultApoDllSearch()
        {

            // Checks the ProgramData copy first, then the entry assembly's folder, which can
            // differ from this library's folder; returns an empty string when neither file exists.
            var baseApoLocation = Path.GetDirectoryName(
                                Assembly.GetEntryAssembly().Location) + @"\" + @"sc-apo.dll";
            var userApoLocation = _scProgramDataPath + @"sc-apo.dll";

            // Priority goes to the ProgramData path
            var defaultApoToUse = File.Exists(userApoLocation) ? userApoLocation :
                                  (File.Exists(baseApoLocation) ? baseApoLocation : "");

            return defaultApoToUse;
        }
    }
}
