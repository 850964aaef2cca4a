// Stand-in for the Unity engine (UnityEngine): PlayerPrefs, typed key-value preferences kept in persistentDataPath/PlayerPrefs.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    // The file is read on first use, and again whenever Application.persistentDataPath changes.
    // Changes are written by Save (and when the application pauses or quits).
    public static class PlayerPrefs
    {
        sealed class Entry
        {
            internal string m_Type;
            internal int m_Int;
            internal float m_Float;
            internal string m_String;
        }

        /// <summary>
        /// Because of this lock, any thread can use the prefs in this stub, unlike Unity, where
        /// PlayerPrefs may be called only from the main thread.
        /// </summary>
        static readonly object s_Lock = new object();
        static Dictionary<string, Entry> s_Entries;
        static string s_LoadedFrom;

        static Dictionary<string, Entry> Entries
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (s_Entries == null || s_LoadedFrom != file)
                {
                    s_Entries = Load(file);
                    s_LoadedFrom = file;
                }
                return s_Entries;
            }
        }

        // Forgets unsaved changes; the next call reads the file again.
        public static void Reload()
        {
            lock (s_Lock)
            {
                s_Entries = null;
                s_LoadedFrom = null;
            }
        }

        public static void SetInt(string key, int value)
        {
            Set(key, new Entry { m_Type = "int", m_Int = value });
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Get(key, "int", e => e.m_Int, defaultValue);
        }

        public static void SetFloat(string key, float value)
        {
            Set(key, new Entry { m_Type = "float", m_Float = value });
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return Get(key, "float", e => e.m_Float, defaultValue);
        }

        public static void SetString(string key, string value)
        {
            Set(key, new Entry { m_Type = "string", m_String = value ?? string.Empty });
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Get(key, "string", e => e.m_String, defaultValue);
        }

        static void Set(string key, Entry entry)
        {
            lock (s_Lock)
            {
                Entries[key] = entry;
            }
        }

        // The stored value when the key holds one of that type, else the default.
        static T Get<T>(string key, string type, Func<Entry, T> value, T defaultValue)
        {
            lock (s_Lock)
            {
                Entry e;
                return Entries.TryGetValue(key, out e) && e.m_Type == type ? value(e) : defaultValue;
            }
        }

        public static bool HasKey(string key)
        {
            lock (s_Lock)
            {
                return Entries.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (s_Lock)
            {
                Entries.Remove(key);
            }
        }

        public static void DeleteAll()
        {
            lock (s_Lock)
            {
                Entries.Clear();
            }
        }

        public static void Save()
        {
            lock (s_Lock)
            {
                Dictionary<string, Entry> entries = Entries;
                using (MemoryStream stream = new MemoryStream())
                {
                    using (Utf8JsonWriter w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
                    {
                        w.WriteStartObject();
                        foreach (KeyValuePair<string, Entry> pair in entries)
                        {
                            w.WriteStartObject(pair.Key);
                            w.WriteString("type", pair.Value.m_Type);
                            switch (pair.Value.m_Type)
                            {
                                case "int":
                                    w.WriteNumber("value", pair.Value.m_Int);
                                    break;
                                case "float":
                                    w.WriteNumber("value", pair.Value.m_Float);
                                    break;
                                default:
                                    w.WriteString("value", pair.Value.m_String);
                                    break;
                            }
                            w.WriteEndObject();
                        }
                        w.WriteEndObject();
                    }
                    string temp = s_LoadedFrom + ".tmp";
                    File.WriteAllBytes(temp, stream.ToArray());
                    File.Move(temp, s_LoadedFrom, true);
                }
            }
        }

        static Dictionary<string, Entry> Load(string file)
        {
            Dictionary<string, Entry> entries = new Dictionary<string, Entry>();
            if (!File.Exists(file))
            {
                return entries;
            }
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(File.ReadAllBytes(file)))
                {
                    foreach (JsonProperty p in doc.RootElement.EnumerateObject())
                    {
                        JsonElement value;
                        JsonElement type;
                        if (p.Value.ValueKind != JsonValueKind.Object || !p.Value.TryGetProperty("type", out type) || !p.Value.TryGetProperty("value", out value))
                        {
                            continue;
                        }
                        switch (type.GetString())
                        {
                            case "int":
                                entries[p.Name] = new Entry { m_Type = "int", m_Int = value.GetInt32() };
                                break;
                            case "float":
                                entries[p.Name] = new Entry { m_Type = "float", m_Float = value.GetSingle() };
                                break;
                            case "string":
                                entries[p.Name] = new Entry { m_Type = "string", m_String = value.GetString() };
                                break;
                        }
                    }
                }
            }
            catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is FormatException)
            {
                Debug.LogError("PlayerPrefs: could not read " + file + ": " + e.Message);
            }
            return entries;
        }
    }
}
