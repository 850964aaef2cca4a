// Stand-in for the app's servers: the CouchDB-style store (documents, views, rewrites) that LocalServer answers from.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace EvrerelServer
{
    // JSON helpers and CouchDB's view collation: null < false < true < numbers < strings < arrays < objects.
    // Strings compare ordinally (CouchDB's "raw" collation), not with ICU rules.
    public static class Js
    {
        /// <summary>
        /// Keeps each database as plain JSON files and rebuilds a view by reading every document on
        /// each call. Unlike CouchDB, there is no revision history, no deletion tombstone, no
        /// change feed, no incremental index and no reduce step, and a write simply replaces the
        /// file.
        /// </summary>
        static readonly JsonSerializerOptions WriteOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        static readonly JsonDocumentOptions ReadOptions = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };

        public static JsonNode Parse(string text) { return JsonNode.Parse(text, null, ReadOptions); }

        public static bool TryParse(string text, out JsonNode node)
        {
            try { node = Parse(text); return true; } catch (JsonException) { node = null; return false; }
        }

        public static string Write(JsonNode node) { return node == null ? "null" : node.ToJsonString(WriteOptions); }

        public static byte[] Bytes(JsonNode node) { return Encoding.UTF8.GetBytes(Write(node)); }

        public static string Str(JsonNode node)
        {
            return node is JsonValue v && v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>() : null;
        }

        public static JsonNode Clone(JsonNode node) { return node == null ? null : node.DeepClone(); }

        // Escapes text for use between JSON quotes (no quotes added).
        public static string Escape(string s) { var q = Write(JsonValue.Create(s)); return q.Substring(1, q.Length - 2); }

        static int Rank(JsonNode n)
        {
            if (n == null) return 0;
            switch (n.GetValueKind())
            {
                case JsonValueKind.False: return 1;
                case JsonValueKind.True: return 2;
                case JsonValueKind.Number: return 3;
                case JsonValueKind.String: return 4;
                case JsonValueKind.Array: return 5;
                case JsonValueKind.Object: return 6;
                default: return 0;
            }
        }

        public static int Collate(JsonNode a, JsonNode b)
        {
            int ra = Rank(a), rb = Rank(b);
            if (ra != rb) return ra.CompareTo(rb);
            switch (ra)
            {
                case 3:
                    return double.Parse(a.ToJsonString(), CultureInfo.InvariantCulture).CompareTo(double.Parse(b.ToJsonString(), CultureInfo.InvariantCulture));
                case 4:
                    return string.CompareOrdinal(Str(a), Str(b));
                case 5:
                {
                    var x = (JsonArray)a; var y = (JsonArray)b;
                    for (int i = 0; i < Math.Min(x.Count, y.Count); i++)
                    {
                        int c = Collate(x[i], y[i]);
                        if (c != 0) return c;
                    }
                    return x.Count.CompareTo(y.Count);
                }
                case 6:
                {
                    var x = ((JsonObject)a).ToList(); var y = ((JsonObject)b).ToList();
                    for (int i = 0; i < Math.Min(x.Count, y.Count); i++)
                    {
                        int c = string.CompareOrdinal(x[i].Key, y[i].Key);
                        if (c == 0) c = Collate(x[i].Value, y[i].Value);
                        if (c != 0) return c;
                    }
                    return x.Count.CompareTo(y.Count);
                }
                default: return 0;
            }
        }

        // Dotted path lookup ("data.timestamp"); found is false when a step is missing.
        public static JsonNode Get(JsonNode node, string path, out bool found)
        {
            found = true;
            if (path == "." || path == "") return node;
            foreach (var part in path.Split('.'))
            {
                var obj = node as JsonObject;
                if (obj == null || !obj.TryGetPropertyValue(part, out node)) { found = false; return null; }
            }
            return node;
        }

        public static string Hash(byte[] bytes) { return Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant(); }
    }

    public sealed class ViewRow
    {
        public JsonNode Key;
        public string Id;
        public JsonNode Value;
        public JsonObject Doc;
    }

    // Documents are data/<host>/<db>/<docid>.json ("/" and "%" in ids written as %2F and %25),
    // design documents data/<host>/<db>/_design/<name>.json, attachments data/<host>/<db>/<docid>/<name>.
    public sealed class DocStore
    {
        public readonly string Root;

        public DocStore(string root) { Root = root; }

        public static bool SafeSegment(string s)
        {
            return !string.IsNullOrEmpty(s) && s != "." && s != ".." && s.IndexOf('/') < 0 && s.IndexOf('\\') < 0 && s.IndexOf('\0') < 0;
        }

        public string PathOf(IEnumerable<string> segments)
        {
            var list = segments.ToList();
            if (list.Count == 0 || !list.All(SafeSegment)) return null;
            return Path.Combine(new[] { Root }.Concat(list).ToArray());
        }

        public string DbDir(string host, string db)
        {
            // A database name with a leading underscore, as CouchDB's system databases _users and
            // _replicator have, gets no directory here.
            if (!SafeSegment(host) || !SafeSegment(db) || db.StartsWith("_")) return null;
            return Path.Combine(Root, host, db);
        }

        public bool DbExists(string host, string db) { var d = DbDir(host, db); return d != null && Directory.Exists(d); }

        static string EscId(string id) { return id.Replace("%", "%25").Replace("/", "%2F"); }
        static string UnescId(string name) { return name.Replace("%2F", "/").Replace("%2f", "/").Replace("%25", "%"); }

        public string DocFile(string host, string db, string id)
        {
            var dir = DbDir(host, db);
            if (dir == null || string.IsNullOrEmpty(id)) return null;
            if (id.StartsWith("_design/"))
            {
                var name = id.Substring(8);
                return SafeSegment(name) ? Path.Combine(dir, "_design", name + ".json") : null;
            }
            // CouchDB also accepts _local/ documents, but here every id starting with an
            // underscore other than _design/ is refused.
            if (id.StartsWith("_")) return null;
            return Path.Combine(dir, EscId(id) + ".json");
        }

        public string AttachmentFile(string host, string db, string id, string name)
        {
            var dir = DbDir(host, db);
            if (dir == null || string.IsNullOrEmpty(id) || id.StartsWith("_") || string.IsNullOrEmpty(name)) return null;
            var parts = name.Split('/');
            if (!parts.All(SafeSegment)) return null;
            return Path.Combine(new[] { dir, EscId(id) }.Concat(parts).ToArray());
        }

        // The document with _id set, or null when it is missing or not a JSON object.
        public JsonObject ReadDoc(string host, string db, string id)
        {
            var file = DocFile(host, db, id);
            if (file == null || !File.Exists(file)) return null;
            return Normalise(file, id);
        }

        static JsonObject Normalise(string file, string id)
        {
            JsonNode node;
            if (!Js.TryParse(File.ReadAllText(file), out node) || !(node is JsonObject obj)) return null;
            var doc = new JsonObject { ["_id"] = id };
            foreach (var kv in obj.ToList())
            {
                if (kv.Key == "_id") continue;
                obj.Remove(kv.Key);
                doc[kv.Key] = kv.Value;
            }
            return doc;
        }

        public DateTime LastWrite(string host, string db)
        {
            var dir = DbDir(host, db);
            var t = Directory.GetLastWriteTimeUtc(dir);
            foreach (var f in Directory.EnumerateFiles(dir, "*.json", SearchOption.TopDirectoryOnly).Concat(DesignFiles(dir)))
            {
                var ft = File.GetLastWriteTimeUtc(f);
                if (ft > t) t = ft;
            }
            return t;
        }

        static IEnumerable<string> DesignFiles(string dir)
        {
            var d = Path.Combine(dir, "_design");
            return Directory.Exists(d) ? Directory.EnumerateFiles(d, "*.json") : Enumerable.Empty<string>();
        }

        // All documents of a database, ordered by id; design documents only when asked.
        public List<JsonObject> AllDocs(string host, string db, bool withDesign)
        {
            var dir = DbDir(host, db);
            var list = new List<JsonObject>();
            foreach (var f in Directory.EnumerateFiles(dir, "*.json", SearchOption.TopDirectoryOnly))
            {
                var doc = Normalise(f, UnescId(Path.GetFileNameWithoutExtension(f)));
                if (doc != null) list.Add(doc);
            }
            if (withDesign)
            {
                foreach (var f in DesignFiles(dir))
                {
                    var doc = Normalise(f, "_design/" + Path.GetFileNameWithoutExtension(f));
                    if (doc != null) list.Add(doc);
                }
            }
            list.Sort((a, b) => string.CompareOrdinal(Js.Str(a["_id"]), Js.Str(b["_id"])));
            return list;
        }

        // Stores a document with a new _rev ("N-md5"). expectedRev is checked against the stored
        // _rev unless force; returns null with conflict=true on a mismatch.
        public string PutDoc(string host, string db, string id, JsonObject doc, string expectedRev, bool force, out bool conflict)
        {
            conflict = false;
            var file = DocFile(host, db, id);
            if (file == null) throw new ArgumentException("bad document id");
            var old = File.Exists(file) ? Normalise(file, id) : null;
            var oldRev = old == null ? null : Js.Str(old["_rev"]);
            if (!force && oldRev != null && expectedRev != oldRev) { conflict = true; return null; }
            int n = 0;
            if (oldRev != null) int.TryParse(oldRev.Split('-')[0], out n);
            doc.Remove("_id");
            doc.Remove("_rev");
            // The hash covers only the body being written. CouchDB's revision hash also takes in
            // the previous revision and the deleted flag, so identical bodies with different
            // histories get different hashes there.
            var rev = (n + 1) + "-" + Js.Hash(Js.Bytes(doc));
            var stored = new JsonObject { ["_id"] = id, ["_rev"] = rev };
            foreach (var kv in doc.ToList()) { doc.Remove(kv.Key); stored[kv.Key] = kv.Value; }
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, Js.Write(stored));
            return rev;
        }

        /// <summary>
        /// CouchDB needs the current rev to delete and keeps a tombstone revision. Here the file is
        /// removed with no rev check, so a later PutDoc on the same id starts again at generation
        /// 1.
        /// </summary>
        public bool DeleteDoc(string host, string db, string id)
        {
            var file = DocFile(host, db, id);
            if (file == null || !File.Exists(file)) return false;
            File.Delete(file);
            return true;
        }

        // ---- views ----------------------------------------------------------------------------

        // A view is {"where": {path: value, ...}, "key": spec | [spec, ...], "value": spec | [..] | {..}}
        // in the design document's "views". A key spec is a dotted path, "path[]" emits one row per
        // array element, and "|upper" / "|lower" fold strings. A document lacking a key field emits
        // nothing, as with `if (doc.field) emit(...)`.
        public List<ViewRow> ViewRows(string host, string db, string design, string view, out string error)
        {
            error = null;
            var ddoc = ReadDoc(host, db, "_design/" + design);
            var def = ddoc == null ? null : (ddoc["views"] as JsonObject)?[view] as JsonObject;
            if (def == null) { error = ddoc == null ? "missing" : "missing_named_view"; return null; }
            var rows = new List<ViewRow>();
            foreach (var doc in AllDocs(host, db, false))
            {
                if (!Matches(doc, def["where"] as JsonObject)) continue;
                var id = Js.Str(doc["_id"]);
                foreach (var key in Keys(doc, def["key"] ?? JsonValue.Create("_id")))
                    rows.Add(new ViewRow { Key = key, Id = id, Value = EvalValue(doc, def["value"]), Doc = doc });
            }
            rows.Sort((a, b) => { int c = Js.Collate(a.Key, b.Key); return c != 0 ? c : string.CompareOrdinal(a.Id, b.Id); });
            return rows;
        }

        public List<ViewRow> AllDocsRows(string host, string db)
        {
            return AllDocs(host, db, true).Select(d => new ViewRow
            {
                Key = JsonValue.Create(Js.Str(d["_id"])),
                Id = Js.Str(d["_id"]),
                Value = new JsonObject { ["rev"] = Js.Str(d["_rev"]) ?? "1-" + Js.Hash(Js.Bytes(d)) },
                Doc = d,
            }).ToList();
        }

        static bool Matches(JsonObject doc, JsonObject where)
        {
            if (where == null) return true;
            foreach (var kv in where)
            {
                bool found;
                var v = Js.Get(doc, kv.Key, out found);
                if (!found || Js.Collate(v, kv.Value) != 0) return false;
            }
            return true;
        }

        static List<JsonNode> Keys(JsonObject doc, JsonNode spec)
        {
            if (spec is JsonArray parts)
            {
                var combos = new List<List<JsonNode>> { new List<JsonNode>() };
                foreach (var part in parts)
                {
                    var options = KeyPart(doc, Js.Str(part));
                    combos = combos.SelectMany(c => options.Select(o => new List<JsonNode>(c) { o })).ToList();
                }
                return combos.Select(c => (JsonNode)new JsonArray(c.Select(Js.Clone).ToArray())).ToList();
            }
            return KeyPart(doc, Js.Str(spec));
        }

        static List<JsonNode> KeyPart(JsonObject doc, string spec)
        {
            var result = new List<JsonNode>();
            if (spec == null) return result;
            var filters = spec.Split('|');
            var path = filters[0];
            bool each = path.EndsWith("[]");
            if (each) path = path.Substring(0, path.Length - 2);
            bool found;
            var v = Js.Get(doc, path, out found);
            if (!found) return result;
            if (each) { if (v is JsonArray arr) result.AddRange(arr.Select(Js.Clone)); }
            else result.Add(Js.Clone(v));
            for (int i = 0; i < result.Count; i++)
            {
                var s = Js.Str(result[i]);
                if (s == null) continue;
                foreach (var f in filters.Skip(1))
                    s = f == "upper" ? s.ToUpperInvariant() : f == "lower" ? s.ToLowerInvariant() : s;
                result[i] = JsonValue.Create(s);
            }
            return result;
        }

        static JsonNode EvalValue(JsonObject doc, JsonNode spec)
        {
            bool found;
            if (spec == null) return null;
            if (spec is JsonArray arr) return new JsonArray(arr.Select(p => EvalValue(doc, p)).ToArray());
            if (spec is JsonObject obj)
            {
                var o = new JsonObject();
                foreach (var kv in obj) o[kv.Key] = EvalValue(doc, kv.Value);
                return o;
            }
            var path = Js.Str(spec);
            return path == null ? Js.Clone(spec) : Js.Clone(Js.Get(doc, path, out found));
        }

        // Applies CouchDB's view query parameters; returns {"total_rows","offset","rows"} or sets error.
        public static JsonObject Query(List<ViewRow> all, IDictionary<string, string> q, out string error)
        {
            // CouchDB parameters this does not read, such as startkey_docid, endkey_docid, reduce,
            // group, update_seq and stale, are ignored. Rows tied on a boundary key are therefore
            // not narrowed by document id.
            error = null;
            JsonNode key = null, start = null, end = null, keys = null;
            bool hasKey = false, hasStart = false, hasEnd = false, hasKeys = false;
            if (!JsonParam(q, out key, out hasKey, out error, "key")
                || !JsonParam(q, out start, out hasStart, out error, "startkey", "start_key")
                || !JsonParam(q, out end, out hasEnd, out error, "endkey", "end_key")
                || !JsonParam(q, out keys, out hasKeys, out error, "keys"))
                return null;
            bool descending, includeDocs, inclusiveEnd;
            int skip, limit;
            if (!BoolParam(q, "descending", false, out descending, ref error) || !BoolParam(q, "include_docs", false, out includeDocs, ref error)
                || !BoolParam(q, "inclusive_end", true, out inclusiveEnd, ref error)
                || !IntParam(q, "skip", 0, out skip, ref error) || !IntParam(q, "limit", int.MaxValue, out limit, ref error))
                return null;
            if (hasKeys && !(keys is JsonArray)) { error = "`keys` must be an array"; return null; }

            var ordered = descending ? Enumerable.Reverse(all).ToList() : all;
            List<ViewRow> selected;
            int first = 0;
            // CouchDB answers with a 400 error when keys is combined with key, startkey or endkey.
            // Here keys silently wins and the others are dropped.
            if (hasKeys)
            {
                selected = ((JsonArray)keys).SelectMany(k => ordered.Where(r => Js.Collate(r.Key, k) == 0)).ToList();
            }
            else
            {
                if (hasKey) { start = key; end = key; hasStart = hasEnd = true; inclusiveEnd = true; }
                while (first < ordered.Count && hasStart
                       && (descending ? Js.Collate(ordered[first].Key, start) > 0 : Js.Collate(ordered[first].Key, start) < 0))
                    first++;
                selected = new List<ViewRow>();
                for (int i = first; i < ordered.Count; i++)
                {
                    if (hasEnd)
                    {
                        int c = Js.Collate(ordered[i].Key, end);
                        if (descending ? (inclusiveEnd ? c < 0 : c <= 0) : (inclusiveEnd ? c > 0 : c >= 0)) break;
                    }
                    selected.Add(ordered[i]);
                }
            }
            var rows = new JsonArray();
            foreach (var r in selected.Skip(skip).Take(limit))
            {
                var row = new JsonObject { ["id"] = r.Id, ["key"] = Js.Clone(r.Key), ["value"] = Js.Clone(r.Value) };
                if (includeDocs) row["doc"] = Js.Clone(r.Doc);
                rows.Add(row);
            }
            return new JsonObject
            {
                ["total_rows"] = all.Count,
                ["offset"] = Math.Min(all.Count, first + skip),
                ["rows"] = rows,
            };
        }

        static bool JsonParam(IDictionary<string, string> q, out JsonNode value, out bool present, out string error, params string[] names)
        {
            value = null; present = false; error = null;
            foreach (var n in names)
            {
                string text;
                if (!q.TryGetValue(n, out text)) continue;
                present = true;
                if (!Js.TryParse(text, out value)) { error = "Invalid JSON in `" + n + "`: " + text; return false; }
            }
            return true;
        }

        static bool BoolParam(IDictionary<string, string> q, string name, bool dflt, out bool value, ref string error)
        {
            value = dflt;
            string text;
            if (!q.TryGetValue(name, out text)) return true;
            if (text == "true") value = true;
            else if (text == "false") value = false;
            else { error = "Invalid boolean parameter: " + name; return false; }
            return true;
        }

        static bool IntParam(IDictionary<string, string> q, string name, int dflt, out int value, ref string error)
        {
            value = dflt;
            string text;
            if (!q.TryGetValue(name, out text)) return true;
            if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) || value < 0)
            { error = "Invalid value for integer parameter: " + name; return false; }
            return true;
        }

        // ---- rewrites -------------------------------------------------------------------------

        // data/<host>/_rewrites.json: [{"from": "/-/folders/:id", "to": "/<host>/<db>/_design/d/_view/v",
        // "query": {"key": "\":id\""}}, ...]. ":name" matches one path segment and "*" the rest;
        // captures are substituted in "to" and, JSON-escaped, in the query values, which are added
        // to the request's own query. "to" starts with the target host. First matching rule wins.
        public List<string> Rewrite(List<string> segments, IDictionary<string, string> query)
        {
            // CouchDB reads rewrite rules from a design document's rewrites field and resolves
            // them within that database. Here one file per host can send a path to any host and
            // database.
            var file = PathOf(new[] { segments[0], "_rewrites.json" });
            JsonNode rules;
            if (file == null || !File.Exists(file) || !Js.TryParse(File.ReadAllText(file), out rules) || !(rules is JsonArray)) return null;
            var rest = segments.Skip(1).ToList();
            foreach (var rule in ((JsonArray)rules).OfType<JsonObject>())
            {
                var from = (Js.Str(rule["from"]) ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);
                var caps = new Dictionary<string, string>();
                bool ok = true, star = false;
                for (int i = 0; i < from.Length && ok; i++)
                {
                    if (from[i] == "*") { caps["*"] = string.Join("/", rest.Skip(i)); star = true; break; }
                    if (i >= rest.Count) ok = false;
                    else if (from[i].StartsWith(":")) caps[from[i].Substring(1)] = rest[i];
                    else ok = from[i] == rest[i];
                }
                if (!ok || (!star && from.Length != rest.Count)) continue;
                var names = caps.Keys.OrderByDescending(k => k.Length).ToList();
                Func<string, bool, string> sub = (s, esc) =>
                {
                    foreach (var n in names) s = s.Replace(n == "*" ? "*" : ":" + n, esc ? Js.Escape(caps[n]) : caps[n]);
                    return s;
                };
                var to = new List<string>();
                foreach (var part in (Js.Str(rule["to"]) ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries))
                {
                    var p = sub(part, false);
                    if (part == "*") to.AddRange(p.Split('/', StringSplitOptions.RemoveEmptyEntries)); else to.Add(p);
                }
                if (rule["query"] is JsonObject rq)
                    foreach (var kv in rq) query[kv.Key] = sub(Js.Str(kv.Value) ?? Js.Write(kv.Value), true);
                return to.Count == 0 ? null : to;
            }
            return null;
        }
    }
}
