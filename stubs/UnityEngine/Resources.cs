// Stand-in for the Unity engine (UnityEngine): Resources, assets loaded by path from the resources folder, and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    // Resources.Load("Data/foo") looks in the folder of the setting resourcesPath for Data/foo.<ext>.
    // Each loader turns one kind of file into one type of asset; the first loader whose type suits
    // the request and that finds a file wins; missing art gets a placeholder, unless its folder
    // ships art of that kind (see AssetLoaders).
    // Loaded assets are kept until destroyed or unloaded.
    public static class Resources
    {
        // A loader: the asset type it makes, and a function from (resources folder, path) to an asset or null.
        internal sealed class Loader
        {
            internal Type m_Type;
            internal Func<string, string, Object> m_Load;
        }

        static readonly List<Loader> s_Loaders = new List<Loader>();
        static readonly Dictionary<string, List<Object>> s_Cache = new Dictionary<string, List<Object>>();

        static readonly string[] s_TextExtensions =
        {
            ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt"
        };

        static Resources()
        {
            RegisterLoader(typeof(TextAsset), LoadTextAsset);
            AssetLoaders.Register();
        }

        // Later loaders are tried before earlier ones.
        internal static void RegisterLoader(Type type, Func<string, string, Object> load)
        {
            s_Loaders.Insert(0, new Loader { m_Type = type, m_Load = load });
        }

        internal static string Folder
        {
            get { return EngineSettings.GetPath("resourcesPath", "assets/Resources", false); }
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        internal static Object Load(string path, Type type)
        {
            if (path == null)
            {
                return null;
            }
            path = path.Replace('\\', '/').Trim('/');
            List<Object> cached;
            if (!s_Cache.TryGetValue(path, out cached))
            {
                cached = new List<Object>();
                s_Cache[path] = cached;
            }
            cached.RemoveAll(o => !Object.IsAlive(o));
            foreach (Object o in cached)
            {
                if (type.IsInstanceOfType(o))
                {
                    return o;
                }
            }
            Object loaded = LoadFrom(Folder, path, type);
            if (loaded != null)
            {
                cached.Add(loaded);
                return loaded;
            }
            if (AssetLoaders.FolderShipsKind(Folder, path, type))
            {
                return null;
            }
            Object placeholder = AssetLoaders.Placeholder(type, path);
            if (placeholder != null && type.IsInstanceOfType(placeholder))
            {
                cached.Add(placeholder);
                return placeholder;
            }
            return null;
        }

        // What the loaders make of the path in that folder, or null; nothing is cached.
        internal static Object LoadFrom(string folder, string path, Type type)
        {
            foreach (Loader loader in s_Loaders.ToArray())
            {
                if (!type.IsAssignableFrom(loader.m_Type) && !loader.m_Type.IsAssignableFrom(type))
                {
                    continue;
                }
                Object asset = loader.m_Load(folder, path);
                if (Object.IsAlive(asset) && type.IsInstanceOfType(asset))
                {
                    if (string.IsNullOrEmpty(asset.m_Name))
                    {
                        asset.m_Name = Path.GetFileName(path);
                    }
                    return asset;
                }
            }
            return null;
        }

        // Loads at once; the request is already done.
        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            ResourceRequest request = new ResourceRequest();
            request.m_Asset = Load(path, typeof(T));
            request.Complete();
            return request;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            op.Complete();
            return op;
        }

        // The next Load of the same path loads the asset again.
        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (List<Object> list in s_Cache.Values)
            {
                list.RemoveAll(o => ReferenceEquals(o, assetToUnload));
            }
        }

        internal static void ResetState()
        {
            s_Cache.Clear();
            PrefabLoader.ResetState();
        }

        // The files in the resources folder named like the path with any extension; exact case
        // first, then ignoring case.
        internal static List<string> FindFiles(string folder, string path)
        {
            List<string> result = new List<string>();
            string dir = Path.GetDirectoryName(path.Replace('/', Path.DirectorySeparatorChar)) ?? string.Empty;
            string name = Path.GetFileName(path);
            string fullDir = Path.Combine(folder, dir);
            if (!Directory.Exists(fullDir))
            {
                fullDir = FindFolderIgnoringCase(folder, dir);
                if (fullDir == null)
                {
                    return result;
                }
            }
            List<string> loose = new List<string>();
            foreach (string file in Directory.GetFiles(fullDir))
            {
                if (file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                string stem = Path.GetFileNameWithoutExtension(file);
                if (stem == name)
                {
                    result.Add(file);
                }
                else if (string.Equals(stem, name, StringComparison.OrdinalIgnoreCase))
                {
                    loose.Add(file);
                }
            }
            result.Sort(StringComparer.Ordinal);
            loose.Sort(StringComparer.Ordinal);
            result.AddRange(loose);
            return result;
        }

        static string FindFolderIgnoringCase(string folder, string relative)
        {
            string current = folder;
            foreach (string part in relative.Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!Directory.Exists(current))
                {
                    return null;
                }
                string next = null;
                foreach (string d in Directory.GetDirectories(current))
                {
                    if (string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase))
                    {
                        next = d;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return Directory.Exists(current) ? current : null;
        }

        static Object LoadTextAsset(string folder, string path)
        {
            foreach (string file in FindFiles(folder, path))
            {
                string ext = Path.GetExtension(file).ToLowerInvariant();
                if (Array.IndexOf(s_TextExtensions, ext) >= 0)
                {
                    TextAsset asset = new TextAsset(File.ReadAllBytes(file));
                    asset.m_Name = Path.GetFileNameWithoutExtension(file);
                    return asset;
                }
            }
            return null;
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;

        public Object asset { get { return m_Asset; } }
    }

    // Text or binary data from a file in the resources folder.
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        public TextAsset(string text)
        {
            m_Bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
        }

        internal TextAsset(byte[] bytes)
        {
            m_Bytes = bytes;
        }

        // The bytes as UTF-8, without a byte order mark.
        public string text
        {
            get
            {
                int start = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, start, m_Bytes.Length - start);
            }
        }

        public byte[] bytes { get { return m_Bytes; } }

        public override string ToString()
        {
            return text;
        }
    }
}
