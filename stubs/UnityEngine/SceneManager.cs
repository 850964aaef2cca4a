// Stand-in for the Unity engine (UnityEngine.SceneManagement): SceneManager and Scene, building scenes through a hook the host sets.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        internal int m_Handle;

        public string name { get { SceneManager.Data d = SceneManager.Get(m_Handle); return d != null ? d.m_Name : null; } }

        public int buildIndex { get { SceneManager.Data d = SceneManager.Get(m_Handle); return d != null ? d.m_BuildIndex : -1; } }

        public bool isLoaded { get { SceneManager.Data d = SceneManager.Get(m_Handle); return d != null && d.m_Loaded; } }

        public int handle { get { return m_Handle; } }

        public bool IsValid()
        {
            return SceneManager.Get(m_Handle) != null;
        }

        // The root objects of the scene; objects are not tied to the scene that made them, so these
        // are every root object in the scene tree except those kept by DontDestroyOnLoad.
        public GameObject[] GetRootGameObjects()
        {
            // A scene that is not loaded gives an empty array here, whereas Unity throws an
            // ArgumentException for it.
            List<GameObject> result = new List<GameObject>();
            if (isLoaded)
            {
                foreach (GameObject go in EngineLoop.s_GameObjects)
                {
                    if (Object.IsAlive(go) && go.transform.m_Parent == null && go.IsInScene && !go.m_DontDestroyOnLoad)
                    {
                        result.Add(go);
                    }
                }
            }
            return result.ToArray();
        }

        public static bool operator ==(Scene a, Scene b)
        {
            return a.m_Handle == b.m_Handle;
        }

        public static bool operator !=(Scene a, Scene b)
        {
            return a.m_Handle != b.m_Handle;
        }

        public override bool Equals(object other)
        {
            return other is Scene && ((Scene)other).m_Handle == m_Handle;
        }

        public override int GetHashCode()
        {
            return m_Handle;
        }
    }

    // Scenes are named in the setting scenes (a JSON array or a comma list, in build order; the first
    // is the scene the player starts in). When it is unset any name loads, with build index -1.
    // A load happens at the start of the next frame: a single load first destroys every root object
    // not kept by DontDestroyOnLoad, then SceneBuilder makes the scene's objects, then the operation
    // completes (and, for a single load, Time.timeSinceLevelLoad restarts).
    public static class SceneManager
    {
        internal sealed class Data
        {
            internal int m_Handle;
            internal string m_Name;
            internal int m_BuildIndex;
            internal bool m_Loaded;
        }

        static readonly List<Data> s_Scenes = new List<Data>();
        static int s_NextHandle;
        static Data s_Active;

        // Stand-in helper, not part of the engine's API: the host sets it to create the root objects
        // of the scene with the given name. EngineLoop.Reset clears it.
        public static Action<string> SceneBuilder;

        internal static Data Get(int handle)
        {
            EnsureStarted();
            foreach (Data d in s_Scenes)
            {
                if (d.m_Handle == handle)
                {
                    return d;
                }
            }
            return null;
        }

        static List<string> BuildList()
        {
            List<string> names = new List<string>();
            string raw = EngineSettings.Get("scenes", null);
            if (string.IsNullOrWhiteSpace(raw))
            {
                return names;
            }
            raw = raw.Trim();
            if (raw.StartsWith("[", StringComparison.Ordinal))
            {
                try
                {
                    using (JsonDocument doc = JsonDocument.Parse(raw))
                    {
                        foreach (JsonElement e in doc.RootElement.EnumerateArray())
                        {
                            if (e.ValueKind == JsonValueKind.String)
                            {
                                names.Add(e.GetString());
                            }
                        }
                    }
                }
                catch (JsonException ex)
                {
                    Debug.LogError("The setting scenes is not valid JSON: " + ex.Message);
                }
                return names;
            }
            foreach (string n in raw.Split(','))
            {
                if (n.Trim().Length > 0)
                {
                    names.Add(n.Trim());
                }
            }
            return names;
        }

        static void EnsureStarted()
        {
            if (s_Active != null)
            {
                return;
            }
            List<string> names = BuildList();
            // With no scene list, the starting scene gets an empty name and build index -1.
            s_Active = NewScene(names.Count > 0 ? names[0] : string.Empty, names.Count > 0 ? 0 : -1);
            s_Active.m_Loaded = true;
        }

        static Data NewScene(string name, int buildIndex)
        {
            Data d = new Data();
            d.m_Handle = ++s_NextHandle;
            d.m_Name = name;
            d.m_BuildIndex = buildIndex;
            s_Scenes.Add(d);
            return d;
        }

        public static int sceneCount
        {
            get
            {
                EnsureStarted();
                int n = 0;
                foreach (Data d in s_Scenes)
                {
                    if (d.m_Loaded)
                    {
                        n++;
                    }
                }
                return n;
            }
        }

        public static Scene GetActiveScene()
        {
            EnsureStarted();
            return new Scene { m_Handle = s_Active.m_Handle };
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            List<string> names = BuildList();
            int index = names.IndexOf(sceneName);
            if (names.Count > 0 && index < 0)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            return StartLoad(sceneName, index, mode);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            return LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            List<string> names = BuildList();
            if (sceneBuildIndex < 0 || sceneBuildIndex >= names.Count)
            {
                Debug.LogError("Scene with build index: " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            return StartLoad(names[sceneBuildIndex], sceneBuildIndex, mode);
        }

        // Also completes at the start of the next frame, as the engine's does.
        public static void LoadScene(string sceneName)
        {
            LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            LoadSceneAsync(sceneName, mode);
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        }

        static AsyncOperation StartLoad(string name, int buildIndex, LoadSceneMode mode)
        {
            EnsureStarted();
            AsyncOperation op = new AsyncOperation();
            EngineLoop.AddFrameTask(() =>
            {
                Finish(name, buildIndex, mode);
                op.Complete();
                return true;
            });
            return op;
        }

        static void Finish(string name, int buildIndex, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in EngineLoop.s_GameObjects.ToArray())
                {
                    if (Object.IsAlive(go) && go.transform.m_Parent == null && go.IsInScene && !go.m_DontDestroyOnLoad)
                    {
                        EngineLoop.DestroyNow(go);
                    }
                }
                foreach (Data d in s_Scenes)
                {
                    d.m_Loaded = false;
                }
                s_Scenes.Clear();
            }
            Data scene = NewScene(name, buildIndex);
            if (mode == LoadSceneMode.Single)
            {
                s_Active = scene;
            }
            Action<string> builder = SceneBuilder;
            if (builder != null)
            {
                builder(name);
            }
            scene.m_Loaded = true;
            if (mode == LoadSceneMode.Single)
            {
                Time.MarkLevelLoaded();
            }
        }

        internal static void ResetState()
        {
            s_Scenes.Clear();
            s_Active = null;
            SceneBuilder = null;
        }
    }
}
