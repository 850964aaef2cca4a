// Stand-in helper for the Unity engine (UnityEngine): loads prefabs and ScriptableObject assets from the resources folder in a plain JSON form.
//
// Resources.Load("Prefabs/Menu/Foo") reads <resourcesPath>/Prefabs/Menu/Foo.prefab.json, one object:
//   {"name": "Foo", "active": true, "tag": "Untagged", "layer": 0,
//    "position": [x, y, z], "rotation": [x, y, z] (Euler degrees) or [x, y, z, w], "scale": [x, y, z],
//    "components": [{"type": "Namespace.TypeName", "enabled": true, "fields": {"fieldName": value}}],
//    "children": [ ...objects of the same form... ]}
// position/rotation/scale are local values; every key is optional (name defaults to the file's).
// A type is found by full name across the loaded assemblies, else by simple name when only one
// type has it. Of a script, only fields that are public or [SerializeField] are set; of an engine
// component (this assembly), public settable properties are set too (e.g. "sharedMaterial", "text").
// A component that RequireComponent already added is reused by the entry of its type.
// Values: numbers, strings, booleans; enums by name (or number); Vector2/3/4 [x, y(, z(, w))];
// Quaternion [x, y, z, w] or Euler [x, y, z]; Color [r, g, b(, a)] or "#RRGGBB(AA)"; Rect [x, y, w, h];
// arrays and List<T> as JSON arrays; [Serializable] classes and structs as objects of their fields;
// {"ref": "child/path"} the object at that path below the root ("" is the root), or the component
// of the field's type on it, or with "component": "TypeName" that component; {"asset": "path"} the
// result of Resources.Load(path) for the field's type (a component type loads the prefab and takes
// its component).
// The loaded prefab is an inactive asset tree (it gets no messages and is not found by searches);
// Instantiate copies it into the scene.
//
// Resources.Load("Data/Bar") of a ScriptableObject reads Data/Bar.asset.json:
//   {"type": "Namespace.TypeName", "fields": {...}}
// The instance gets its fields, then Awake and OnEnable.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Builds asset objects from JSON files under a resources folder. LoadPrefab walks the node
    /// tree recursively, creating each object with its transform values and components. It only
    /// records each component's "fields" object in the shared Context. Once the whole tree and its
    /// root exist, it sets those fields, so a {"ref"} can name any object in the prefab, including
    /// ones built later. LoadAsset creates the named ScriptableObject type, sets its fields through
    /// the same SetMembers and Convert path, and then initializes it; there m_Root stays null, so a
    /// {"ref"} throws. Invalid JSON is logged and gives null, while a member that fails to convert
    /// is logged and skipped. FindType caches every lookup, failed ones included, keyed by name and
    /// base type until ResetState clears the cache.
    /// </summary>
    internal static class PrefabLoader
    {
        const BindingFlags InstanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();
        static readonly JsonDocumentOptions s_Options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };

        sealed class Context
        {
            internal string m_File;
            internal GameObject m_Root;
            internal readonly List<KeyValuePair<Component, JsonElement>> m_Fields = new List<KeyValuePair<Component, JsonElement>>();
        }

        internal static Object LoadPrefab(string folder, string path)
        {
            string file = FindFile(folder, path, ".prefab.json");
            if (file == null)
            {
                return null;
            }
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), s_Options))
                {
                    Context ctx = new Context();
                    ctx.m_File = file;
                    GameObject root = Build(doc.RootElement, null, Path.GetFileName(path), ctx);
                    ctx.m_Root = root;
                    foreach (KeyValuePair<Component, JsonElement> pair in ctx.m_Fields)
                    {
                        SetMembers(pair.Key, pair.Value, ctx);
                    }
                    return root;
                }
            }
            catch (JsonException e)
            {
                Debug.LogError("Prefab " + file + " is not valid JSON: " + e.Message);
                return null;
            }
        }

        internal static Object LoadAsset(string folder, string path)
        {
            string file = FindFile(folder, path, ".asset.json");
            if (file == null)
            {
                return null;
            }
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), s_Options))
                {
                    JsonElement root = doc.RootElement;
                    JsonElement e;
                    Type type = root.TryGetProperty("type", out e) && e.ValueKind == JsonValueKind.String ? FindType(e.GetString(), typeof(ScriptableObject)) : null;
                    if (type == null || type.IsAbstract)
                    {
                        Debug.LogError("Asset " + file + ": \"type\" does not name a ScriptableObject type.");
                        return null;
                    }
                    ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
                    so.m_Name = Path.GetFileName(path);
                    Context ctx = new Context();
                    ctx.m_File = file;
                    if (root.TryGetProperty("fields", out e) && e.ValueKind == JsonValueKind.Object)
                    {
                        SetMembers(so, e, ctx);
                    }
                    ScriptableObject.Initialize(so);
                    return so;
                }
            }
            catch (JsonException e)
            {
                Debug.LogError("Asset " + file + " is not valid JSON: " + e.Message);
                return null;
            }
        }

        static string FindFile(string folder, string path, string suffix)
        {
            string stem = suffix.Substring(0, suffix.LastIndexOf('.'));
            foreach (string file in Resources.FindFiles(folder, path + stem))
            {
                if (file.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                {
                    return file;
                }
            }
            return null;
        }

        static GameObject Build(JsonElement node, Transform parent, string defaultName, Context ctx)
        {
            JsonElement e;
            string name = node.TryGetProperty("name", out e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultName;
            GameObject go = GameObject.NewAssetObject(name);
            if (parent != null)
            {
                go.transform.SetParentRaw(parent);
            }
            if (node.TryGetProperty("active", out e) && e.ValueKind == JsonValueKind.False)
            {
                go.m_ActiveSelf = false;
            }
            if (node.TryGetProperty("tag", out e) && e.ValueKind == JsonValueKind.String)
            {
                go.tag = e.GetString();
            }
            if (node.TryGetProperty("layer", out e))
            {
                go.layer = e.ValueKind == JsonValueKind.String ? Math.Max(0, LayerMask.NameToLayer(e.GetString())) : e.GetInt32();
            }
            Transform t = go.transform;
            if (node.TryGetProperty("position", out e))
            {
                t.m_LocalPosition = (Vector3)Convert(e, typeof(Vector3), ctx);
            }
            if (node.TryGetProperty("rotation", out e))
            {
                t.m_LocalRotation = (Quaternion)Convert(e, typeof(Quaternion), ctx);
            }
            if (node.TryGetProperty("scale", out e))
            {
                t.m_LocalScale = (Vector3)Convert(e, typeof(Vector3), ctx);
            }
            if (node.TryGetProperty("components", out e) && e.ValueKind == JsonValueKind.Array)
            {
                HashSet<Component> claimed = new HashSet<Component>();
                claimed.Add(t);
                foreach (JsonElement c in e.EnumerateArray())
                {
                    AddComponent(go, c, claimed, ctx);
                }
            }
            if (node.TryGetProperty("children", out e) && e.ValueKind == JsonValueKind.Array)
            {
                foreach (JsonElement child in e.EnumerateArray())
                {
                    Build(child, t, "GameObject", ctx);
                }
            }
            return go;
        }

        static void AddComponent(GameObject go, JsonElement entry, HashSet<Component> claimed, Context ctx)
        {
            JsonElement e;
            string typeName = entry.TryGetProperty("type", out e) && e.ValueKind == JsonValueKind.String ? e.GetString() : null;
            Type type = typeName != null ? FindType(typeName, typeof(Component)) : null;
            if (type == null)
            {
                Debug.LogError("Prefab " + ctx.m_File + ": '" + typeName + "' is not a component type.");
                return;
            }
            if (type == typeof(Transform))
            {
                return;
            }
            Component component = null;
            foreach (Component existing in go.m_Components)
            {
                if (existing.GetType() == type && !claimed.Contains(existing))
                {
                    component = existing;
                    break;
                }
            }
            if (component == null)
            {
                component = go.AddComponent(type);
                if (component == null)
                {
                    return;
                }
            }
            claimed.Add(component);
            if (entry.TryGetProperty("enabled", out e) && (e.ValueKind == JsonValueKind.False || e.ValueKind == JsonValueKind.True))
            {
                Behaviour b = component as Behaviour;
                Renderer r = component as Renderer;
                if (b != null)
                {
                    b.m_Enabled = e.GetBoolean();
                }
                else if (r != null)
                {
                    r.enabled = e.GetBoolean();
                }
            }
            if (entry.TryGetProperty("fields", out e) && e.ValueKind == JsonValueKind.Object)
            {
                ctx.m_Fields.Add(new KeyValuePair<Component, JsonElement>(component, e.Clone()));
            }
        }

        // The type of that full name in any loaded assembly, else the only type with that simple
        // name that derives from baseType (an engine type, so only assemblies that use the engine hold one).
        internal static Type FindType(string name, Type baseType)
        {
            Type found;
            string key = name + "|" + baseType.FullName;
            if (s_Types.TryGetValue(key, out found))
            {
                return found;
            }
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly a in assemblies)
            {
                found = a.GetType(name, false);
                if (found != null)
                {
                    break;
                }
            }
            if (found == null && name.IndexOf('.') < 0)
            {
                found = typeof(Object).Assembly.GetType("UnityEngine." + name, false);
            }
            if (found == null)
            {
                List<Type> matches = new List<Type>();
                string engine = typeof(Object).Assembly.GetName().Name;
                foreach (Assembly a in assemblies)
                {
                    bool usesEngine = a == typeof(Object).Assembly;
                    foreach (AssemblyName r in a.GetReferencedAssemblies())
                    {
                        usesEngine |= r.Name == engine;
                    }
                    if (!usesEngine)
                    {
                        continue;
                    }
                    Type[] types;
                    try
                    {
                        types = a.GetTypes();
                    }
                    catch (ReflectionTypeLoadException ex)
                    {
                        types = ex.Types;
                    }
                    foreach (Type t in types)
                    {
                        if (t != null && t.Name == name && baseType.IsAssignableFrom(t) && !matches.Contains(t))
                        {
                            matches.Add(t);
                        }
                    }
                }
                if (matches.Count == 1)
                {
                    found = matches[0];
                }
                else if (matches.Count > 1)
                {
                    Debug.LogError("Type name '" + name + "' is ambiguous: use the full name.");
                }
            }
            if (found != null && !baseType.IsAssignableFrom(found))
            {
                found = null;
            }
            s_Types[key] = found;
            return found;
        }

        // Sets each key as a serialized field (public or [SerializeField]) or, on an engine type, a public property.
        static void SetMembers(object target, JsonElement fields, Context ctx)
        {
            Type type = target.GetType();
            foreach (JsonProperty p in fields.EnumerateObject())
            {
                FieldInfo field = FindField(type, p.Name);
                if (field != null)
                {
                    try
                    {
                        field.SetValue(target, Convert(p.Value, field.FieldType, ctx));
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(ctx.m_File + ": field " + type.Name + "." + p.Name + ": " + e.Message);
                    }
                    continue;
                }
                PropertyInfo prop = type.Assembly == typeof(Object).Assembly ? type.GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public) : null;
                if (prop != null && prop.CanWrite && prop.GetIndexParameters().Length == 0)
                {
                    try
                    {
                        prop.SetValue(target, Convert(p.Value, prop.PropertyType, ctx));
                    }
                    catch (Exception e)
                    {
                        Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                        Debug.LogError(ctx.m_File + ": property " + type.Name + "." + p.Name + ": " + inner.Message);
                    }
                    continue;
                }
                Debug.LogWarning(ctx.m_File + ": " + type.Name + " has no serialized field '" + p.Name + "'.");
            }
        }

        static FieldInfo FindField(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, InstanceMembers | BindingFlags.DeclaredOnly);
                if (f == null || f.IsLiteral || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
                {
                    continue;
                }
                if (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                {
                    return f;
                }
            }
            return null;
        }

        internal static float[] Floats(JsonElement e)
        {
            if (e.ValueKind == JsonValueKind.Number)
            {
                return new[] { e.GetSingle() };
            }
            if (e.ValueKind == JsonValueKind.Object)
            {
                List<float> named = new List<float>();
                foreach (string k in new[] { "x", "y", "z", "w" })
                {
                    JsonElement v;
                    if (e.TryGetProperty(k, out v) && v.ValueKind == JsonValueKind.Number)
                    {
                        named.Add(v.GetSingle());
                    }
                }
                return named.ToArray();
            }
            if (e.ValueKind != JsonValueKind.Array)
            {
                return new float[0];
            }
            List<float> result = new List<float>();
            foreach (JsonElement v in e.EnumerateArray())
            {
                result.Add(v.ValueKind == JsonValueKind.Number ? v.GetSingle() : 0f);
            }
            return result.ToArray();
        }

        static float At(float[] f, int i, float fallback)
        {
            return i < f.Length ? f[i] : fallback;
        }

        static object Convert(JsonElement e, Type type, Context ctx)
        {
            if (e.ValueKind == JsonValueKind.Null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            Type nullable = Nullable.GetUnderlyingType(type);
            if (nullable != null)
            {
                return Convert(e, nullable, ctx);
            }
            if (type == typeof(string))
            {
                return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            }
            if (type == typeof(bool))
            {
                return e.ValueKind == JsonValueKind.True || (e.ValueKind == JsonValueKind.Number && e.GetDouble() != 0.0);
            }
            if (type.IsEnum)
            {
                if (e.ValueKind == JsonValueKind.String)
                {
                    return Enum.Parse(type, e.GetString(), true);
                }
                return Enum.ToObject(type, e.GetInt64());
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                if (type == typeof(char))
                {
                    string s = e.ValueKind == JsonValueKind.String ? e.GetString() : null;
                    return s != null && s.Length > 0 ? s[0] : (char)e.GetInt32();
                }
                double d = e.ValueKind == JsonValueKind.String ? double.Parse(e.GetString(), CultureInfo.InvariantCulture) : e.GetDouble();
                return System.Convert.ChangeType(d, type, CultureInfo.InvariantCulture);
            }
            if (type == typeof(Vector2))
            {
                float[] f = Floats(e);
                return new Vector2(At(f, 0, 0f), At(f, 1, 0f));
            }
            if (type == typeof(Vector3))
            {
                float[] f = Floats(e);
                return new Vector3(At(f, 0, 0f), At(f, 1, 0f), At(f, 2, 0f));
            }
            if (type == typeof(Vector4))
            {
                float[] f = Floats(e);
                return new Vector4(At(f, 0, 0f), At(f, 1, 0f), At(f, 2, 0f), At(f, 3, 0f));
            }
            if (type == typeof(Quaternion))
            {
                float[] f = Floats(e);
                if (f.Length >= 4)
                {
                    return Quaternion.Normalize(new Quaternion(f[0], f[1], f[2], f[3]));
                }
                return Quaternion.Euler(At(f, 0, 0f), At(f, 1, 0f), At(f, 2, 0f));
            }
            if (type == typeof(Color))
            {
                if (e.ValueKind == JsonValueKind.String)
                {
                    return ParseHexColor(e.GetString());
                }
                float[] f = Floats(e);
                return new Color(At(f, 0, 0f), At(f, 1, 0f), At(f, 2, 0f), At(f, 3, 1f));
            }
            if (type == typeof(Rect))
            {
                float[] f = Floats(e);
                return new Rect(At(f, 0, 0f), At(f, 1, 0f), At(f, 2, 0f), At(f, 3, 0f));
            }
            if (type == typeof(RectOffset))
            {
                float[] f = Floats(e);
                return new RectOffset((int)At(f, 0, 0f), (int)At(f, 1, 0f), (int)At(f, 2, 0f), (int)At(f, 3, 0f));
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                return ObjectReference(e, type, ctx);
            }
            if (type.IsArray && e.ValueKind == JsonValueKind.Array)
            {
                Type element = type.GetElementType();
                Array array = Array.CreateInstance(element, e.GetArrayLength());
                int i = 0;
                foreach (JsonElement item in e.EnumerateArray())
                {
                    array.SetValue(Convert(item, element, ctx), i++);
                }
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && e.ValueKind == JsonValueKind.Array)
            {
                Type element = type.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(type);
                foreach (JsonElement item in e.EnumerateArray())
                {
                    list.Add(Convert(item, element, ctx));
                }
                return list;
            }
            if (e.ValueKind == JsonValueKind.Object && !type.IsAbstract && !type.IsInterface)
            {
                object instance = Activator.CreateInstance(type, true);
                SetMembers(instance, e, ctx);
                return instance;
            }
            throw new FormatException("cannot make a " + type.Name + " of " + e.ValueKind);
        }

        static Color ParseHexColor(string s)
        {
            s = s.TrimStart('#');
            uint v;
            if ((s.Length != 6 && s.Length != 8) || !uint.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out v))
            {
                throw new FormatException("'" + s + "' is not a colour");
            }
            if (s.Length == 6)
            {
                v = (v << 8) | 0xFF;
            }
            return new Color(((v >> 24) & 0xFF) / 255f, ((v >> 16) & 0xFF) / 255f, ((v >> 8) & 0xFF) / 255f, (v & 0xFF) / 255f);
        }

        static Object ObjectReference(JsonElement e, Type type, Context ctx)
        {
            if (e.ValueKind != JsonValueKind.Object)
            {
                throw new FormatException("a reference must be {\"ref\": path} or {\"asset\": path}");
            }
            JsonElement v;
            if (e.TryGetProperty("asset", out v) && v.ValueKind == JsonValueKind.String)
            {
                if (typeof(Component).IsAssignableFrom(type))
                {
                    GameObject prefab = Resources.Load(v.GetString(), typeof(GameObject)) as GameObject;
                    return prefab != null ? prefab.GetComponent(type) : null;
                }
                Object asset = Resources.Load(v.GetString(), type);
                if (asset == null)
                {
                    Debug.LogWarning(ctx.m_File + ": asset '" + v.GetString() + "' (" + type.Name + ") not found.");
                }
                return asset;
            }
            if (e.TryGetProperty("ref", out v) && v.ValueKind == JsonValueKind.String)
            {
                if (ctx.m_Root == null)
                {
                    throw new FormatException("{\"ref\"} is only possible inside a prefab");
                }
                string path = v.GetString().Trim('/');
                Transform target = path.Length == 0 || path == "." ? ctx.m_Root.transform : ctx.m_Root.transform.Find(path);
                if (target == null)
                {
                    throw new FormatException("no object at '" + path + "'");
                }
                JsonElement c;
                if (e.TryGetProperty("component", out c) && c.ValueKind == JsonValueKind.String)
                {
                    Type ct = FindType(c.GetString(), typeof(Component));
                    Component comp = ct != null ? target.gameObject.GetComponent(ct) : null;
                    if (comp == null || !type.IsInstanceOfType(comp))
                    {
                        throw new FormatException("no " + c.GetString() + " on '" + path + "' for a field of type " + type.Name);
                    }
                    return comp;
                }
                if (type.IsAssignableFrom(typeof(GameObject)))
                {
                    return target.gameObject;
                }
                if (typeof(Component).IsAssignableFrom(type))
                {
                    Component comp = target.gameObject.GetComponent(type);
                    if (comp == null)
                    {
                        throw new FormatException("no " + type.Name + " on '" + path + "'");
                    }
                    return comp;
                }
                throw new FormatException("a field of type " + type.Name + " cannot refer to an object of the prefab");
            }
            throw new FormatException("a reference must be {\"ref\": path} or {\"asset\": path}");
        }

        internal static void ResetState()
        {
            s_Types.Clear();
        }
    }
}
