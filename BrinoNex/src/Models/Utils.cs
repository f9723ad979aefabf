/*
 * Static helpers that validate an email address, fetch a page as text, save it to a file, stream a
 * download to disk and probe connectivity. All requests are synchronous and block the calling
 * thread.
 */
using System.Net;
using System.Net.Mail;
using System.IO;
using System.Text;
using BrinoNex.Common.SolutionEnvironment;

namespace BrinoNex.Models
{
    public class Utils
    {
        public static bool IsValidEmail(string email)
        {
            try
            {
                var addr = new MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns an empty string for a response that arrives with a status other than OK. The
        /// response's character set, when given, picks the decoder; otherwise StreamReader uses its
        /// default UTF-8 detection.
        /// </summary>
        public static string GetHTML(string urlAddress)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(urlAddress);
            HttpWebResponse resp = (HttpWebResponse)req.GetResponse(); 
            string responseText = string.Empty;

            using (resp)
            if (resp.StatusCode == HttpStatusCode.OK)
            {
                var receiveStream = resp.GetResponseStream();
                StreamReader readStream = null;

                if (string.IsNullOrWhiteSpace(resp.CharacterSet))
                    readStream = new StreamReader(receiveStream);
                else
                    readStream = new StreamReader(receiveStream, Encoding.GetEncoding(resp.CharacterSet));

                responseText = readStream.ReadToEnd();

                resp.Close();
                readStream.Close();
            }
            return responseText;
        }

        /// <summary>
        /// Despite its name, data is a URL. The fetched text, which may be empty, overwrites any
        /// existing file, and the path is returned.
        /// </summary>
        public static string SaveTxtFile(string data, string outputFile)
        {
            string html = GetHTML(data);
            File.WriteAllText(outputFile, html);
            return outputFile;
        }

        /// <summary>
        /// Copies the body in 1 KB chunks until Read returns 0, and the last pass writes zero
        /// bytes. File.Create replaces an existing file. With a status other than OK, no file is
        /// created.
        /// </summary>
        public static void DownloadFile(string urlAddress, string file)
        {
            var request = WebRequest.Create(urlAddress);
            var resp = (HttpWebResponse)request.GetResponse();

            using (resp)
            if (resp.StatusCode == HttpStatusCode.OK)
            {
                using (var responseStream = resp.GetResponseStream())
                {
                    using (var fileStream = File.Create(file))
                    {
                        byte[] buffer = new byte[1024];
                        int bytesRead;

                        do
                        {
                            bytesRead = responseStream.Read(buffer, 0, buffer.Length);
                            fileStream.Write(buffer, 0, bytesRead);
                        }
                        while (bytesRead > 0);
                    }
                }
                resp.Close();
            }
        }

        /// <summary>
        /// Returns true exactly when a read stream to AddressSettings.ConnectivityProbe opens; the
        /// stream is closed at once without reading. Any exception gives false.
        /// </summary>
        public static bool HaveInternet()
        {
            try
            {
                using (var client = new WebClient())
                using (client.OpenRead(AddressSettings.ConnectivityProbe))
                    return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
