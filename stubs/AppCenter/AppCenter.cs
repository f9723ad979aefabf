// Stand-in for Microsoft.AppCenter (not served here): the members BrinoNex calls. A tracked error's
// report, with the attachments GetErrorAttachments gives, is written out; nothing is sent.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>
        /// Does nothing in this stub, unlike App Center, where Start configures the SDK with the
        /// secret and starts the given services; here both arguments are ignored.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class ErrorReport
    {
        public ErrorReport(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }

    public class ErrorAttachmentLog
    {
        public string FileName { get; private set; }
        public string ContentType { get; private set; }
        public string Text { get; private set; }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName)
        {
            return new ErrorAttachmentLog { Text = text, FileName = fileName, ContentType = "text/plain" };
        }
    }

    public delegate IEnumerable<ErrorAttachmentLog> GetErrorAttachmentsCallback(ErrorReport report);

    public static class Crashes
    {
        public static GetErrorAttachmentsCallback GetErrorAttachments { get; set; }

        /// <summary>Where reports are written; the trace by default.</summary>
        public static Action<string> ReportWriter { get; set; } = text => Trace.WriteLine(text);

        public static void TrackError(Exception exception)
        {
            var report = new ErrorReport(exception);
            var attachments = GetErrorAttachments?.Invoke(report)?.Where(a => a != null).ToList() ?? new List<ErrorAttachmentLog>();
            var text = $"AppCenter error report{Environment.NewLine}{exception}";
            foreach (var attachment in attachments)
            {
                text += $"{Environment.NewLine}--- attachment {attachment.FileName} ({attachment.ContentType}){Environment.NewLine}{attachment.Text}";
            }
            ReportWriter?.Invoke(text);
        }
    }
}
