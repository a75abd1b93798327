// Stand-in for the PBX, the phone server behind the library's https hosts, which cannot be had
// here. A small HTTP server on 127.0.0.1 that keeps each extension's calls, DND, SNR and
// forwarding, and answers the library's requests from that state and from its data files.
// It commands no phones.
namespace PbxServer
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class PbxStandIn : IDisposable
    {
        public const string AccessDeniedJSON = "{\"return\":{\"code\":403,\"message\":\"Access denied 3\"}}";

        private static Uri redirectTarget;

        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, Extension> _extensions;
        private readonly string _apiUsername;
        private readonly string _apiPassword;
        private int _callCounter;

        /// <summary>
        /// Reads accounts.json, contacts.json and tabs.json from the data folder and starts
        /// listening on a free port of 127.0.0.1.
        /// </summary>
        public PbxStandIn(string dataFolder)
        {
            var accounts = JObject.Parse(File.ReadAllText(Path.Combine(dataFolder, "accounts.json")));
            _apiUsername = (string)accounts["ApiUsername"];
            _apiPassword = (string)accounts["ApiPassword"];
            _extensions = accounts["Accounts"].ToObject<Dictionary<string, Extension>>();
            ContactsJSON = File.ReadAllText(Path.Combine(dataFolder, "contacts.json"));
            TabsJSON = File.ReadAllText(Path.Combine(dataFolder, "tabs.json"));

            var freePort = new TcpListener(IPAddress.Loopback, 0);
            freePort.Start();
            var port = ((IPEndPoint)freePort.LocalEndpoint).Port;
            freePort.Stop();

            BaseAddress = new Uri("http://127.0.0.1:" + port + "/");
            _listener.Prefixes.Add(BaseAddress.ToString());
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public Uri BaseAddress { get; }

        /// <summary>
        /// What dbcontacts.php answers.
        /// </summary>
        public string ContactsJSON { get; set; }

        /// <summary>
        /// What dbtabs.php answers; null answers "no data!".
        /// </summary>
        public string TabsJSON { get; set; }

        /// <summary>
        /// Sends this process's requests to the library's https hosts (one per company of the
        /// accounts, and the export API) to this server.
        /// </summary>
        public void RedirectLibraryHosts()
        {
            redirectTarget = BaseAddress;
            var hosts = _extensions.Keys.Select(key => "https://" + key.Substring(0, key.IndexOf('_')) + ".zallenia.net/")
                .Concat(new[] { "https://pbxapi.melnodex.com/" });
            foreach (var host in hosts.Distinct())
            {
                WebRequest.RegisterPrefix(host, new Redirect());
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    return;
                }

                int status;
                string body;
                lock (_extensions)
                {
                    status = Handle(context.Request.Url.AbsolutePath.ToLowerInvariant(), context.Request.QueryString, out body);
                }

                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private int Handle(string path, NameValueCollection query, out string body)
        {
            body = string.Empty;
            Extension extension;

            switch (path)
            {
                case "/pbxextensions/adexport":
                    // The export API answers wrong credentials with an access-denied text.
                    if (query["username"] != _apiUsername || query["password"] != _apiPassword)
                    {
                        body = AccessDeniedJSON;
                        return 200;
                    }
                    var user = _extensions.FirstOrDefault(e => e.Value.WindowsUser == query["winUser"]);
                    if (user.Key == null)
                    {
                        return 404;
                    }
                    body = "[" + JsonConvert.SerializeObject(new { Extensions = new { Extension = Number(user.Key), user.Value.Password } }) + "]";
                    return 200;

                case "/ring.php":
                    // The stand-in's own request: an outside caller rings the extension.
                    if (!_extensions.TryGetValue(query["username"] ?? string.Empty, out extension))
                    {
                        return 404;
                    }
                    AddCall(extension, "incoming", "ringing", query["number"], query["name"], Number(query["username"]), string.Empty);
                    return 200;
            }

            var key = query["username"] ?? query["user"];
            if (key == null || !_extensions.TryGetValue(key, out extension) || extension.Password != (query["password"] ?? query["pass"]))
            {
                return 403;
            }

            switch (path)
            {
                case "/click2dial.php":
                    if (string.IsNullOrEmpty(query["number"]))
                    {
                        return 404;
                    }
                    AddCall(extension, "outgoing", "up", Number(key), string.Empty, query["number"], string.Empty);
                    return 200;

                case "/phone.php":
                    if (query["action"] == "answer")
                    {
                        foreach (var call in extension.Calls.Values.Where(c => c.CallType == "incoming" && c.ChannelState == "ringing"))
                        {
                            call.ChannelState = "up";
                        }
                        return 200;
                    }
                    if (query["action"] == "hangup")
                    {
                        extension.Calls.Clear();
                        return 200;
                    }
                    return 404;

                case "/presence.php":
                    body = Presence(key.Substring(0, key.IndexOf('_') + 1));
                    return 200;

                case "/dbcontacts.php":
                    body = ContactsJSON;
                    return 200;

                case "/dbtabs.php":
                    body = TabsJSON ?? "no data!";
                    return 200;

                case "/snom-dnd.php":
                    extension.DND = Switch(query["dnd"], extension.DND);
                    body = JsonConvert.SerializeObject(new { Code = 200, DNDStatus = extension.DND });
                    return 200;

                case "/snom-snr.php":
                    extension.SNR = Switch(query["snr"], extension.SNR);
                    body = JsonConvert.SerializeObject(new { Code = 200, SNRStatus = extension.SNR });
                    return 200;

                default:
                    return 404;
            }
        }

        /// <summary>
        /// Each extension of the company, keyed "user_ext", with its calls and phone status.
        /// </summary>
        private string Presence(string company)
        {
            var presence = new JObject();
            foreach (var extension in _extensions.Where(e => e.Key.StartsWith(company)))
            {
                presence[extension.Key] = new JObject
                {
                    ["Calls"] = new JObject(extension.Value.Calls.Select(c => new JProperty(c.Key, new JObject
                    {
                        ["Duration"] = (int)(DateTime.UtcNow - c.Value.Started).TotalSeconds,
                        ["CallType"] = c.Value.CallType,
                        ["ChannelState"] = c.Value.ChannelState,
                        ["Calling"] = new JObject { ["Number"] = c.Value.CallingNumber, ["Name"] = c.Value.CallingName },
                        ["Called"] = new JObject { ["Number"] = c.Value.CalledNumber, ["Name"] = c.Value.CalledName },
                    }))),
                    ["DND"] = extension.Value.DND,
                    ["SNR"] = extension.Value.SNR ? 1 : 0,
                    ["Forwards"] = new JObject { ["Target"] = extension.Value.Forward ?? string.Empty },
                };
            }
            return presence.ToString(Formatting.None);
        }

        private void AddCall(Extension extension, string callType, string channelState, string callingNumber, string callingName, string calledNumber, string calledName)
        {
            extension.Calls["call" + Interlocked.Increment(ref _callCounter)] = new Call
            {
                CallType = callType,
                ChannelState = channelState,
                Started = DateTime.UtcNow,
                CallingNumber = callingNumber,
                CallingName = callingName,
                CalledNumber = calledNumber,
                CalledName = calledName,
            };
        }

        /// <summary>
        /// "on" and "off" set the status; a check leaves it.
        /// </summary>
        private static bool Switch(string value, bool current)
        {
            return value == "on" || (value != "off" && current);
        }

        private static string Number(string key)
        {
            return key.Substring(key.IndexOf('_') + 1);
        }

        private class Redirect : IWebRequestCreate
        {
            public WebRequest Create(Uri uri)
            {
                return WebRequest.CreateHttp(new Uri(redirectTarget, uri.PathAndQuery));
            }
        }

        private class Extension
        {
            public string Password { get; set; }

            public string WindowsUser { get; set; }

            public string Forward { get; set; }

            public bool DND { get; set; }

            public bool SNR { get; set; }

            public Dictionary<string, Call> Calls { get; } = new Dictionary<string, Call>();
        }

        private class Call
        {
            public string CallType { get; set; }

            public string ChannelState { get; set; }

            public DateTime Started { get; set; }

            public string CallingNumber { get; set; }

            public string CallingName { get; set; }

            public string CalledNumber { get; set; }

            public string CalledName { get; set; }
        }
    }
}
