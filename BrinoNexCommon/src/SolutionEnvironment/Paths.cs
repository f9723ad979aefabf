/*
 * Resolves the app data folder and finds the log file that is attached to crash reports.
 */
using NLog;
using NLog.Targets;
using System;
using System.IO;

namespace BrinoNex.Common.SolutionEnvironment
{
    public class Paths
    {
        public static readonly string SCAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
            + @"\" + Product.CompanyName + @"\" + Product.ProductName;

        private Paths()
        {
        }

        public static string GetLogFilePath()
        {
           
            // Takes the file name of the NLog target generalTarget as text, and expands the quoted
            // specialfolder token by hand.
            string logPath = ((FileTarget)(LogManager.Configuration.FindTargetByName("generalTarget"))).FileName.ToString();

            if(logPath.Contains(@"'${specialfolder:folder=LocalApplicationData}"))
            {
                logPath = logPath.Replace(@"${specialfolder:folder=LocalApplicationData}",
                     Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData))
                     .Replace("'", "");
            }

            // When that file is missing, falls back to BrinoNex.log in SCAppDataPath if that is a
            // different, existing file; otherwise returns null, and AppCenter.Init then skips the
            // attachment.
            if (!File.Exists(logPath))
            {
                string fullPathName = SCAppDataPath + @"\BrinoNex.log";

                if (!fullPathName.Equals(logPath) && File.Exists(fullPathName))
                {
                    return fullPathName;
                }

                return null;
            }

            return logPath;

        }
    }
}
