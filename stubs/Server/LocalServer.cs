// Stand-in for the app's servers: LocalServer, the HTTP front (documents, files, placeholder images, account, test admin paths).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace EvrerelServer
{
    // Requests arrive as /<original host>/<original path>?<original query> (the engine's hostMap
    // maps each placeholder host to http://127.0.0.1:PORT/<host>). The data folder is copied to
    // <state>/data at Start, so writes and /_test/ changes never touch the shipped folder.
    public sealed class LocalServer : IDisposable
    {
        sealed class Resp
        {
            public int Status = 200;
            public byte[] Body = new byte[0];
            public string Type = "application/json";
            public string ETag;
            public DateTime? LastModified;
            public bool Ranges;
            public readonly Dictionary<string, string> Headers = new Dictionary<string, string>();
        }

        readonly object _gate = new object();
        readonly ManualResetEventSlim _stopped = new ManualResetEventSlim(false);
        readonly Dictionary<string, int> _counts = new Dictionary<string, int>();
        readonly List<JsonObject> _log = new List<JsonObject>();
        HttpListener _listener;
        bool _ownsState;
        DocStore _store;
        JsonObject _account;

        public int Port { get; private set; }
        public string DataDir { get; private set; }
        public string StateDir { get; private set; }
        // One line per request when set (the console program sets it unless --quiet).
        public TextWriter Log { get; set; }
        public string BaseUrl { get { return "http://127.0.0.1:" + Port; } }

        // Binds 127.0.0.1:port (0 picks a free port) and serves dataDir; returns the bound port.
        // stateDir (default: a new temporary folder, removed by Stop) holds the working copy of the
        // data and account.json.
        public int Start(int port, string dataDir, string stateDir = null)
        {
            if (_listener != null) throw new InvalidOperationException("already started");
            if (!Directory.Exists(dataDir)) throw new DirectoryNotFoundException("data folder not found: " + dataDir);
            DataDir = Path.GetFullPath(dataDir);
            _ownsState = stateDir == null;
            StateDir = Path.GetFullPath(stateDir ?? Path.Combine(Path.GetTempPath(), "evrerel-server-" + Guid.NewGuid().ToString("N")));
            for (int attempt = 0; ; attempt++)
            {
                int p = port != 0 ? port : FreePort();
                var listener = new HttpListener();
                listener.Prefixes.Add("http://127.0.0.1:" + p + "/");
                try { listener.Start(); }
                catch (HttpListenerException) when (port == 0 && attempt < 5) { listener.Close(); continue; }
                _listener = listener;
                Port = p;
                break;
            }
            try { ResetState(); }
            catch (Exception) { Stop(); throw; }
            _stopped.Reset();
            Task.Run(AcceptLoop);
            return Port;
        }

        public void Stop()
        {
            HttpListener l;
            lock (_gate) { l = _listener; _listener = null; }
            if (l != null)
            {
                try { l.Stop(); l.Close(); } catch (ObjectDisposedException) { }
                if (_ownsState) { try { Directory.Delete(StateDir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { } }
            }
            _stopped.Set();
        }

        public void Dispose() { Stop(); }

        // Blocks until Stop or POST /_test/shutdown.
        public bool WaitForShutdown(int millisecondsTimeout = Timeout.Infinite) { return _stopped.Wait(millisecondsTimeout); }

        // The shipped data folder: "data" beside Server.csproj, looked for upwards from the program's
        // folder and from the current folder (also as stubs/Server/data), then beside the project
        // this assembly was built from; else ./data.
        public static string FindDefaultDataDir()
        {
            var built = typeof(LocalServer).Assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyMetadataAttribute), false)
                .Cast<System.Reflection.AssemblyMetadataAttribute>().FirstOrDefault(m => m.Key == "ServerProjectDir")?.Value;
            foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory(), built ?? "" })
            {
                if (start == "") continue;
                for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                {
                    foreach (var proj in new[] { d.FullName, Path.Combine(d.FullName, "stubs", "Server"), Path.Combine(d.FullName, "Server") })
                    {
                        if (File.Exists(Path.Combine(proj, "Server.csproj")) && Directory.Exists(Path.Combine(proj, "data")))
                            return Path.Combine(proj, "data");
                    }
                }
            }
            return Path.Combine(Directory.GetCurrentDirectory(), "data");
        }

        static int FreePort()
        {
            var t = new TcpListener(IPAddress.Loopback, 0);
            t.Start();
            int p = ((IPEndPoint)t.LocalEndpoint).Port;
            t.Stop();
            return p;
        }

        void ResetState()
        {
            var data = Path.Combine(StateDir, "data");
            if (Directory.Exists(data)) Directory.Delete(data, true);
            CopyTree(DataDir, data);
            _store = new DocStore(data);
            _account = DefaultAccount();
            SaveAccount();
            _counts.Clear();
            _log.Clear();
        }

        static void CopyTree(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var f in Directory.GetFiles(from))
            {
                var dest = Path.Combine(to, Path.GetFileName(f));
                File.Copy(f, dest);
                File.SetLastWriteTimeUtc(dest, File.GetLastWriteTimeUtc(f));
            }
            foreach (var d in Directory.GetDirectories(from)) CopyTree(d, Path.Combine(to, Path.GetFileName(d)));
        }

        async Task AcceptLoop()
        {
            while (true)
            {
                HttpListener l = _listener;
                if (l == null) return;
                HttpListenerContext ctx;
                try { ctx = await l.GetContextAsync(); }
                catch (Exception) { if (_listener == null) return; continue; }
                _ = Task.Run(() => Process(ctx));
            }
        }

        void Process(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            Resp resp;
            bool shutdown = false;
            try
            {
                byte[] body;
                using (var ms = new MemoryStream()) { req.InputStream.CopyTo(ms); body = ms.ToArray(); }
                lock (_gate) resp = Handle(req, body, out shutdown);
            }
            catch (Exception e)
            {
                resp = Json(500, new JsonObject { ["error"] = "internal_error", ["reason"] = e.Message });
            }
            try { Write(ctx, resp); }
            catch (Exception) { }
            var log = Log;
            if (log != null) lock (log) { log.WriteLine(req.HttpMethod + " " + req.RawUrl + " -> " + resp.Status); log.Flush(); }
            if (shutdown) Task.Run(() => { Thread.Sleep(50); Stop(); });
        }

        void Write(HttpListenerContext ctx, Resp r)
        {
            var req = ctx.Request;
            var res = ctx.Response;
            byte[] body = r.Body;
            int status = r.Status;
            if (status == 200 && (req.HttpMethod == "GET" || req.HttpMethod == "HEAD"))
            {
                if (NotModified(req, r)) { status = 304; body = new byte[0]; }
                else if (r.Ranges && req.Headers["Range"] != null) body = ApplyRange(req.Headers["Range"], body, res, ref status);
            }
            res.StatusCode = status;
            res.KeepAlive = true;
            res.Headers["Server"] = "evrerel-stand-in";
            if (r.ETag != null) res.Headers["ETag"] = r.ETag;
            if (r.LastModified.HasValue) res.Headers["Last-Modified"] = r.LastModified.Value.ToString("r", CultureInfo.InvariantCulture);
            if (r.Ranges) res.Headers["Accept-Ranges"] = "bytes";
            foreach (var kv in r.Headers) res.Headers[kv.Key] = kv.Value;
            if (status != 304) res.ContentType = r.Type;
            if (status == 304 || status == 204) { res.Close(); return; }
            res.ContentLength64 = body.Length;
            if (req.HttpMethod != "HEAD") res.OutputStream.Write(body, 0, body.Length);
            res.Close();
        }

        // If-None-Match (when sent) decides alone; otherwise If-Modified-Since not older than the
        // resource's time gives 304.
        static bool NotModified(HttpListenerRequest req, Resp r)
        {
            var inm = req.Headers["If-None-Match"];
            if (inm != null)
            {
                if (r.ETag == null) return false;
                Func<string, string> norm = t => t.Trim().StartsWith("W/") ? t.Trim().Substring(2) : t.Trim();
                return inm.Split(',').Any(t => norm(t) == "*" || norm(t) == norm(r.ETag));
            }
            var ims = req.Headers["If-Modified-Since"];
            DateTime since;
            if (ims != null && r.LastModified.HasValue
                && DateTime.TryParse(ims, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out since))
            {
                var t = r.LastModified.Value;
                t = new DateTime(t.Ticks - t.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
                return t <= since;
            }
            return false;
        }

        static byte[] ApplyRange(string header, byte[] body, HttpListenerResponse res, ref int status)
        {
            var m = Regex.Match(header, @"^\s*bytes=(\d*)-(\d*)\s*$");
            if (!m.Success || (m.Groups[1].Value == "" && m.Groups[2].Value == "")) return body;
            long len = body.Length, from, to;
            if (m.Groups[1].Value == "") { from = Math.Max(0, len - long.Parse(m.Groups[2].Value)); to = len - 1; }
            else { from = long.Parse(m.Groups[1].Value); to = m.Groups[2].Value == "" ? len - 1 : Math.Min(len - 1, long.Parse(m.Groups[2].Value)); }
            if (from >= len || from > to)
            {
                status = 416;
                res.Headers["Content-Range"] = "bytes */" + len;
                return new byte[0];
            }
            status = 206;
            res.Headers["Content-Range"] = "bytes " + from + "-" + to + "/" + len;
            return body.Skip((int)from).Take((int)(to - from + 1)).ToArray();
        }

        // ---- routing ------------------------------------------------------------------------------

        Resp Handle(HttpListenerRequest req, byte[] body, out bool shutdown)
        {
            shutdown = false;
            string raw = req.RawUrl ?? "/";
            int qi = raw.IndexOf('?');
            string rawPath = qi < 0 ? raw : raw.Substring(0, qi);
            var query = ParseQuery(qi < 0 ? "" : raw.Substring(qi + 1));
            var segs = rawPath.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToList();
            string method = req.HttpMethod;

            if (segs.Count > 0 && segs[0] == "_test") return Admin(method, segs.Skip(1).ToList(), query, body, out shutdown);

            string path = "/" + string.Join("/", segs);
            int n;
            _counts[path] = _counts.TryGetValue(path, out n) ? n + 1 : 1;
            var entry = new JsonObject
            {
                ["method"] = method, ["path"] = path, ["url"] = raw,
                ["if_none_match"] = req.Headers["If-None-Match"], ["if_modified_since"] = req.Headers["If-Modified-Since"],
                ["authorization"] = req.Headers["Authorization"],
            };
            _log.Add(entry);
            if (_log.Count > 1000) _log.RemoveAt(0);

            var r = Account(method, segs, query, body, req) ?? Serve(method, segs, query, body, req);
            entry["status"] = r.Status == 200 && (method == "GET" || method == "HEAD") && NotModified(req, r) ? 304 : r.Status;
            return r;
        }

        static Dictionary<string, string> ParseQuery(string q)
        {
            var d = new Dictionary<string, string>();
            foreach (var part in q.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = part.IndexOf('=');
                var k = WebUtility.UrlDecode(eq < 0 ? part : part.Substring(0, eq));
                d[k] = eq < 0 ? "" : WebUtility.UrlDecode(part.Substring(eq + 1));
            }
            return d;
        }

        Resp Serve(string method, List<string> segs, Dictionary<string, string> query, byte[] body, HttpListenerRequest req)
        {
            if (segs.Count == 0) return Welcome();
            for (int i = 0; i < 4; i++)
            {
                var to = _store.Rewrite(segs, query);
                if (to == null) break;
                segs = to;
            }
            string host = segs[0];
            var rest = segs.Skip(1).ToList();
            if (!DocStore.SafeSegment(host)) return Error(400, "bad_request", "bad host");
            if (rest.Count == 0) return Welcome();
            if (host == "api.vimeo.com") { var v = Vimeo(rest, query, req); if (v != null) return v; }
            bool read = method == "GET" || method == "HEAD";

            var file = _store.PathOf(segs);
            if (file != null && File.Exists(file))
                return read ? FileResp(file, null) : Error(405, "method_not_allowed", "Only GET and HEAD are allowed for files");

            string db = rest[0];
            if (_store.DbExists(host, db))
            {
                if (rest.Count == 1) return Database(method, host, db, query, body);
                // _all_docs answers only GET and HEAD here, while CouchDB also accepts POST to
                // _all_docs with a keys list in the body.
                if (rest[1] == "_all_docs")
                    return read ? Rows(_store.AllDocsRows(host, db), query, host, db) : Error(405, "method_not_allowed", "Only GET and HEAD are allowed");
                if (rest[1] == "_design" && rest.Count == 5 && rest[3] == "_view")
                {
                    // Views likewise refuse POST here, while CouchDB accepts POST on a view to
                    // query it by a list of keys.
                    if (!read) return Error(405, "method_not_allowed", "Only GET and HEAD are allowed");
                    string err;
                    var rows = _store.ViewRows(host, db, rest[2], rest[4], out err);
                    return rows == null ? Error(404, "not_found", err) : Rows(rows, query, host, db);
                }
                if (rest[1] == "_design" && rest.Count == 3) return Document(method, host, db, "_design/" + rest[2], query, body, req);
                // Every other id that starts with an underscore is rejected here, including
                // _local/<id>. CouchDB also serves local documents under /<db>/_local/<id>.
                if (rest[1].StartsWith("_")) return Error(400, "illegal_docid", "Only reserved document ids may start with underscore.");
                if (rest.Count == 2) return Document(method, host, db, rest[1], query, body, req);
                if (read) return Attachment(host, db, rest[1], string.Join("/", rest.Skip(2)));
                // Attachments can only be read here. CouchDB also accepts PUT and DELETE on
                // /<db>/<doc>/<attachment> to add, replace or remove one.
                return Error(405, "method_not_allowed", "Attachments are read-only here");
            }
            if (rest.Count == 1 && method == "PUT" && _store.DbDir(host, db) != null)
            {
                Directory.CreateDirectory(_store.DbDir(host, db));
                return Json(201, new JsonObject { ["ok"] = true });
            }
            if (read)
            {
                var png = Placeholder(rest[rest.Count - 1]);
                if (png != null) return png;
            }
            return Error(404, "not_found", "missing");
        }

        static Resp Welcome()
        {
            return Json(200, new JsonObject { ["couchdb"] = "Welcome", ["version"] = "stand-in", ["vendor"] = new JsonObject { ["name"] = "local stand-in" } });
        }

        Resp Database(string method, string host, string db, Dictionary<string, string> query, byte[] body)
        {
            if (method == "GET" || method == "HEAD")
            {
                var docs = _store.AllDocs(host, db, true);
                // doc_del_count is always 0 here and update_seq is just the current document
                // count, so update_seq drops when a document is deleted. CouchDB counts deleted
                // documents and reports an update sequence that moves forward on every write,
                // deletions included.
                return Json(200, new JsonObject { ["db_name"] = db, ["doc_count"] = docs.Count, ["doc_del_count"] = 0, ["update_seq"] = docs.Count });
            }
            if (method == "PUT") return Error(412, "file_exists", "The database could not be created, the file already exists.");
            if (method != "POST") return Error(405, "method_not_allowed", "Only GET, HEAD, PUT and POST are allowed");
            var doc = ParseBody(body) as JsonObject;
            if (doc == null) return Error(400, "bad_request", "Document must be a JSON object");
            var id = Js.Str(doc["_id"]) ?? Guid.NewGuid().ToString("N");
            return Store(host, db, id, doc, Js.Str(doc["_rev"]), false);
        }

        Resp Document(string method, string host, string db, string id, Dictionary<string, string> query, byte[] body, HttpListenerRequest req)
        {
            if (_store.DocFile(host, db, id) == null) return Error(400, "illegal_docid", "bad document id");
            string rev;
            switch (method)
            {
                case "GET":
                case "HEAD":
                {
                    // The query is not read for GET or HEAD here, so CouchDB options such as rev,
                    // revs or attachments=true have no effect. The ETag that Json sets is a hash
                    // of the response bytes, not the quoted revision that CouchDB sends for a
                    // document. An If-None-Match that carries a revision therefore never gives 304
                    // here.
                    var doc = _store.ReadDoc(host, db, id);
                    if (doc == null) return Error(404, "not_found", "missing");
                    var r = Json(200, doc);
                    r.LastModified = File.GetLastWriteTimeUtc(_store.DocFile(host, db, id));
                    return r;
                }
                case "PUT":
                {
                    var doc = ParseBody(body) as JsonObject;
                    if (doc == null) return Error(400, "bad_request", "Document must be a JSON object");
                    query.TryGetValue("rev", out rev);
                    return Store(host, db, id, doc, Js.Str(doc["_rev"]) ?? rev ?? IfMatch(req), false);
                }
                case "DELETE":
                {
                    var doc = _store.ReadDoc(host, db, id);
                    if (doc == null) return Error(404, "not_found", "missing");
                    query.TryGetValue("rev", out rev);
                    rev = rev ?? IfMatch(req);
                    var cur = Js.Str(doc["_rev"]);
                    if (cur != null && rev != cur) return Error(409, "conflict", "Document update conflict.");
                    _store.DeleteDoc(host, db, id);
                    // The reply echoes the revision the client gave (or null if none was given and
                    // the stored document had no _rev). CouchDB instead replies with the new
                    // revision it creates for the deletion.
                    return Json(200, new JsonObject { ["ok"] = true, ["id"] = id, ["rev"] = rev });
                }
                default: return Error(405, "method_not_allowed", "Only GET, HEAD, PUT and DELETE are allowed");
            }
        }

        static string IfMatch(HttpListenerRequest req) { var v = req.Headers["If-Match"]; return v == null ? null : v.Trim('"', ' '); }

        Resp Store(string host, string db, string id, JsonObject doc, string rev, bool force)
        {
            bool conflict;
            var newRev = _store.PutDoc(host, db, id, doc, rev, force, out conflict);
            if (conflict) return Error(409, "conflict", "Document update conflict.");
            var r = Json(201, new JsonObject { ["ok"] = true, ["id"] = id, ["rev"] = newRev });
            r.ETag = "\"" + newRev + "\"";
            return r;
        }

        Resp Attachment(string host, string db, string id, string name)
        {
            var doc = _store.ReadDoc(host, db, id);
            if (doc == null) return Error(404, "not_found", "Document is missing attachment");
            var stub = (doc["_attachments"] as JsonObject)?[name] as JsonObject;
            if (stub == null) return Error(404, "not_found", "Document is missing attachment");
            var type = Js.Str(stub["content_type"]) ?? "application/octet-stream";
            var file = _store.AttachmentFile(host, db, id, name);
            if (file != null && File.Exists(file)) return FileResp(file, type);
            var data = Js.Str(stub["data"]);
            if (data != null)
            {
                var bytes = Convert.FromBase64String(data);
                return new Resp { Body = bytes, Type = type, ETag = "\"" + Js.Hash(bytes) + "\"", Ranges = true };
            }
            return Placeholder(name) ?? Error(404, "not_found", "attachment data is missing");
        }

        Resp Rows(List<ViewRow> rows, Dictionary<string, string> query, string host, string db)
        {
            string err;
            var result = DocStore.Query(rows, query, out err);
            if (result == null) return Error(400, "query_parse_error", err);
            var r = Json(200, result);
            r.LastModified = _store.LastWrite(host, db);
            return r;
        }

        static readonly Dictionary<string, string> Types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            [".json"] = "application/json", [".txt"] = "text/plain; charset=utf-8", [".html"] = "text/html; charset=utf-8",
            [".png"] = "image/png", [".jpg"] = "image/jpeg", [".jpeg"] = "image/jpeg", [".gif"] = "image/gif",
            [".mp4"] = "video/mp4", [".zip"] = "application/zip", [".xml"] = "application/xml", [".csv"] = "text/csv",
        };

        static Resp FileResp(string file, string type)
        {
            var bytes = File.ReadAllBytes(file);
            string t;
            if (type == null) type = Types.TryGetValue(Path.GetExtension(file), out t) ? t : "application/octet-stream";
            return new Resp
            {
                Body = bytes, Type = type, Ranges = true,
                ETag = "\"" + Js.Hash(bytes) + "\"", LastModified = File.GetLastWriteTimeUtc(file),
            };
        }

        // A last path segment naming a size ("640x480", "img_295x166.jpg", "w320" = 320x320) gives a
        // generated grey PNG of that size.
        static Resp Placeholder(string segment)
        {
            int w, h;
            var m = Regex.Match(segment, @"(?:^|[^0-9])(\d{1,5})x(\d{1,5})(?:\.(?:png|jpe?g))?$", RegexOptions.IgnoreCase);
            if (m.Success) { w = int.Parse(m.Groups[1].Value); h = int.Parse(m.Groups[2].Value); }
            else
            {
                m = Regex.Match(segment, @"^(?:w(\d{1,5})|(\d{1,5})w)(?:\.(?:png|jpe?g))?$", RegexOptions.IgnoreCase);
                if (!m.Success) return null;
                w = h = int.Parse(m.Groups[1].Value + m.Groups[2].Value);
            }
            if (w < 1 || h < 1 || w > 8192 || h > 8192) return Error(400, "bad_request", "placeholder size out of range");
            return new Resp { Body = Png.Blank(w, h), Type = "image/png", ETag = "\"png-" + w + "x" + h + "\"" };
        }

        // api.vimeo.com .../albums/<id>/videos: videos are data/api.vimeo.com/albums/<id>/videos/*.json
        // (an album exists when data/api.vimeo.com/albums/<id>/ does); query filters by name
        // (case-insensitive substring), per_page/page page the list, fields picks dotted fields.
        Resp Vimeo(List<string> rest, Dictionary<string, string> query, HttpListenerRequest req)
        {
            int a = rest.IndexOf("albums");
            if (a < 0 || rest.Count != a + 3 || rest[a + 2] != "videos") return null;
            var auth = req.Headers["Authorization"] ?? "";
            if (!auth.StartsWith("Bearer ") || auth.Length <= 7)
                return Json(401, new JsonObject { ["error"] = "A valid user token must be passed.", ["error_code"] = 8003 });
            var dir = _store.PathOf(new[] { "api.vimeo.com", "albums", rest[a + 1] });
            if (dir == null || !Directory.Exists(dir)) return Json(404, new JsonObject { ["error"] = "The requested album couldn't be found." });
            var vdir = Path.Combine(dir, "videos");
            var videos = (Directory.Exists(vdir) ? Directory.GetFiles(vdir, "*.json").OrderBy(f => f, StringComparer.Ordinal) : Enumerable.Empty<string>())
                .Select(f => { JsonNode node; return Js.TryParse(File.ReadAllText(f), out node) ? node as JsonObject : null; })
                .Where(v => v != null).ToList();
            string text;
            if (query.TryGetValue("query", out text) && text != "")
                videos = videos.Where(v => (Js.Str(v["name"]) ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            int perPage = 25, page = 1;
            if (query.TryGetValue("per_page", out text) && (!int.TryParse(text, out perPage) || perPage < 1 || perPage > 100))
                return Json(400, new JsonObject { ["error"] = "per_page must be between 1 and 100" });
            if (query.TryGetValue("page", out text) && (!int.TryParse(text, out page) || page < 1))
                return Json(400, new JsonObject { ["error"] = "page must be a positive number" });
            var fields = query.TryGetValue("fields", out text) && text != "" ? text.Split(',').Select(f => f.Trim().Split('.')).ToList() : null;
            var data = new JsonArray(videos.Skip((page - 1) * perPage).Take(perPage).Select(v => fields == null ? Js.Clone(v) : Pick(v, fields)).ToArray());
            int last = Math.Max(1, (videos.Count + perPage - 1) / perPage);
            Func<int, string> link = p => "/" + string.Join("/", rest) + "?page=" + p + "&per_page=" + perPage;
            return Json(200, new JsonObject
            {
                ["total"] = videos.Count, ["page"] = page, ["per_page"] = perPage,
                ["paging"] = new JsonObject
                {
                    ["next"] = page < last ? link(page + 1) : null, ["previous"] = page > 1 ? link(page - 1) : null,
                    ["first"] = link(1), ["last"] = link(last),
                },
                ["data"] = data,
            });
        }

        static JsonNode Pick(JsonNode src, List<string[]> paths)
        {
            if (src is JsonArray arr) return new JsonArray(arr.Select(e => Pick(e, paths)).ToArray());
            var obj = src as JsonObject;
            if (obj == null) return Js.Clone(src);
            var res = new JsonObject();
            foreach (var g in paths.Where(p => p.Length > 0).GroupBy(p => p[0]))
            {
                JsonNode v;
                if (!obj.TryGetPropertyValue(g.Key, out v)) continue;
                res[g.Key] = g.Any(p => p.Length == 1) ? Js.Clone(v) : Pick(v, g.Select(p => p.Skip(1).ToArray()).ToList());
            }
            return res;
        }

        // ---- account (OAuth implicit grant + refresh) -------------------------------------------

        // Answers on any host prefix (or none): /dialog/authorize, /api/user, /api/user/inapps,
        // /oauth/token, /logout, /me. One user, kept in <state>/account.json.
        Resp Account(string method, List<string> segs, Dictionary<string, string> query, byte[] body, HttpListenerRequest req)
        {
            foreach (var skip in new[] { 0, 1 })
            {
                if (segs.Count <= skip) break;
                var p = "/" + string.Join("/", segs.Skip(skip));
                switch (p)
                {
                    case "/dialog/authorize": return Authorize(query);
                    case "/api/user": return User(req, false);
                    case "/api/user/inapps": return User(req, true);
                    case "/oauth/token": return TokenRefresh(method, query, body);
                    case "/logout":
                        ((JsonObject)_account["access_tokens"]).Clear();
                        ((JsonObject)_account["refresh_tokens"]).Clear();
                        SaveAccount();
                        return Html(200, "Signed out.");
                    case "/me":
                    {
                        string token;
                        query.TryGetValue("access_token", out token);
                        return ValidAccess(token) ? Html(200, "Signed in as " + Js.Str(_account["name"]) + ".") : Html(401, "Not signed in.");
                    }
                }
            }
            return null;
        }

        static JsonObject DefaultAccount()
        {
            return new JsonObject
            {
                ["name"] = "Test User", ["username"] = "test.user", ["scheme"] = "evrerel", ["expires_in"] = 3600,
                ["inapps"] = new JsonArray(), ["access_tokens"] = new JsonObject(), ["refresh_tokens"] = new JsonObject(),
            };
        }

        void SaveAccount() { Directory.CreateDirectory(StateDir); File.WriteAllText(Path.Combine(StateDir, "account.json"), Js.Write(_account)); }

        static long Now() { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }

        static long Long(JsonNode n) { return (long)double.Parse(n.ToJsonString(), CultureInfo.InvariantCulture); }

        bool ValidAccess(string token)
        {
            JsonNode exp;
            return !string.IsNullOrEmpty(token) && ((JsonObject)_account["access_tokens"]).TryGetPropertyValue(token, out exp)
                && Long(exp) > Now();
        }

        JsonObject IssueTokens()
        {
            var access = Guid.NewGuid().ToString("N");
            var refresh = Guid.NewGuid().ToString("N");
            long life = Long(_account["expires_in"]);
            _account["access_tokens"][access] = Now() + life;
            _account["refresh_tokens"][refresh] = true;
            SaveAccount();
            return new JsonObject { ["access_token"] = access, ["token_type"] = "bearer", ["expires_in"] = life, ["refresh_token"] = refresh };
        }

        Resp Authorize(Dictionary<string, string> query)
        {
            string clientId, state, type, redirect;
            query.TryGetValue("client_id", out clientId);
            query.TryGetValue("state", out state);
            query.TryGetValue("response_type", out type);
            if (!query.TryGetValue("redirect_uri", out redirect) || redirect == "") redirect = Js.Str(_account["scheme"]) + "://authorize";
            if (string.IsNullOrEmpty(clientId)) return Error(400, "invalid_request", "client_id is required");
            var parts = new List<KeyValuePair<string, string>>();
            if (type != "token")
            {
                parts.Add(new KeyValuePair<string, string>("error", "unsupported_response_type"));
                parts.Add(new KeyValuePair<string, string>("error_uri", "/logout"));
            }
            else
            {
                foreach (var kv in IssueTokens()) parts.Add(new KeyValuePair<string, string>(kv.Key, kv.Value.ToString()));
            }
            if (state != null) parts.Add(new KeyValuePair<string, string>("state", state));
            var location = redirect + "#" + string.Join("&", parts.Select(kv => kv.Key + "=" + Uri.EscapeDataString(kv.Value)));
            var r = Html(302, "Redirecting to " + WebUtility.HtmlEncode(location));
            r.Headers["Location"] = location;
            return r;
        }

        Resp User(HttpListenerRequest req, bool inapps)
        {
            var auth = req.Headers["Authorization"] ?? "";
            var token = auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? auth.Substring(7).Trim() : null;
            if (!ValidAccess(token)) return Error(401, "unauthorized", "invalid or expired access token");
            if (inapps) return Json(200, new JsonObject { ["active"] = Js.Clone(_account["inapps"]) });
            return Json(200, new JsonObject { ["name"] = Js.Clone(_account["name"]), ["username"] = Js.Clone(_account["username"]), ["activeInapps"] = Js.Clone(_account["inapps"]) });
        }

        Resp TokenRefresh(string method, Dictionary<string, string> query, byte[] body)
        {
            if (method != "POST") return Error(405, "method_not_allowed", "Only POST is allowed");
            var form = ParseQuery(Encoding.UTF8.GetString(body));
            foreach (var kv in query) if (!form.ContainsKey(kv.Key)) form[kv.Key] = kv.Value;
            string grant, refresh;
            form.TryGetValue("grant_type", out grant);
            form.TryGetValue("refresh_token", out refresh);
            if (grant != "refresh_token") return Error(400, "unsupported_grant_type", "only refresh_token is supported");
            var tokens = (JsonObject)_account["refresh_tokens"];
            if (string.IsNullOrEmpty(refresh) || !tokens.ContainsKey(refresh)) return Error(400, "invalid_grant", "unknown refresh token");
            tokens.Remove(refresh);
            return Json(200, IssueTokens());
        }

        // ---- /_test/ admin paths --------------------------------------------------------------------

        Resp Admin(string method, List<string> segs, Dictionary<string, string> query, byte[] body, out bool shutdown)
        {
            shutdown = false;
            string what = segs.Count > 0 ? segs[0] : "";
            bool post = method == "POST" || method == "PUT";
            string v;
            switch (what)
            {
                case "shutdown":
                    if (!post) break;
                    shutdown = true;
                    return Json(200, new JsonObject { ["ok"] = true });
                case "reset":
                    if (!post) break;
                    ResetState();
                    return Json(200, new JsonObject { ["ok"] = true });
                case "requests":
                    if (method == "DELETE") { _counts.Clear(); _log.Clear(); return Json(200, new JsonObject { ["ok"] = true }); }
                    if (query.TryGetValue("path", out v))
                    {
                        int c;
                        return Json(200, new JsonObject { ["path"] = v, ["count"] = _counts.TryGetValue(v, out c) ? c : 0 });
                    }
                    var counts = new JsonObject();
                    foreach (var kv in _counts.OrderBy(k => k.Key, StringComparer.Ordinal)) counts[kv.Key] = kv.Value;
                    return Json(200, new JsonObject { ["counts"] = counts });
                case "log":
                    return Json(200, new JsonObject { ["requests"] = new JsonArray(_log.Select(e => Js.Clone(e)).ToArray()) });
                case "account":
                    return Json(200, Js.Clone(_account));
                case "grant":
                case "revoke":
                {
                    if (!post) break;
                    if (!query.TryGetValue("inapp", out v) || v == "") return Error(400, "bad_request", "inapp is required");
                    var list = ((JsonArray)_account["inapps"]).Select(Js.Str).Where(s => s != v).ToList();
                    if (what == "grant") list.Add(v);
                    _account["inapps"] = new JsonArray(list.Select(s => (JsonNode)JsonValue.Create(s)).ToArray());
                    SaveAccount();
                    return Json(200, new JsonObject { ["ok"] = true, ["inapps"] = Js.Clone(_account["inapps"]) });
                }
                case "expire":
                {
                    if (!post) break;
                    var tokens = (JsonObject)_account["access_tokens"];
                    foreach (var k in tokens.Select(kv => kv.Key).ToList()) tokens[k] = 0;
                    SaveAccount();
                    return Json(200, new JsonObject { ["ok"] = true });
                }
                case "config":
                {
                    if (!post) break;
                    foreach (var key in new[] { "name", "username", "scheme" })
                        if (query.TryGetValue(key, out v)) _account[key] = v;
                    int life;
                    if (query.TryGetValue("expires_in", out v) && int.TryParse(v, out life)) _account["expires_in"] = life;
                    SaveAccount();
                    return Json(200, Js.Clone(_account));
                }
                case "doc":
                {
                    // /_test/doc/<host>/<db>/<docid...>: PUT/POST stores (no rev check), DELETE removes.
                    if (segs.Count < 4) return Error(400, "bad_request", "use /_test/doc/<host>/<db>/<docid>");
                    string host = segs[1], db = segs[2], id = string.Join("/", segs.Skip(3));
                    if (_store.DocFile(host, db, id) == null) return Error(400, "bad_request", "bad host, db or id");
                    if (method == "DELETE")
                        return _store.DeleteDoc(host, db, id) ? Json(200, new JsonObject { ["ok"] = true }) : Error(404, "not_found", "missing");
                    if (!post) break;
                    var doc = ParseBody(body) as JsonObject;
                    if (doc == null) return Error(400, "bad_request", "Document must be a JSON object");
                    return Store(host, db, id, doc, null, true);
                }
                case "file":
                {
                    // /_test/file/<host>/<path...>: PUT/POST writes the body as a plain file, DELETE removes it.
                    var file = _store.PathOf(segs.Skip(1));
                    if (file == null || segs.Count < 3) return Error(400, "bad_request", "use /_test/file/<host>/<path>");
                    if (method == "DELETE")
                    {
                        if (!File.Exists(file)) return Error(404, "not_found", "missing");
                        File.Delete(file);
                        return Json(200, new JsonObject { ["ok"] = true });
                    }
                    if (!post) break;
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.WriteAllBytes(file, body);
                    return Json(201, new JsonObject { ["ok"] = true });
                }
                default:
                    return Error(404, "not_found", "unknown admin path");
            }
            return Error(405, "method_not_allowed", "use POST for /_test/" + what);
        }

        // ---- helpers ------------------------------------------------------------------------------

        static JsonNode ParseBody(byte[] body)
        {
            JsonNode node;
            return Js.TryParse(Encoding.UTF8.GetString(body), out node) ? node : null;
        }

        static Resp Json(int status, JsonNode node)
        {
            var bytes = Js.Bytes(node);
            return new Resp { Status = status, Body = bytes, ETag = status == 200 ? "\"" + Js.Hash(bytes) + "\"" : null };
        }

        static Resp Error(int status, string error, string reason)
        {
            return Json(status, new JsonObject { ["error"] = error, ["reason"] = reason });
        }

        static Resp Html(int status, string text)
        {
            return new Resp { Status = status, Type = "text/html; charset=utf-8", Body = Encoding.UTF8.GetBytes("<!DOCTYPE html><html><body><p>" + text + "</p></body></html>") };
        }
    }

    // A minimal PNG encoder: 8-bit RGB, one grey colour, rows zlib-compressed.
    public static class Png
    {
        static readonly uint[] CrcTable = Enumerable.Range(0, 256).Select(n =>
        {
            uint c = (uint)n;
            for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
            return c;
        }).ToArray();

        public static byte[] Blank(int width, int height, byte grey = 0x80)
        {
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var ihdr = new byte[13];
            BigEndian(ihdr, 0, (uint)width);
            BigEndian(ihdr, 4, (uint)height);
            ihdr[8] = 8; ihdr[9] = 2;
            Chunk(png, "IHDR", ihdr);
            var idat = new MemoryStream();
            using (var z = new ZLibStream(idat, CompressionLevel.Optimal, true))
            {
                var row = new byte[1 + 3 * width];
                for (int i = 1; i < row.Length; i++) row[i] = grey;
                for (int y = 0; y < height; y++) z.Write(row, 0, row.Length);
            }
            Chunk(png, "IDAT", idat.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void BigEndian(byte[] b, int at, uint v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            BigEndian(head, 0, (uint)data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint c = 0xFFFFFFFFu;
            foreach (var b in head.Skip(4).Concat(data)) c = CrcTable[(c ^ b) & 0xFF] ^ (c >> 8);
            var crc = new byte[4];
            BigEndian(crc, 0, c ^ 0xFFFFFFFFu);
            s.Write(crc, 0, 4);
        }
    }
}
