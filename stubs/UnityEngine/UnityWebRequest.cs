// Stand-in for the Unity engine (UnityEngine.Networking): UnityWebRequest with download/upload handlers, doing real transfers (see WebFetch and the hostMap setting).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
    // The request starts with SendWebRequest; its operation becomes done at the start of the first
    // frame (EngineLoop.Tick) after the transfer ended, and isDone follows the operation.
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        public enum Result
        {
            InProgress = 0,
            Success = 1,
            ConnectionError = 2,
            ProtocolError = 3,
            /// <summary>
            /// The result getter in this stub never returns DataProcessingError. Unity reports that
            /// value when a download handler fails to process the data.
            /// </summary>
            DataProcessingError = 4
        }

        readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        WebFetch m_Fetch;
        UnityWebRequestAsyncOperation m_Operation;
        bool m_Aborted;

        public UnityWebRequest()
        {
            method = kHttpVerbGET;
        }

        public UnityWebRequest(string url) : this()
        {
            this.url = url;
        }

        public UnityWebRequest(string url, string method) : this(url)
        {
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }

        public string method { get; set; }

        // Seconds; 0 waits as long as it takes.
        public int timeout { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        public UploadHandler uploadHandler { get; set; }

        public bool disposeDownloadHandlerOnDispose { get; set; } = true;

        public bool disposeUploadHandlerOnDispose { get; set; } = true;

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        /// <summary>
        /// The postData string is sent as its UTF-8 bytes, exactly as given. Unity URL-encodes
        /// postData before sending it.
        /// </summary>
        public static UnityWebRequest Post(string uri, string postData)
        {
            UnityWebRequest r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(),
                new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? string.Empty)));
            r.uploadHandler.contentType = "application/x-www-form-urlencoded";
            return r;
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            UnityWebRequest r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(formData.data));
            r.uploadHandler.contentType = formData.headers["Content-Type"];
            return r;
        }

        public void SetRequestHeader(string name, string value)
        {
            m_RequestHeaders[name] = value;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; it cannot be sent a second time.");
            }
            Dictionary<string, string> headers = new Dictionary<string, string>(m_RequestHeaders);
            byte[] body = uploadHandler != null ? uploadHandler.data : null;
            if (uploadHandler != null && uploadHandler.contentType != null && !headers.ContainsKey("Content-Type"))
            {
                headers["Content-Type"] = uploadHandler.contentType;
            }
            m_Fetch = WebFetch.Start(method, url, body, headers, timeout, null);
            m_Operation = new UnityWebRequestAsyncOperation(this);
            UnityWebRequestAsyncOperation op = m_Operation;
            EngineLoop.AddFrameTask(() =>
            {
                if (!m_Fetch.Finished)
                {
                    op.m_Progress = m_Fetch.Progress;
                    return false;
                }
                if (downloadHandler != null)
                {
                    downloadHandler.Receive(m_Fetch.m_Data, m_Fetch.m_Headers);
                }
                op.Complete();
                return true;
            });
            return m_Operation;
        }

        [Obsolete("Use SendWebRequest.")]
        public UnityWebRequestAsyncOperation Send()
        {
            return SendWebRequest();
        }

        public bool isDone { get { return m_Operation != null && m_Operation.isDone; } }

        bool Ended { get { return isDone || m_Aborted; } }

        public long responseCode { get { return Ended ? m_Fetch.m_Status : 0; } }

        public string error
        {
            get
            {
                if (m_Aborted)
                {
                    return "Request aborted";
                }
                return isDone ? m_Fetch.m_Error : null;
            }
        }

        public bool isNetworkError { get { return m_Aborted || (isDone && m_Fetch.m_Error != null && m_Fetch.m_NetworkError); } }

        public bool isHttpError { get { return isDone && !m_Fetch.m_NetworkError && m_Fetch.m_Status >= 400; } }

        public Result result
        {
            get
            {
                if (isNetworkError)
                {
                    return Result.ConnectionError;
                }
                if (isHttpError)
                {
                    return Result.ProtocolError;
                }
                return isDone ? Result.Success : Result.InProgress;
            }
        }

        public ulong downloadedBytes { get { return m_Fetch == null ? 0UL : (ulong)m_Fetch.ReceivedBytes; } }

        public string GetResponseHeader(string name)
        {
            string v;
            return isDone && m_Fetch.m_Headers.TryGetValue(name, out v) ? v : null;
        }

        public void Abort()
        {
            if (m_Fetch != null && !m_Fetch.Finished)
            {
                m_Aborted = true;
                m_Fetch.Abort();
            }
        }

        public void Dispose()
        {
            Abort();
            if (disposeDownloadHandlerOnDispose && downloadHandler != null)
            {
                downloadHandler.Dispose();
            }
            if (disposeUploadHandlerOnDispose && uploadHandler != null)
            {
                uploadHandler.Dispose();
            }
        }

        public static string EscapeURL(string s)
        {
            return WWW.EscapeURL(s);
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        /// <summary>
        /// The request argument is dropped, so the operation keeps no link to its request. Unity's
        /// operation exposes its request as webRequest.
        /// </summary>
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
        }
    }

    public abstract class DownloadHandler : IDisposable
    {
        internal byte[] m_Data;
        internal Dictionary<string, string> m_Headers;

        public bool isDone { get { return m_Data != null; } }

        public byte[] data { get { return GetData(); } }

        public string text { get { return GetText(); } }

        protected virtual byte[] GetData()
        {
            return m_Data;
        }

        protected virtual string GetText()
        {
            return m_Data != null ? WebFetch.Decode(m_Data, m_Headers) : null;
        }

        internal virtual void Receive(byte[] data, Dictionary<string, string> headers)
        {
            m_Data = data ?? new byte[0];
            m_Headers = headers;
        }

        public virtual void Dispose()
        {
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public abstract class UploadHandler : IDisposable
    {
        internal byte[] m_Data;

        public byte[] data { get { return m_Data; } }

        public string contentType { get; set; }

        /// <summary>
        /// This always reports 0, even during or after an upload. Unity reports the upload's actual
        /// progress.
        /// </summary>
        public float progress { get { return 0f; } }

        public virtual void Dispose()
        {
        }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            m_Data = data;
        }
    }
}
