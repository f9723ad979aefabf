// Stand-in for Facebook's C# SDK (a sign-in service, not served here): the one member
// FacebookWindow calls. GetLoginUrl builds the OAuth dialog address from the values given.
using System;
using System.Linq;

namespace Facebook
{
    public class FacebookClient
    {
        private const string DialogAddress = "https://www.facebook.com/dialog/oauth";

        /// <summary>
        /// Each public property of the parameters object becomes a query value, e.g. new { client_id
        /// = "1", display = "popup" } gives ...oauth?client_id=1&amp;display=popup.
        /// </summary>
        public Uri GetLoginUrl(object parameters)
        {
            var query = parameters.GetType().GetProperties()
                .Select(p => new { p.Name, Value = p.GetValue(parameters, null) })
                .Where(p => p.Value != null)
                .Select(p => Uri.EscapeDataString(p.Name) + "=" + Uri.EscapeDataString(Convert.ToString(p.Value)));
            return new UriBuilder(DialogAddress) { Query = string.Join("&", query) }.Uri;
        }
    }
}
