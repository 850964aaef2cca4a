// Stand-in helper for the Unity engine (UnityEngine): EngineSettings, the player settings read from a JSON file and the environment.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    // Values come, first found first, from Set, from the variable ENGINE_<KEY> (key upper-cased),
    // from the JSON file named by ENGINE_SETTINGS (else player/settings.json found by walking up
    // from the current folder), then from the built-in defaults. Relative paths in the file are
    // taken from the file's folder, other relative paths from the current folder.
    public static class EngineSettings
    {
        static readonly object s_Lock = new object();
        static Dictionary<string, string> s_File;
        static string s_FileFolder;
        static readonly Dictionary<string, string> s_Overrides = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        static string s_Root;

        public static string Get(string key, string defaultValue)
        {
            lock (s_Lock)
            {
                string value;
                if (s_Overrides.TryGetValue(key, out value))
                {
                    return value;
                }
                value = Environment.GetEnvironmentVariable("ENGINE_" + key.ToUpperInvariant());
                if (value != null)
                {
                    return value;
                }
                EnsureLoaded();
                if (s_File.TryGetValue(key, out value))
                {
                    return value;
                }
                return defaultValue;
            }
        }

        public static float GetFloat(string key, float defaultValue)
        {
            float f;
            string s = Get(key, null);
            return s != null && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : defaultValue;
        }

        public static int GetInt(string key, int defaultValue)
        {
            int i;
            string s = Get(key, null);
            return s != null && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : defaultValue;
        }

        public static bool GetBool(string key, bool defaultValue)
        {
            string s = Get(key, null);
            if (s == null)
            {
                return defaultValue;
            }
            s = s.Trim().ToLowerInvariant();
            if (s == "true" || s == "1" || s == "yes")
            {
                return true;
            }
            if (s == "false" || s == "0" || s == "no")
            {
                return false;
            }
            return defaultValue;
        }

        // For tests: a value that wins over the file and the environment until Reload.
        public static void Set(string key, string value)
        {
            lock (s_Lock)
            {
                if (value == null)
                {
                    s_Overrides.Remove(key);
                }
                else
                {
                    s_Overrides[key] = value;
                }
            }
        }

        // Reads the file again and forgets the values given to Set.
        public static void Reload()
        {
            lock (s_Lock)
            {
                s_File = null;
                s_Root = null;
                s_Overrides.Clear();
            }
        }

        // A path setting: made absolute, with the built-in default under the project folder.
        internal static string GetPath(string key, string defaultRelative, bool create)
        {
            string value = Get(key, null);
            string path;
            if (string.IsNullOrEmpty(value))
            {
                path = Path.Combine(Root, defaultRelative);
            }
            else if (Path.IsPathRooted(value))
            {
                path = value;
            }
            else
            {
                string folder = null;
                lock (s_Lock)
                {
                    string fromFile;
                    if (!s_Overrides.ContainsKey(key) && Environment.GetEnvironmentVariable("ENGINE_" + key.ToUpperInvariant()) == null
                        && s_File != null && s_File.TryGetValue(key, out fromFile))
                    {
                        folder = s_FileFolder;
                    }
                }
                path = folder != null ? Path.Combine(folder, value) : Path.GetFullPath(value);
            }
            path = Path.GetFullPath(path);
            if (create)
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        // The folder that holds assets/, found by walking up from the current folder; else the current folder.
        internal static string Root
        {
            get
            {
                lock (s_Lock)
                {
                    if (s_Root == null)
                    {
                        string found = FindUp(d => Directory.Exists(Path.Combine(d, "assets")));
                        s_Root = found ?? Directory.GetCurrentDirectory();
                    }
                    return s_Root;
                }
            }
        }

        static string FindUp(Func<string, bool> test)
        {
            for (DirectoryInfo d = new DirectoryInfo(Directory.GetCurrentDirectory()); d != null; d = d.Parent)
            {
                if (test(d.FullName))
                {
                    return d.FullName;
                }
            }
            return null;
        }

        static void EnsureLoaded()
        {
            if (s_File != null)
            {
                return;
            }
            s_File = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            s_FileFolder = null;
            string file = Environment.GetEnvironmentVariable("ENGINE_SETTINGS");
            if (string.IsNullOrEmpty(file))
            {
                string folder = FindUp(d => File.Exists(Path.Combine(d, "player", "settings.json")));
                if (folder == null)
                {
                    return;
                }
                file = Path.Combine(folder, "player", "settings.json");
            }
            file = Path.GetFullPath(file);
            if (!File.Exists(file))
            {
                Console.Error.WriteLine("Error: settings file not found: " + file);
                return;
            }
            s_FileFolder = Path.GetDirectoryName(file);
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
                {
                    if (doc.RootElement.ValueKind != JsonValueKind.Object)
                    {
                        Console.Error.WriteLine("Error: settings file is not a JSON object: " + file);
                        return;
                    }
                    foreach (JsonProperty p in doc.RootElement.EnumerateObject())
                    {
                        switch (p.Value.ValueKind)
                        {
                            case JsonValueKind.String:
                                s_File[p.Name] = p.Value.GetString();
                                break;
                            case JsonValueKind.True:
                                s_File[p.Name] = "true";
                                break;
                            case JsonValueKind.False:
                                s_File[p.Name] = "false";
                                break;
                            case JsonValueKind.Null:
                                break;
                            default:
                                s_File[p.Name] = p.Value.GetRawText();
                                break;
                        }
                    }
                }
            }
            catch (JsonException e)
            {
                Console.Error.WriteLine("Error: settings file " + file + " is not valid JSON: " + e.Message);
            }
        }
    }
}
