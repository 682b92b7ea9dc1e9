// The stand-in for the app's backend server: a plain stand-in: it keeps what the app posts and
// answers from it. This file maps each path the app uses (siteURL + "cortex/" + any version + "/"
// + path) to its handler, finds the member the request is for, and runs the handler under the
// store's lock, writing the data file after handlers that change it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace StandIn
{
    sealed partial class Routes
    {
        static readonly JsonSerializerOptions AnswerOptions = new JsonSerializerOptions { IncludeFields = true };

        readonly ServerStore m_Store;
        readonly string m_Resources;
        readonly string m_SecretKey;
        readonly Dictionary<string, Route> m_Routes = new Dictionary<string, Route>(StringComparer.OrdinalIgnoreCase);

        sealed class Route
        {
            public Func<Request, string> Handle;
            public bool NeedsMember;
            public bool Writes;
        }

        /// <summary>A refusal with an HTTP status; the app sees it as a failed request.</summary>
        sealed class Refusal : Exception
        {
            public readonly int Status;
            public Refusal(int status, string body) : base(body) { Status = status; }
        }

        public Routes(ServerStore store, string resourcesFolder)
        {
            m_Store = store;
            m_Resources = resourcesFolder;
            using (JsonDocument settings = JsonDocument.Parse(File.ReadAllText(Path.Combine(resourcesFolder, "ServerSettings.json"))))
                m_SecretKey = settings.RootElement.GetProperty("secretKey").GetString();
            MapAccount();
            MapActivity();
            MapInsight();
            MapResults();
            MapMessages();
        }

        ServerData Data => m_Store.Data;

        void Map(string path, Func<Request, string> handle, bool member = true, bool writes = false) =>
            m_Routes.Add(path, new Route { Handle = handle, NeedsMember = member, Writes = writes });

        public (int status, string body) Answer(string method, string path, Dictionary<string, string> form)
        {
            string[] parts = path.TrimStart('/').Split('/', 3);
            if (parts.Length < 3 || parts[0] != "cortex" || !m_Routes.TryGetValue(parts[2], out Route route)) return (404, "NOT_FOUND");
            if (method != "GET" && method != "POST") return (405, "METHOD_NOT_ALLOWED");

            lock (m_Store.Sync)
            {
                var request = new Request(form, DateTime.Now);
                request.Member = m_Store.FindByGuid(request["user_guid"]) ?? m_Store.Find(request["username"]);
                if (route.NeedsMember && request.Member == null) return (401, "NO_USER");
                try
                {
                    string body = route.Handle(request);
                    if (route.Writes) m_Store.Save();
                    return (200, body);
                }
                catch (Refusal refusal)
                {
                    return (refusal.Status, refusal.Message);
                }
                catch (Exception error)
                {
                    Console.Error.WriteLine(path + ": " + error);
                    return (500, error.Message);
                }
            }
        }

        static string Json(object value) => JsonSerializer.Serialize(value, AnswerOptions);

        static string Sql(DateTime? time) => time.HasValue ? MemberRules.Sql(time.Value) : null;

        /// <summary>Lower-case hex MD5 of the UTF-8 text, as the app's MCP.Md5Sum.</summary>
        static string Md5(string text) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();

        const string MissingParameters = "NOT_ALL_PARAMETERS_PASSED";
    }

    /// <summary>One request: its form fields (a repeated field keeps its last value) and its member.</summary>
    sealed class Request
    {
        readonly Dictionary<string, string> m_Form;

        public Request(Dictionary<string, string> form, DateTime now)
        {
            m_Form = form;
            Now = now;
        }

        public DateTime Now { get; }
        public Account Member { get; set; }

        public string this[string name] => m_Form.TryGetValue(name, out string value) ? value : null;

        public bool Has(params string[] names) => names.All(name => !string.IsNullOrEmpty(this[name]));

        public int Int(string name, int fallback = 0) => int.TryParse(this[name], out int value) ? value : fallback;

        public double Number(string name) => MemberRules.Number(this[name]);
    }
}
