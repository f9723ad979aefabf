/*
 * Builds and sends the JSON HTTP requests behind the API classes, and turns error answers into
 * ApiException. CallApi joins BasePath with the operation's path and adds an Authorization header
 * when the Configuration holds one. It then writes any body as UTF-8 JSON and parses the answer
 * into T with Json.NET. Configuration.Default is static and used by every API call, so its key
 * dictionaries act as process-wide state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace IO.Swagger.Client
{
    /// <summary>
    /// An error answer of the profile server; the message reads "Error calling Operation: answer".
    /// </summary>
    public class ApiException : Exception
    {
        public ApiException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }

    /// <summary>
    /// The API key (the token after login) and its prefix, and the ApiClient the APIs use.
    /// </summary>
    public class Configuration
    {
        public static Configuration Default { get; set; } = new Configuration();

        public ApiClient ApiClient { get; private set; }
        public Dictionary<string, string> ApiKey { get; } = new Dictionary<string, string>();
        public Dictionary<string, string> ApiKeyPrefix { get; } = new Dictionary<string, string>();

        public void setApiClientUsingDefault(ApiClient apiClient)
        {
            ApiClient = apiClient;
        }

        /// <summary>
        /// Gives null when no key is stored under name, and CallApi then sends no Authorization
        /// header. With key "abc" and prefix "Bearer" it gives "Bearer abc"; with no prefix it
        /// gives just "abc".
        /// </summary>
        internal string GetApiKeyWithPrefix(string name)
        {
            if (!ApiKey.TryGetValue(name, out var key))
            {
                return null;
            }
            return ApiKeyPrefix.TryGetValue(name, out var prefix) ? prefix + " " + key : key;
        }
    }

    /// <summary>
    /// Sends JSON requests to the profile server under one base path.
    /// </summary>
    public class ApiClient
    {
        public ApiClient(string basePath)
        {
            BasePath = basePath;
        }

        public string BasePath { get; }

        internal T CallApi<T>(Configuration configuration, string operation, string method, string path, object body = null)
        {
            // Trailing slashes are trimmed from BasePath so that a path starting with '/' yields
            // exactly one separator; for example, a base ending in "v0/" plus "/users/login" gives
            // "v0/users/login".
            var request = (HttpWebRequest)WebRequest.Create(BasePath.TrimEnd('/') + path);
            request.Method = method;
            request.Accept = "application/json";
            var authorization = configuration.GetApiKeyWithPrefix("Authorization");
            if (authorization != null)
            {
                request.Headers[HttpRequestHeader.Authorization] = authorization;
            }
            // A null body sends no content and no Content-Type, as in the GET and DELETE calls.
            // ContentLength has to be set before GetRequestStream opens the upload.
            if (body != null)
            {
                var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
                request.ContentType = "application/json";
                request.ContentLength = bytes.Length;
                // This write sits outside the try below, so a WebException raised while connecting
                // to send a body reaches the caller as it is, not as ApiException.
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }

            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    var text = Read(response);
                    // An empty answer, such as a 204, gives default(T), which is null for the
                    // model classes and for the object that the void calls request.
                    return string.IsNullOrEmpty(text) ? default(T) : JsonConvert.DeserializeObject<T>(text);
                }
            }
            catch (WebException e) when (e.Response is HttpWebResponse response)
            {
                using (response)
                {
                    throw new ApiException((int)response.StatusCode, "Error calling " + operation + ": " + Read(response));
                }
            }
            catch (WebException e)
            {
                throw new ApiException(0, "Error calling " + operation + ": " + e.Message);
            }
        }

        /// <summary>
        /// Decodes the whole answer as UTF-8, whatever charset the server declares.
        /// </summary>
        private static string Read(WebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
