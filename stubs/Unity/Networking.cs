// Stand-in for UnityEngine.Networking: UnityWebRequest hands on to System.Net.Http; form
// sections go out as multipart/form-data. A request runs on the thread pool and the coroutine
// that yields its operation resumes in the first frame after it finishes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public interface IMultipartFormSection
    {
        string sectionName { get; }
        byte[] sectionData { get; }
    }

    public class MultipartFormDataSection : IMultipartFormSection
    {
        public MultipartFormDataSection(string name, string data)
        {
            sectionName = name;
            sectionData = Encoding.UTF8.GetBytes(data ?? "");
        }
        public string sectionName { get; }
        public byte[] sectionData { get; }
    }

    public class DownloadHandler
    {
        internal byte[] m_Data = new byte[0];
        public string text => Encoding.UTF8.GetString(m_Data);
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        public override bool isDone => webRequest.isDone;
    }

    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient s_Client = new HttpClient();
        /// <summary>Requests not known to have finished, pruned at each send; like Sent, only the player loop's thread touches it.</summary>
        static readonly List<Task> s_InFlight = new List<Task>();

        readonly List<IMultipartFormSection> m_Form;
        Task m_Task;
        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone => m_Task != null && m_Task.IsCompleted;
        /// <summary>The requests sent so far, for a test to read what the app posted.</summary>
        public static readonly List<(string url, Dictionary<string, string> form)> Sent = new List<(string, Dictionary<string, string>)>();

        UnityWebRequest(string url, string method, List<IMultipartFormSection> form) { this.url = url; this.method = method; m_Form = form; }
        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", null);
        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections) => new UnityWebRequest(uri, "POST", multipartFormSections);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var message = new HttpRequestMessage(method == "POST" ? HttpMethod.Post : HttpMethod.Get, url);
            if (m_Form != null)
            {
                var content = new MultipartFormDataContent();
                foreach (var s in m_Form) content.Add(new ByteArrayContent(s.sectionData), s.sectionName);
                message.Content = content;
                Sent.Add((url, m_Form.GroupBy(s => s.sectionName).ToDictionary(g => g.Key, g => Encoding.UTF8.GetString(g.Last().sectionData))));
            }
            m_Task = Send(message);
            s_InFlight.RemoveAll(t => t.IsCompleted);
            s_InFlight.Add(m_Task);
            return new UnityWebRequestAsyncOperation { webRequest = this };
        }

        async Task Send(HttpRequestMessage message)
        {
            try
            {
                using HttpResponseMessage response = await s_Client.SendAsync(message).ConfigureAwait(false);
                responseCode = (long)response.StatusCode;
                downloadHandler.m_Data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode) error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                error = e is TaskCanceledException ? "Request timeout" : "Cannot connect to destination host";
            }
        }

        /// <summary>Blocks until every request sent so far has finished (the stepped player loop's SettleRequests).</summary>
        internal static void WaitForAll(TimeSpan limit)
        {
            if (s_InFlight.Count > 0) Task.WaitAll(s_InFlight.ToArray(), limit);
        }

        public void Dispose() { }
    }
}
