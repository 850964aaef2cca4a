// Stand-in for the Unity engine (UnityEngine): AssetBundle, read from a folder laid out like the resources folder, else giving placeholders.
using System;
using System.IO;

namespace UnityEngine
{
    // A bundle at a folder loads its assets from files there, as Resources does (by path without
    // extension, or by file name anywhere below it). A bundle that is a file, or downloaded data,
    // cannot be read: it gives blank placeholders of the requested kind (a model: an empty object;
    // the kind of an untyped request comes from the name's extension or first folder). A missing
    // file gives no bundle.
    public sealed class AssetBundle : Object
    {
        string m_Folder;

        AssetBundle()
        {
        }

        internal static AssetBundle FromLocation(string url, byte[] data)
        {
            Uri u;
            bool absolute = Uri.TryCreate(url, UriKind.Absolute, out u);
            if (!absolute || u.IsFile)
            {
                return LoadFromFile(absolute ? u.LocalPath : url);
            }
            AssetBundle b = new AssetBundle();
            b.m_Name = Path.GetFileNameWithoutExtension(u.AbsolutePath);
            return b;
        }

        public static AssetBundle LoadFromFile(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            string full = Path.GetFullPath(path);
            if (!Directory.Exists(full) && !File.Exists(full))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            AssetBundle b = new AssetBundle();
            b.m_Name = Path.GetFileNameWithoutExtension(full);
            b.m_Folder = Directory.Exists(full) ? full : null;
            return b;
        }

        public Object LoadAsset(string name)
        {
            return LoadAsset(name, typeof(Object));
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return (T)LoadAsset(name, typeof(T));
        }

        public Object LoadAsset(string name, Type type)
        {
            if (name == null)
            {
                return null;
            }
            string path = name.Replace('\\', '/').Trim('/');
            string ext = Path.GetExtension(path);
            string withoutExt = ext.Length > 0 ? path.Substring(0, path.Length - ext.Length) : path;
            if (m_Folder != null)
            {
                Object found = Resources.LoadFrom(m_Folder, withoutExt, type);
                if (found == null && withoutExt.IndexOf('/') >= 0)
                {
                    found = Resources.LoadFrom(m_Folder, Path.GetFileName(withoutExt), type);
                }
                if (found == null)
                {
                    foreach (string dir in Directory.GetDirectories(m_Folder, "*", SearchOption.AllDirectories))
                    {
                        found = Resources.LoadFrom(dir, Path.GetFileName(withoutExt), type);
                        if (found != null)
                        {
                            break;
                        }
                    }
                }
                if (found != null)
                {
                    return found;
                }
            }
            if (type == typeof(Object))
            {
                type = KindOfExtension(ext) ?? AssetLoaders.KindOfPath(withoutExt);
                if (type == null)
                {
                    return null;
                }
            }
            // A model from a bundle that is a file: a blank object.
            return type == typeof(GameObject) ? GameObject.NewAssetObject(Path.GetFileName(withoutExt)) : AssetLoaders.Placeholder(type, withoutExt);
        }

        static Type KindOfExtension(string ext)
        {
            switch (ext.ToLowerInvariant())
            {
                case ".png":
                case ".jpg":
                case ".jpeg":
                case ".tga":
                case ".psd":
                    return typeof(Texture2D);
                case ".mat":
                    return typeof(Material);
                case ".wav":
                case ".mp3":
                case ".ogg":
                    return typeof(AudioClip);
                case ".shader":
                    return typeof(Shader);
                case ".ttf":
                case ".otf":
                    return typeof(Font);
                case ".obj":
                case ".fbx":
                    return typeof(Mesh);
                default:
                    return null;
            }
        }

        // Loads at once; the request is already done.
        public AssetBundleRequest LoadAssetAsync(string name)
        {
            return LoadAssetAsync(name, typeof(Object));
        }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            AssetBundleRequest request = new AssetBundleRequest();
            request.m_Asset = LoadAsset(name, type);
            request.Complete();
            return request;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            Destroy(this);
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal Object m_Asset;

        public Object asset { get { return m_Asset; } }
    }
}
