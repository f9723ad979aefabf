/*
 * Hooks the log file into crash reporting. Init looks up the log path once and, when there is one,
 * registers a callback that attaches the log to crash reports. TrackError forwards handled
 * exceptions.
 */
using Microsoft.AppCenter.Crashes;
using BrinoNex.Common.SolutionEnvironment;
using System;
using System.IO;
using System.Text;

namespace BrinoNex.Common.AppCenter
{
    public static class AppCenter
    {
        public static readonly string appSecret = "YOUR_APP_SECRET";

        public static void Init()
        {
            string fullPathName = Paths.GetLogFilePath();

            if (!String.IsNullOrEmpty(fullPathName))
            {
                // The file is read each time a report is built, not at Init, so the attachment
                // holds the log as it stands at that moment.
                Crashes.GetErrorAttachments = (report) =>
                {

                    string crashFileContent = File.ReadAllText(fullPathName, Encoding.UTF8);
                    // Attach some text.
                    ErrorAttachmentLog log = ErrorAttachmentLog.AttachmentWithText(crashFileContent, "BrinoNex.log");
                    return new ErrorAttachmentLog[] { log };
                };
            }
        }

        public static void TrackError(Exception ex)
        {
            Crashes.TrackError(ex);
        }
    }
}
