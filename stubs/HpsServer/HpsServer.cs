// Stand-in for the profile server ("HPS"), which can't be had here: HTTP on 127.0.0.1 with
// in-memory accounts and profiles seeded from a small file. It logs in by password or Facebook
// token, resets passwords, keeps per-user profile lists beside the default ones, and answers the
// connectivity probe. Billing is unpaid for everyone; only an in-process call to MakePaid (a
// test's own) gives a user a subscription.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HpsServer
{
    public class HpsServer : IDisposable
    {
        private const string InitialDefaults = "sc_initial_defaults";

        private readonly object sync = new object();
        private readonly HttpListener listener = new HttpListener();
        private readonly List<JObject> accounts;
        private readonly List<JObject> defaultProfiles;
        private readonly Dictionary<string, List<JObject>> ownProfiles = new Dictionary<string, List<JObject>>();
        private readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        private readonly Dictionary<string, DateTime> subscriptions = new Dictionary<string, DateTime>();

        /// <summary>Port 0 picks a free port.</summary>
        public HpsServer(string seedFile, int port = 0)
        {
            var seed = JObject.Parse(File.ReadAllText(seedFile));
            accounts = seed["accounts"].Children<JObject>().ToList();
            defaultProfiles = seed["default_profiles"].Children<JObject>().ToList();
            foreach (var profile in defaultProfiles)
            {
                profile["is_default"] = true;
                profile["created"] = DateTime.UtcNow;
            }

            if (port == 0)
            {
                var tcp = new TcpListener(IPAddress.Loopback, 0);
                tcp.Start();
                port = ((IPEndPoint)tcp.LocalEndpoint).Port;
                tcp.Stop();
            }
            Port = port;
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public int Port { get; }

        /// <summary>The address the client's BRINONEX_PROFILE_SERVER setting takes.</summary>
        public string BaseUrl => $"http://127.0.0.1:{Port}/v0";

        /// <summary>The address the BRINONEX_CONNECTIVITY_PROBE setting takes.</summary>
        public string ProbeUrl => $"http://127.0.0.1:{Port}/generate_204";

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "HpsServer" }.Start();
            // Returns once the server answers. On Mono this first request also has HttpListener
            // pick its encodings before a registered CodePagesEncodingProvider (which asks Windows
            // for the ANSI code page) can break it.
            using (var client = new WebClient())
            {
                client.OpenRead(ProbeUrl).Dispose();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        /// <summary>
        /// The billing stand-in's only way to a paid user: an in-process call, for tests.
        /// </summary>
        public void MakePaid(string email, DateTime expiresUtc)
        {
            lock (sync)
            {
                subscriptions[(string)FindAccount("email", email)["id"]] = expiresUtc;
            }
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                int status;
                JToken answer;
                lock (sync)
                {
                    status = Route(context.Request, out answer);
                }
                response.StatusCode = status;
                if (answer != null)
                {
                    var bytes = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
                    response.ContentType = "application/json";
                    response.ContentLength64 = bytes.Length;
                    response.OutputStream.Write(bytes, 0, bytes.Length);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }

        private static JObject Error(string message)
        {
            return new JObject { ["message"] = message };
        }

        private JObject FindAccount(string key, string value)
        {
            return value == null ? null : accounts.FirstOrDefault(a => (string)a[key] == value);
        }

        private int Route(HttpListenerRequest request, out JToken answer)
        {
            answer = null;
            var path = request.Url.AbsolutePath;
            var method = request.HttpMethod;
            if (path == "/generate_204")
            {
                return 204;
            }
            if (!path.StartsWith("/v0/"))
            {
                return 404;
            }
            path = path.Substring(3);
            JObject body = null;
            if (request.HasEntityBody)
            {
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    body = JObject.Parse(reader.ReadToEnd());
                }
            }

            if (method == "POST" && path == "/users/login")
            {
                var account = (string)body["fb_token"] != null
                    ? FindAccount("fb_token", (string)body["fb_token"])
                    : FindAccount("email", (string)body["user"]);
                if (account == null || ((string)body["fb_token"] == null && (string)account["password"] != (string)body["password"]))
                {
                    answer = Error("invalid credentials");
                    return 401;
                }
                var token = Guid.NewGuid().ToString("N");
                tokens[token] = (string)account["id"];
                var user = new JObject(account.Properties().Where(p => p.Name != "password" && p.Name != "fb_token"));
                answer = new JObject { ["user"] = user, ["token"] = token };
                return 200;
            }
            if (method == "POST" && path == "/users/password-reset")
            {
                if (FindAccount("email", (string)body["email"]) == null)
                {
                    answer = Error("unknown email");
                    return 404;
                }
                return 204;
            }

            var auth = request.Headers["Authorization"];
            if (auth == null || !auth.StartsWith("Bearer ") || !tokens.TryGetValue(auth.Substring(7), out var userId))
            {
                answer = Error("unauthorized");
                return 401;
            }
            if (!ownProfiles.TryGetValue(userId, out var own))
            {
                ownProfiles[userId] = own = new List<JObject>();
            }

            if (method == "GET" && path == "/billing/subscriptions/me")
            {
                var paid = subscriptions.TryGetValue(userId, out var expires);
                answer = new JObject { ["valid"] = paid, ["expires"] = paid ? (JToken)expires : null };
                return 200;
            }
            // The user id in the path and the include_defaults query are both ignored here. The
            // answer always lists the default profiles followed by the caller's own, even for
            // include_defaults=false.
            if (method == "GET" && path.StartsWith("/dsp-parameters/users/"))
            {
                answer = new JArray(defaultProfiles.Concat(own));
                return 200;
            }
            if (method == "POST" && path == "/dsp-parameters/me")
            {
                var profile = new JObject(body.Properties());
                profile["id"] = Guid.NewGuid().ToString();
                profile["created"] = DateTime.UtcNow;
                profile["is_default"] = false;
                own.Add(profile);
                answer = profile;
                return 201;
            }
            if (method == "DELETE" && path.StartsWith("/dsp-parameters/"))
            {
                var id = Uri.UnescapeDataString(path.Substring("/dsp-parameters/".Length));
                var builtIn = defaultProfiles.FirstOrDefault(p => (string)p["id"] == id);
                if (builtIn != null)
                {
                    answer = Error((string)builtIn["optimization_algorithm_id"] == InitialDefaults
                        ? "can't manipulate initial default DSP parameters"
                        : "can't delete default DSP parameters");
                    return 400;
                }
                if (own.RemoveAll(p => (string)p["id"] == id) == 0)
                {
                    answer = Error("DSP parameters not found");
                    return 404;
                }
                return 204;
            }
            return 404;
        }
    }
}
