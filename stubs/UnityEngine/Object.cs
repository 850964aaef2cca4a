// Stand-in for the Unity engine (UnityEngine): the base of every engine object, its identity, cloning and destruction.
using System;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        HideInHierarchy = 1,
        HideInInspector = 2,
        NotEditable = 8,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public class Object
    {
        static int s_NextInstanceID;

        internal int m_InstanceID;
        internal string m_Name = string.Empty;
        internal bool m_Destroyed;
        internal bool m_PendingDestroy;

        internal Object()
        {
            m_InstanceID = --s_NextInstanceID;
        }

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName()
        {
            return m_Name;
        }

        internal virtual void SetName(string value)
        {
            m_Name = value ?? string.Empty;
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID()
        {
            return m_InstanceID;
        }

        internal static bool IsAlive(Object o)
        {
            return (object)o != null && !o.m_Destroyed;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xAlive = IsAlive(x);
            bool yAlive = IsAlive(y);
            if (!xAlive || !yAlive)
            {
                return xAlive == yAlive;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return IsAlive(exists);
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (o == null && other != null && !(other is Object))
            {
                return false;
            }
            return this == o;
        }

        public override int GetHashCode()
        {
            return m_InstanceID;
        }

        public override string ToString()
        {
            if (m_Destroyed)
            {
                return "null";
            }
            return name + " (" + GetType().FullName + ")";
        }

        // Copy of a plain asset object; types with data that must not be shared override this.
        internal virtual Object CloneAsset()
        {
            Object copy = (Object)MemberwiseClone();
            copy.m_InstanceID = --s_NextInstanceID;
            copy.m_Destroyed = false;
            copy.m_PendingDestroy = false;
            return copy;
        }

        // Called once when the object is really destroyed; engine types release their data here.
        internal virtual void OnDestroyedInternal()
        {
        }

        public static Object Instantiate(Object original)
        {
            return Cloning.Instantiate(original, null);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return Cloning.Instantiate(original, parent);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloning.Instantiate(original, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloning.Instantiate(original, parent);
        }

        // Destruction happens at the end of the current frame.
        public static void Destroy(Object obj)
        {
            EngineLoop.ScheduleDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            EngineLoop.DestroyNow(obj);
        }

        [Obsolete("use Object.Destroy instead.")]
        public static void DestroyObject(Object obj)
        {
            Destroy(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null)
            {
                Component c = target as Component;
                go = c != null ? c.gameObject : null;
            }
            if (go != null)
            {
                // For a child object this stub flags its root, unlike Unity, which only logs a
                // warning and leaves objects that are not roots unaffected.
                go.transform.Root.gameObject.m_DontDestroyOnLoad = true;
            }
        }

        // Only objects in the scene whose GameObject is active are found.
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in EngineLoop.s_GameObjects)
            {
                if (!IsAlive(go) || !go.activeInHierarchy || !go.IsInScene)
                {
                    continue;
                }
                foreach (Component c in go.m_Components)
                {
                    T t = c as T;
                    if (IsAlive(t))
                    {
                        return t;
                    }
                }
            }
            foreach (ScriptableObject so in EngineLoop.s_ScriptableObjects)
            {
                T t = so as T;
                if (IsAlive(t))
                {
                    return t;
                }
            }
            return null;
        }
    }
}
