// Stand-in helper for the Unity engine (UnityEngine): the Resources loaders for textures, materials, shaders, meshes, audio, fonts, prefabs and assets, and the blank placeholders for missing art.
using System;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    // Files by extension: .png/.jpg/.jpeg (decoded as far as Texture2D.LoadImage goes) and
    // .tga/.psd/.bmp/.gif/.tif/.tiff/.exr (a blank texture) for Texture2D; .mat.json (see
    // Material.FromJson) and .mat (a blank material) for Material; .shader for Shader; .wav (length
    // from its header), .mp3 and .ogg for AudioClip; .ttf/.otf/.fontsettings for Font; .mesh.json
    // (see LoadMesh) is read into a Mesh, .obj and .fbx give an empty Mesh; .prefab.json and
    // .asset.json are read by PrefabLoader.
    // With no file, a Texture2D, Material, Shader, Mesh, AudioClip or Font is still returned: a blank
    // placeholder named after the path. An untyped load takes the kind from the path's first folder
    // (Textures, Materials, Shaders, Meshes/Models, Sounds/Audio/Music, Fonts).
    internal static class AssetLoaders
    {
        static readonly string[] s_DecodedImages = { ".png", ".jpg", ".jpeg" };
        static readonly string[] s_OtherImages = { ".tga", ".psd", ".bmp", ".gif", ".tif", ".tiff", ".exr" };
        static readonly string[] s_Audio = { ".wav", ".mp3", ".ogg", ".aif", ".aiff" };
        static readonly string[] s_Fonts = { ".ttf", ".otf", ".fontsettings" };
        static readonly string[] s_Meshes = { ".obj", ".fbx" };

        internal static void Register()
        {
            Resources.RegisterLoader(typeof(Texture2D), LoadTexture);
            Resources.RegisterLoader(typeof(Material), LoadMaterial);
            Resources.RegisterLoader(typeof(Shader), LoadShader);
            Resources.RegisterLoader(typeof(Mesh), LoadMesh);
            Resources.RegisterLoader(typeof(AudioClip), (folder, path) => LoadByExtension(folder, path, s_Audio, AudioClip.FromFile));
            Resources.RegisterLoader(typeof(Font), (folder, path) => LoadByExtension(folder, path, s_Fonts, file => new Font()));
            Resources.RegisterLoader(typeof(ScriptableObject), PrefabLoader.LoadAsset);
            Resources.RegisterLoader(typeof(GameObject), PrefabLoader.LoadPrefab);
        }

        static bool Has(string[] list, string file)
        {
            return Array.IndexOf(list, Path.GetExtension(file).ToLowerInvariant()) >= 0;
        }

        static Object LoadByExtension(string folder, string path, string[] extensions, Func<string, Object> make)
        {
            foreach (string file in Resources.FindFiles(folder, path))
            {
                if (Has(extensions, file))
                {
                    Object o = make(file);
                    o.m_Name = Path.GetFileNameWithoutExtension(file);
                    return o;
                }
            }
            return null;
        }

        static Object LoadTexture(string folder, string path)
        {
            foreach (string file in Resources.FindFiles(folder, path))
            {
                if (Has(s_DecodedImages, file) || Has(s_OtherImages, file))
                {
                    Texture2D t = new Texture2D(4, 4, TextureFormat.RGBA32, false);
                    if (Has(s_DecodedImages, file) && !t.LoadImage(File.ReadAllBytes(file)))
                    {
                        Debug.LogWarning("Texture " + file + " could not be read; a blank texture stands in.");
                    }
                    t.m_Name = Path.GetFileNameWithoutExtension(file);
                    return t;
                }
            }
            return null;
        }

        static Object LoadMaterial(string folder, string path)
        {
            foreach (string file in Resources.FindFiles(folder, path + ".mat"))
            {
                if (file.EndsWith(".mat.json", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
                        {
                            return Material.FromJson(doc.RootElement, Path.GetFileName(path));
                        }
                    }
                    catch (JsonException e)
                    {
                        Debug.LogError("Material " + file + " is not valid JSON: " + e.Message);
                        return null;
                    }
                }
            }
            foreach (string file in Resources.FindFiles(folder, path))
            {
                if (file.EndsWith(".mat", StringComparison.OrdinalIgnoreCase))
                {
                    return Placeholder(typeof(Material), Path.GetFileName(path));
                }
            }
            return null;
        }

        // A mesh's data: {"vertices": [[x, y, z], ...], "uv": [[u, v], ...], "uv2": [...],
        // "triangles": [i, ...]}; every key but vertices is optional.
        static Object LoadMesh(string folder, string path)
        {
            foreach (string file in Resources.FindFiles(folder, path + ".mesh"))
            {
                if (file.EndsWith(".mesh.json", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file)))
                        {
                            JsonElement root = doc.RootElement;
                            JsonElement e;
                            Mesh mesh = new Mesh();
                            mesh.m_Name = Path.GetFileName(path);
                            if (root.TryGetProperty("vertices", out e))
                            {
                                mesh.vertices = Array.ConvertAll(Rows(e), f => new Vector3(At(f, 0), At(f, 1), At(f, 2)));
                            }
                            if (root.TryGetProperty("uv", out e))
                            {
                                mesh.uv = Array.ConvertAll(Rows(e), f => new Vector2(At(f, 0), At(f, 1)));
                            }
                            if (root.TryGetProperty("uv2", out e))
                            {
                                mesh.uv2 = Array.ConvertAll(Rows(e), f => new Vector2(At(f, 0), At(f, 1)));
                            }
                            if (root.TryGetProperty("triangles", out e))
                            {
                                mesh.triangles = Array.ConvertAll(PrefabLoader.Floats(e), f => (int)f);
                            }
                            return mesh;
                        }
                    }
                    catch (JsonException e)
                    {
                        Debug.LogError("Mesh " + file + " is not valid JSON: " + e.Message);
                        return null;
                    }
                }
            }
            return LoadByExtension(folder, path, s_Meshes, file => new Mesh());
        }

        static float[][] Rows(JsonElement e)
        {
            if (e.ValueKind != JsonValueKind.Array)
            {
                return new float[0][];
            }
            float[][] rows = new float[e.GetArrayLength()][];
            int i = 0;
            foreach (JsonElement row in e.EnumerateArray())
            {
                rows[i++] = PrefabLoader.Floats(row);
            }
            return rows;
        }

        static float At(float[] f, int i)
        {
            return i < f.Length ? f[i] : 0f;
        }

        static Object LoadShader(string folder, string path)
        {
            foreach (string file in Resources.FindFiles(folder, path))
            {
                if (file.EndsWith(".shader", StringComparison.OrdinalIgnoreCase))
                {
                    return Shader.FromSource(File.ReadAllText(file), path);
                }
            }
            return null;
        }

        // The type an untyped load of a missing path stands for, from the first folder of the path.
        internal static Type KindOfPath(string path)
        {
            int slash = path.IndexOf('/');
            string first = (slash > 0 ? path.Substring(0, slash) : string.Empty).ToLowerInvariant();
            switch (first)
            {
                case "textures":
                case "texture":
                    return typeof(Texture2D);
                case "materials":
                case "material":
                    return typeof(Material);
                case "shaders":
                    return typeof(Shader);
                case "meshes":
                case "models":
                    return typeof(Mesh);
                case "sounds":
                case "audio":
                case "music":
                    return typeof(AudioClip);
                case "fonts":
                    return typeof(Font);
                default:
                    return null;
            }
        }

        // Whether the path's folder ships files of the requested kind: then that folder is the whole
        // set, and a name it does not hold is missing (null, as the engine answers) rather than
        // stood in for by a placeholder. A probe for numbered levels ends at the first one missing.
        internal static bool FolderShipsKind(string folder, string path, Type type)
        {
            if (type == typeof(Object))
            {
                type = KindOfPath(path);
            }
            string dir = Path.Combine(folder, Path.GetDirectoryName(path.Replace('/', Path.DirectorySeparatorChar)) ?? string.Empty);
            if (type == null || !Directory.Exists(dir))
            {
                return false;
            }
            foreach (string file in Directory.GetFiles(dir))
            {
                if (IsKind(file, type))
                {
                    return true;
                }
            }
            return false;
        }

        static bool IsKind(string file, Type type)
        {
            if (type == typeof(Texture2D) || type == typeof(Texture))
            {
                return Has(s_DecodedImages, file) || Has(s_OtherImages, file);
            }
            if (type == typeof(Mesh))
            {
                return Has(s_Meshes, file) || file.EndsWith(".mesh.json", StringComparison.OrdinalIgnoreCase);
            }
            if (type == typeof(AudioClip))
            {
                return Has(s_Audio, file);
            }
            return type == typeof(Font) && Has(s_Fonts, file);
        }

        // A blank object of the requested kind named after the path; null for other kinds.
        internal static Object Placeholder(Type type, string path)
        {
            if (type == typeof(Object))
            {
                type = KindOfPath(path);
                if (type == null)
                {
                    return null;
                }
            }
            string name = Path.GetFileName(path);
            Object o;
            if (type == typeof(Texture2D) || type == typeof(Texture))
            {
                o = new Texture2D(4, 4, TextureFormat.RGBA32, false);
            }
            else if (type == typeof(Material))
            {
                o = new Material(Shader.Find("Standard"));
            }
            else if (type == typeof(Shader))
            {
                o = Shader.Find(path);
            }
            else if (type == typeof(Mesh))
            {
                o = new Mesh();
            }
            else if (type == typeof(AudioClip))
            {
                o = new AudioClip();
            }
            else if (type == typeof(Font))
            {
                o = new Font();
            }
            else
            {
                return null;
            }
            if (!(o is Shader))
            {
                o.m_Name = name;
            }
            return o;
        }
    }
}
