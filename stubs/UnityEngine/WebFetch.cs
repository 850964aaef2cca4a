// Stand-in helper for the Unity engine (UnityEngine): the transfer behind WWW, UnityWebRequest and Ping (HttpClient on a background task, file reads, the hostMap setting).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    // The setting hostMap sends requests for some hosts elsewhere: a JSON object or a
    // "host=target,host2=target2" list. A key is a host name or IP (matched ignoring case, any port),
    // host:port (that port only) or *.domain (any name ending in .domain). A target is
    // scheme://host[:port][/path], host:port or host: it replaces the scheme (when it has one), host
    // and port of the URL (a target scheme without a port takes that scheme's default port), and a
    // target path is put before the URL's path. The map is read when each request is made; nothing
    // else rewrites URLs.
    internal static class HostMap
    {
        sealed class Entry
        {
            internal string m_Key;
            internal int m_KeyPort = -1;
            internal string m_Scheme;
            internal string m_Host;
            internal int m_Port = -1;
            internal string m_Path = string.Empty;
        }

        static List<Entry> Read()
        {
            List<Entry> result = new List<Entry>();
            string raw = EngineSettings.Get("hostMap", null);
            if (string.IsNullOrWhiteSpace(raw))
            {
                return result;
            }
            List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();
            string trimmed = raw.Trim();
            if (trimmed.StartsWith("{", StringComparison.Ordinal))
            {
                try
                {
                    using (JsonDocument doc = JsonDocument.Parse(trimmed))
                    {
                        foreach (JsonProperty p in doc.RootElement.EnumerateObject())
                        {
                            if (p.Value.ValueKind == JsonValueKind.String)
                            {
                                pairs.Add(new KeyValuePair<string, string>(p.Name, p.Value.GetString()));
                            }
                        }
                    }
                }
                catch (JsonException e)
                {
                    Debug.LogError("hostMap is not valid JSON: " + e.Message);
                }
            }
            else
            {
                foreach (string item in trimmed.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int eq = item.IndexOf('=');
                    if (eq > 0)
                    {
                        pairs.Add(new KeyValuePair<string, string>(item.Substring(0, eq).Trim(), item.Substring(eq + 1).Trim()));
                    }
                }
            }
            foreach (KeyValuePair<string, string> pair in pairs)
            {
                Entry e = new Entry();
                string key = pair.Key.Trim().ToLowerInvariant();
                int colon = key.LastIndexOf(':');
                int keyPort;
                if (colon > 0 && key.IndexOf(':') == colon && int.TryParse(key.Substring(colon + 1), out keyPort))
                {
                    e.m_KeyPort = keyPort;
                    key = key.Substring(0, colon);
                }
                e.m_Key = key;
                string target = pair.Value.Trim();
                if (target.IndexOf("://", StringComparison.Ordinal) < 0)
                {
                    target = "placeholder://" + target;
                }
                Uri t;
                if (!Uri.TryCreate(target, UriKind.Absolute, out t))
                {
                    Debug.LogError("hostMap target is not a URL: " + pair.Value);
                    continue;
                }
                e.m_Scheme = t.Scheme == "placeholder" ? null : t.Scheme;
                e.m_Host = t.Host;
                e.m_Port = e.m_Scheme != null || !t.IsDefaultPort ? t.Port : -1;
                e.m_Path = t.AbsolutePath == "/" ? string.Empty : t.AbsolutePath.TrimEnd('/');
                result.Add(e);
            }
            return result;
        }

        static Entry Find(List<Entry> entries, string host, int port)
        {
            host = (host ?? string.Empty).ToLowerInvariant();
            foreach (Entry e in entries)
            {
                if (e.m_KeyPort >= 0 && e.m_KeyPort != port)
                {
                    continue;
                }
                if (e.m_Key == host)
                {
                    return e;
                }
                if (e.m_Key.StartsWith("*.", StringComparison.Ordinal) && host.EndsWith(e.m_Key.Substring(1), StringComparison.Ordinal))
                {
                    return e;
                }
            }
            return null;
        }

        // The URL as it is to be fetched.
        internal static string MapUrl(string url)
        {
            Uri u;
            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out u) || u.IsFile || string.IsNullOrEmpty(u.Host))
            {
                return url;
            }
            Entry e = Find(Read(), u.Host, u.Port);
            if (e == null)
            {
                return url;
            }
            UriBuilder b = new UriBuilder(u);
            if (e.m_Scheme != null)
            {
                b.Scheme = e.m_Scheme;
            }
            b.Host = e.m_Host;
            b.Port = e.m_Port >= 0 ? e.m_Port : (e.m_Scheme != null ? -1 : u.Port);
            if (e.m_Path.Length > 0)
            {
                b.Path = e.m_Path + u.AbsolutePath;
            }
            return b.Uri.AbsoluteUri;
        }

        // The host and port a ping of that address goes to; false when the map has no entry.
        internal static bool MapAddress(string address, out string host, out int port)
        {
            host = address;
            port = -1;
            Entry e = Find(Read(), address, -1);
            if (e == null)
            {
                return false;
            }
            host = e.m_Host;
            port = e.m_Port;
            return true;
        }
    }

    // One transfer on a background task. URLs with http(s) go through HttpClient; file:// URLs
    // and plain paths are read from disk. The result fields are read once Finished is true.
    internal sealed class WebFetch
    {
        static readonly HttpClient s_Client = CreateClient();
        static readonly List<WebFetch> s_Running = new List<WebFetch>();

        readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        volatile bool m_Aborted;
        Task m_Task;
        long m_Total = -1;
        long m_Received;

        internal string m_Url;
        internal long m_Status;
        internal string m_Reason = string.Empty;
        internal Dictionary<string, string> m_Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        internal byte[] m_Data = new byte[0];
        internal string m_Error;
        internal bool m_NetworkError;

        static HttpClient CreateClient()
        {
            SocketsHttpHandler handler = new SocketsHttpHandler();
            handler.AllowAutoRedirect = true;
            // UseCookies is false, so this client sends no stored cookies and keeps none from
            // Set-Cookie headers, unlike Unity's UnityWebRequest, which keeps a cookie cache
            // between requests (the one ClearCookieCache empties).
            handler.UseCookies = false;
            handler.AutomaticDecompression = DecompressionMethods.All;
            HttpClient client = new HttpClient(handler);
            client.Timeout = Timeout.InfiniteTimeSpan;
            return client;
        }

        internal bool Finished { get { return m_Task == null || m_Task.IsCompleted; } }

        internal float Progress
        {
            get
            {
                if (Finished)
                {
                    return 1f;
                }
                long total = Interlocked.Read(ref m_Total);
                return total > 0 ? Math.Min(0.99f, (float)Interlocked.Read(ref m_Received) / total) : 0f;
            }
        }

        internal long ReceivedBytes { get { return Interlocked.Read(ref m_Received); } }

        // Starts the transfer. timeoutSeconds 0 waits as long as it takes; saveTo writes the body to that file.
        internal static WebFetch Start(string method, string url, byte[] body, IDictionary<string, string> headers, int timeoutSeconds, string saveTo)
        {
            WebFetch f = new WebFetch();
            f.m_Url = HostMap.MapUrl(url);
            if (timeoutSeconds > 0)
            {
                f.m_Cancel.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
            }
            Dictionary<string, string> h = headers != null ? new Dictionary<string, string>(headers) : new Dictionary<string, string>();
            lock (s_Running)
            {
                s_Running.Add(f);
            }
            f.m_Task = Task.Run(() => f.Run(method ?? "GET", body, h, saveTo));
            return f;
        }

        internal void Abort()
        {
            m_Aborted = true;
            m_Cancel.Cancel();
        }

        async Task Run(string method, byte[] body, Dictionary<string, string> headers, string saveTo)
        {
            try
            {
                Uri uri;
                bool absolute = Uri.TryCreate(m_Url, UriKind.Absolute, out uri);
                if (!absolute || uri.IsFile)
                {
                    string path = absolute ? uri.LocalPath : m_Url;
                    ReadFile(path, saveTo);
                }
                else if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                {
                    await Http(method, uri, body, headers, saveTo).ConfigureAwait(false);
                }
                else
                {
                    Fail("Unsupported protocol: " + uri.Scheme, true);
                }
            }
            catch (OperationCanceledException)
            {
                Fail(m_Aborted ? "Request aborted" : "Request timeout", true);
            }
            catch (HttpRequestException e)
            {
                SocketException se = e.InnerException as SocketException;
                if (se != null && (se.SocketErrorCode == SocketError.HostNotFound || se.SocketErrorCode == SocketError.NoData || se.SocketErrorCode == SocketError.TryAgain))
                {
                    Fail("Cannot resolve destination host", true);
                }
                else
                {
                    Fail("Cannot connect to destination host", true);
                }
            }
            catch (IOException e)
            {
                Fail(e.Message, true);
            }
            catch (UnauthorizedAccessException e)
            {
                Fail(e.Message, true);
            }
            catch (Exception e)
            {
                Fail(e.GetType().Name + ": " + e.Message, true);
            }
            finally
            {
                lock (s_Running)
                {
                    s_Running.Remove(this);
                }
            }
        }

        void Fail(string error, bool network)
        {
            m_Error = error;
            m_NetworkError = network;
        }

        void ReadFile(string path, string saveTo)
        {
            path = Path.GetFullPath(path);
            if (!File.Exists(path))
            {
                Fail("Couldn't open file " + path, true);
                return;
            }
            byte[] data = File.ReadAllBytes(path);
            Interlocked.Exchange(ref m_Total, data.Length);
            Interlocked.Exchange(ref m_Received, data.Length);
            if (saveTo != null)
            {
                File.WriteAllBytes(saveTo, data);
            }
            else
            {
                m_Data = data;
            }
        }

        async Task Http(string method, Uri uri, byte[] body, Dictionary<string, string> headers, string saveTo)
        {
            using (HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), uri))
            {
                if (body != null)
                {
                    request.Content = new ByteArrayContent(body);
                }
                foreach (KeyValuePair<string, string> h in headers)
                {
                    if (request.Headers.TryAddWithoutValidation(h.Key, h.Value))
                    {
                        continue;
                    }
                    if (request.Content == null)
                    {
                        request.Content = new ByteArrayContent(new byte[0]);
                    }
                    request.Content.Headers.Remove(h.Key);
                    request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                using (HttpResponseMessage response = await s_Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, m_Cancel.Token).ConfigureAwait(false))
                {
                    Dictionary<string, string> received = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    received["STATUS"] = "HTTP/" + response.Version.ToString(2) + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers)
                    {
                        received[h.Key] = string.Join(", ", h.Value);
                    }
                    foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers)
                    {
                        received[h.Key] = string.Join(", ", h.Value);
                    }
                    long? length = response.Content.Headers.ContentLength;
                    if (length.HasValue)
                    {
                        Interlocked.Exchange(ref m_Total, length.Value);
                    }
                    MemoryStream memory = saveTo == null ? new MemoryStream() : null;
                    using (Stream output = saveTo != null ? (Stream)File.Create(saveTo) : memory)
                    using (Stream input = await response.Content.ReadAsStreamAsync(m_Cancel.Token).ConfigureAwait(false))
                    {
                        byte[] buffer = new byte[81920];
                        int n;
                        while ((n = await input.ReadAsync(buffer, 0, buffer.Length, m_Cancel.Token).ConfigureAwait(false)) > 0)
                        {
                            output.Write(buffer, 0, n);
                            Interlocked.Add(ref m_Received, n);
                        }
                        if (memory != null)
                        {
                            m_Data = memory.ToArray();
                        }
                    }
                    m_Headers = received;
                    m_Status = (int)response.StatusCode;
                    m_Reason = response.ReasonPhrase ?? string.Empty;
                    if (m_Status >= 400)
                    {
                        Fail(m_Status.ToString(CultureInfo.InvariantCulture) + " " + m_Reason, false);
                    }
                }
            }
        }

        // Text of the body: UTF-8 unless the Content-Type names another charset; a byte order mark is dropped.
        internal static string Decode(byte[] data, Dictionary<string, string> headers)
        {
            if (data == null)
            {
                return string.Empty;
            }
            System.Text.Encoding enc = System.Text.Encoding.UTF8;
            string type;
            if (headers != null && headers.TryGetValue("Content-Type", out type))
            {
                int i = type.IndexOf("charset=", StringComparison.OrdinalIgnoreCase);
                if (i >= 0)
                {
                    try
                    {
                        enc = System.Text.Encoding.GetEncoding(type.Substring(i + 8).Trim('"', ' ', ';'));
                    }
                    catch (ArgumentException)
                    {
                    }
                }
            }
            int start = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
            return enc.GetString(data, start, data.Length - start);
        }

        // Cancels every transfer still running.
        internal static void AbortAll()
        {
            WebFetch[] running;
            lock (s_Running)
            {
                running = s_Running.ToArray();
                s_Running.Clear();
            }
            foreach (WebFetch f in running)
            {
                f.Abort();
            }
        }
    }
}
