// Stand-in for SimpleJSON (JSONNode, JSONArray, JSONClass, JSONData): the parts the player reads; SimpleJSON.JSON.Parse and JSONTextMode come with the player.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace SimpleJSON
{
    // A parsed JSON value. As in SimpleJSON, a missing key or index gives a placeholder node that
    // compares equal to null (so does JSON null), reads as a null string and as "" through Value.
    public class JSONNode
    {
        /// <summary>
        /// Nodes are read-only, because the indexers have no setters. A placeholder for a missing
        /// key or index therefore never attaches itself to its parent, as SimpleJSON's lazy creator
        /// does when something is assigned to it.
        /// </summary>
        public virtual JSONNode this[int aIndex]
        {
            get { return null; }
        }

        public virtual JSONNode this[string aKey]
        {
            get { return null; }
        }

        // The text of a string, number or boolean; "" for arrays, objects and missing nodes.
        public virtual string Value
        {
            get { return string.Empty; }
        }

        public virtual int Count
        {
            get { return 0; }
        }

        public virtual IEnumerable<JSONNode> Children
        {
            get { yield break; }
        }

        public virtual int AsInt
        {
            get
            {
                int i;
                if (int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
                {
                    return i;
                }
                double d;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (int)d : 0;
            }
        }

        public virtual float AsFloat
        {
            get
            {
                float f;
                return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : 0f;
            }
        }

        public virtual double AsDouble
        {
            get
            {
                double d;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0.0;
            }
        }

        public virtual bool AsBool
        {
            get
            {
                bool b;
                return bool.TryParse(Value, out b) ? b : !string.IsNullOrEmpty(Value);
            }
        }

        public virtual JSONArray AsArray
        {
            get { return this as JSONArray; }
        }

        public virtual JSONClass AsObject
        {
            get { return this as JSONClass; }
        }

        // Compact JSON text.
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        internal virtual void Write(StringBuilder sb)
        {
            sb.Append("null");
        }

        // Throws when the text is not JSON.
        public static JSONNode Parse(string aJSON)
        {
            if (aJSON == null)
            {
                return null;
            }
            try
            {
                // Parsing goes through System.Text.Json, which takes only standard JSON plus
                // trailing commas and comments. SimpleJSON's hand-written parser also accepts
                // looser text such as unquoted keys, and that text makes this stub throw.
                JsonDocumentOptions options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
                using (JsonDocument doc = JsonDocument.Parse(aJSON, options))
                {
                    return From(doc.RootElement);
                }
            }
            catch (JsonException e)
            {
                throw new Exception("JSON Parse: " + e.Message, e);
            }
        }

        static JSONNode From(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    JSONClass obj = new JSONClass();
                    foreach (JsonProperty p in e.EnumerateObject())
                    {
                        obj.Set(p.Name, From(p.Value));
                    }
                    return obj;
                case JsonValueKind.Array:
                    JSONArray arr = new JSONArray();
                    foreach (JsonElement item in e.EnumerateArray())
                    {
                        arr.Add(From(item));
                    }
                    return arr;
                case JsonValueKind.String:
                    return new JSONData(e.GetString(), JSONData.Kind.String);
                case JsonValueKind.Number:
                    return new JSONData(e.GetRawText(), JSONData.Kind.Number);
                case JsonValueKind.True:
                    return new JSONData("true", JSONData.Kind.Bool);
                case JsonValueKind.False:
                    return new JSONData("false", JSONData.Kind.Bool);
                default:
                    return new JSONData(null, JSONData.Kind.Null);
            }
        }

        public static implicit operator JSONNode(string s)
        {
            return new JSONData(s, JSONData.Kind.String);
        }

        public static implicit operator string(JSONNode d)
        {
            return d == null ? null : d.Value;
        }

        public static bool operator ==(JSONNode a, object b)
        {
            if (b == null && (a is JSONLazyCreator || (a is JSONData && ((JSONData)a).IsNull)))
            {
                return true;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        internal static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < 32)
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            sb.Append('"');
        }
    }

    public class JSONArray : JSONNode, IEnumerable<JSONNode>
    {
        readonly List<JSONNode> m_List = new List<JSONNode>();

        public override JSONNode this[int aIndex]
        {
            get { return aIndex < 0 || aIndex >= m_List.Count ? new JSONLazyCreator() : m_List[aIndex]; }
        }

        public override JSONNode this[string aKey]
        {
            get { return new JSONLazyCreator(); }
        }

        public override int Count
        {
            get { return m_List.Count; }
        }

        public override IEnumerable<JSONNode> Children
        {
            get { return m_List; }
        }

        internal void Add(JSONNode item)
        {
            m_List.Add(item);
        }

        public IEnumerator<JSONNode> GetEnumerator()
        {
            return m_List.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_List.GetEnumerator();
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < m_List.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(',');
                }
                m_List[i].Write(sb);
            }
            sb.Append(']');
        }
    }

    // A JSON object; keys keep their order.
    public class JSONClass : JSONNode, IEnumerable<KeyValuePair<string, JSONNode>>
    {
        readonly List<KeyValuePair<string, JSONNode>> m_Items = new List<KeyValuePair<string, JSONNode>>();
        readonly Dictionary<string, int> m_Index = new Dictionary<string, int>(StringComparer.Ordinal);

        public override JSONNode this[string aKey]
        {
            get
            {
                int i;
                // A null key gives a placeholder here, where SimpleJSON's dictionary lookup throws
                // ArgumentNullException.
                return aKey != null && m_Index.TryGetValue(aKey, out i) ? m_Items[i].Value : new JSONLazyCreator();
            }
        }

        public override JSONNode this[int aIndex]
        {
            get { return aIndex < 0 || aIndex >= m_Items.Count ? null : m_Items[aIndex].Value; }
        }

        public override int Count
        {
            get { return m_Items.Count; }
        }

        public override IEnumerable<JSONNode> Children
        {
            get
            {
                foreach (KeyValuePair<string, JSONNode> kv in m_Items)
                {
                    yield return kv.Value;
                }
            }
        }

        public IEnumerable<string> Keys
        {
            get
            {
                foreach (KeyValuePair<string, JSONNode> kv in m_Items)
                {
                    yield return kv.Key;
                }
            }
        }

        // A repeated key keeps its first place and its last value.
        internal void Set(string key, JSONNode value)
        {
            int i;
            if (m_Index.TryGetValue(key, out i))
            {
                m_Items[i] = new KeyValuePair<string, JSONNode>(key, value);
            }
            else
            {
                m_Index[key] = m_Items.Count;
                m_Items.Add(new KeyValuePair<string, JSONNode>(key, value));
            }
        }

        public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
        {
            return m_Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_Items.GetEnumerator();
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append('{');
            for (int i = 0; i < m_Items.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(',');
                }
                WriteString(sb, m_Items[i].Key);
                sb.Append(':');
                m_Items[i].Value.Write(sb);
            }
            sb.Append('}');
        }
    }

    // A string, number, boolean or null.
    public class JSONData : JSONNode
    {
        internal enum Kind
        {
            String,
            Number,
            Bool,
            Null
        }

        readonly string m_Data;
        readonly Kind m_Kind;

        internal JSONData(string data, Kind kind)
        {
            m_Data = data;
            m_Kind = kind;
        }

        public JSONData(string aData) : this(aData, Kind.String)
        {
        }

        internal bool IsNull
        {
            get { return m_Kind == Kind.Null; }
        }

        // JSON null reads as "null" through Value, as in SimpleJSON, and compares equal to null.
        public override string Value
        {
            get { return m_Kind == Kind.Null ? "null" : m_Data ?? string.Empty; }
        }

        internal override void Write(StringBuilder sb)
        {
            switch (m_Kind)
            {
                case Kind.String:
                    WriteString(sb, m_Data ?? string.Empty);
                    break;
                case Kind.Null:
                    sb.Append("null");
                    break;
                default:
                    sb.Append(m_Data);
                    break;
            }
        }
    }

    // What a missing key or index gives: equal to null, "" as Value.
    internal class JSONLazyCreator : JSONNode
    {
        public override JSONNode this[int aIndex]
        {
            get { return new JSONLazyCreator(); }
        }

        public override JSONNode this[string aKey]
        {
            get { return new JSONLazyCreator(); }
        }

        public override bool Equals(object obj)
        {
            return obj == null || ReferenceEquals(this, obj);
        }

        public override int GetHashCode()
        {
            return 0;
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append("null");
        }
    }
}
