// Stand-in for the Unity engine (UnityEngine): WWW, WWWForm and Ping, doing real transfers (see WebFetch and the hostMap setting).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    // A download started by the constructor; a coroutine that yields it waits until isDone.
    // isDone turns true as soon as the transfer ends, so a loop that polls it also ends.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly WebFetch m_Fetch;
        readonly string m_Url;
        AssetBundle m_Bundle;

        public WWW(string url)
        {
            m_Url = url;
            m_Fetch = WebFetch.Start("GET", url, null, null, 0, null);
        }

        public WWW(string url, WWWForm form)
        {
            m_Url = url;
            m_Fetch = WebFetch.Start("POST", url, form.data, form.headers, 0, null);
        }

        public WWW(string url, byte[] postData)
        {
            m_Url = url;
            m_Fetch = WebFetch.Start(postData != null ? "POST" : "GET", url, postData, null, 0, null);
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            m_Url = url;
            m_Fetch = WebFetch.Start(postData != null ? "POST" : "GET", url, postData, headers, 0, null);
        }

        public override bool keepWaiting { get { return !isDone; } }

        public string url { get { return m_Url; } }

        public bool isDone { get { return m_Fetch.Finished; } }

        public float progress { get { return m_Fetch.Progress; } }

        // Null while running and when the transfer worked; else "Cannot connect to destination host",
        // "404 Not Found" and the like.
        public string error { get { return isDone ? m_Fetch.m_Error : null; } }

        public byte[] bytes { get { return isDone ? m_Fetch.m_Data : new byte[0]; } }

        public string text { get { return isDone ? WebFetch.Decode(m_Fetch.m_Data, m_Fetch.m_Headers) : string.Empty; } }

        // The response headers, with "STATUS" holding the status line.
        public Dictionary<string, string> responseHeaders
        {
            get { return isDone ? new Dictionary<string, string>(m_Fetch.m_Headers, StringComparer.OrdinalIgnoreCase) : new Dictionary<string, string>(); }
        }

        // A new texture from the downloaded image each time; an 8 x 8 blank one when the data is no image.
        public Texture2D texture
        {
            get
            {
                Texture2D t = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                if (!t.LoadImage(bytes))
                {
                    t.Resize(8, 8);
                }
                return t;
            }
        }

        // The bundle at this file URL or path (see AssetBundle), or one made from the downloaded data.
        public AssetBundle assetBundle
        {
            get
            {
                if (!isDone || m_Fetch.m_Error != null)
                {
                    return null;
                }
                if (!Object.IsAlive(m_Bundle))
                {
                    m_Bundle = AssetBundle.FromLocation(m_Fetch.m_Url, m_Fetch.m_Data);
                }
                return m_Bundle;
            }
        }

        public void Dispose()
        {
            if (!isDone)
            {
                m_Fetch.Abort();
            }
        }

        // Form encoding: letters, digits and -_.!~*'() stay, a space becomes '+', the rest %XX of the UTF-8 bytes.
        public static string EscapeURL(string s)
        {
            if (s == null)
            {
                return null;
            }
            StringBuilder sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(s))
            {
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || "-_.!~*'()".IndexOf(c) >= 0)
                {
                    sb.Append(c);
                }
                else if (c == ' ')
                {
                    sb.Append('+');
                }
                else
                {
                    sb.Append('%').Append(((int)b).ToString("x2"));
                }
            }
            return sb.ToString();
        }

    }

    // Fields for a POST, URL-encoded.
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            m_Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public Dictionary<string, string> headers
        {
            get
            {
                Dictionary<string, string> h = new Dictionary<string, string>();
                h["Content-Type"] = "application/x-www-form-urlencoded";
                return h;
            }
        }

        public byte[] data
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<string, string> f in m_Fields)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append('&');
                    }
                    sb.Append(WWW.EscapeURL(f.Key)).Append('=').Append(WWW.EscapeURL(f.Value));
                }
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }
    }

    // Succeeds when the host accepts a TCP connection (on the port hostMap gives, else the setting
    // pingPort, default 80); as with the engine, a ping that gets no answer never becomes done.
    // Only addresses that hostMap maps, and loopback addresses, are tried: no traffic goes to others.
    public sealed class Ping
    {
        readonly string m_Ip;
        readonly Task<int> m_Task;

        public Ping(string address)
        {
            m_Ip = address;
            string host;
            int port;
            bool mapped = HostMap.MapAddress(address, out host, out port);
            if (port < 0)
            {
                port = EngineSettings.GetInt("pingPort", 80);
            }
            IPAddress ip;
            bool loopback = IPAddress.TryParse(host, out ip) ? IPAddress.IsLoopback(ip) : string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase);
            if (mapped || loopback)
            {
                m_Task = Task.Run(() => Connect(host, port));
            }
        }

        static int Connect(string host, int port)
        {
            Stopwatch watch = Stopwatch.StartNew();
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    if (!client.ConnectAsync(host, port).Wait(5000))
                    {
                        return -1;
                    }
                    return (int)watch.ElapsedMilliseconds;
                }
            }
            catch (Exception)
            {
                return -1;
            }
        }

        public bool isDone { get { return m_Task != null && m_Task.IsCompleted && m_Task.Result >= 0; } }

        // Milliseconds to connect, or -1 until done.
        public int time { get { return isDone ? m_Task.Result : -1; } }

        public string ip { get { return m_Ip; } }

        public void DestroyPing()
        {
        }
    }
}
