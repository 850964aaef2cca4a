// Stand-in for the Unity engine (UnityEngine): GameObject, the node of the scene tree that holds components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_IsAsset;
        internal bool m_DontDestroyOnLoad;
        internal string m_Tag = "Untagged";
        Transform m_Transform;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            Init(name, false);
        }

        public GameObject(string name, params Type[] components)
        {
            Init(name, false);
            if (components != null)
            {
                foreach (Type t in components)
                {
                    AddComponent(t);
                }
            }
        }

        GameObject(string name, bool isAsset)
        {
            Init(name, isAsset);
        }

        void Init(string name, bool isAsset)
        {
            m_Name = name ?? string.Empty;
            m_IsAsset = isAsset;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            EngineLoop.Register(this);
        }

        // An object that is part of a loaded asset (a prefab): it never receives messages and is not found by searches.
        internal static GameObject NewAssetObject(string name)
        {
            return new GameObject(name, true);
        }

        public Transform transform { get { return m_Transform; } }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                {
                    if (!t.m_GameObject.m_ActiveSelf)
                    {
                        return false;
                    }
                }
                return !m_Destroyed;
            }
        }

        // True unless this object or one of its parents belongs to a loaded asset.
        internal bool IsInScene
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                {
                    if (t.m_GameObject.m_IsAsset)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Any int is stored here; Unity accepts only layers 0 to 31 and logs an error for any
        /// other value.
        /// </summary>
        public int layer { get; set; }

        // Camera.main looks for the tag MainCamera; any other name is accepted.
        public string tag
        {
            get { return m_Tag; }
            set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }

        // The older engine API's shortcut for GetComponent<Renderer>().
        public Renderer renderer { get { return GetComponent<Renderer>(); } }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed)
            {
                return;
            }
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            bool now = activeInHierarchy;
            if (was != now && IsInScene)
            {
                EngineLoop.PropagateActivation(this, now);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        internal Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent: '" + (componentType == null ? "null" : componentType.Name) + "' is not a component type that can be added.");
                return null;
            }
            if (componentType == typeof(Transform))
            {
                return m_Transform;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (req.m_Type0 != null && GetComponent(req.m_Type0) == null)
                {
                    AddComponent(req.m_Type0);
                }
            }
            // No DisallowMultipleComponent check is made here, so a second copy of such a type is
            // added; Unity refuses it, logs an error and returns null.
            Component c = CreateComponent(componentType);
            if (activeInHierarchy && IsInScene && !EngineLoop.LifecycleSuspended)
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null)
                {
                    mb.ActivateLifecycle();
                }
            }
            return c;
        }

        // Attaches a new component without sending any message.
        internal Component CreateComponent(Type componentType)
        {
            Component c = (Component)Activator.CreateInstance(componentType, true);
            AttachComponent(c);
            return c;
        }

        internal void AttachComponent(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                EngineLoop.Register(mb);
            }
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
            {
                if (c is T && IsAlive(c))
                {
                    return (T)(object)c;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (type.IsInstanceOfType(c) && IsAlive(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return FindInChildren<T>(this, includeInactive);
        }

        // The object asked is always searched, active or not; includeInactive decides which of
        // its children are.
        static T FindInChildren<T>(GameObject go, bool includeInactive)
        {
            // Unity returns a component only from an active GameObject unless includeInactive is
            // true, so it finds nothing on an inactive object asked, where this stub still
            // searches that object.
            T found = go.GetComponent<T>();
            if (found != null)
            {
                return found;
            }
            foreach (Transform child in go.m_Transform.m_Children)
            {
                if (includeInactive || child.m_GameObject.m_ActiveSelf)
                {
                    found = FindInChildren<T>(child.m_GameObject, includeInactive);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> result = new List<T>();
            CollectInChildren(this, includeInactive, result);
            return result.ToArray();
        }

        // The object asked is always searched, active or not; includeInactive decides which of
        // its children are.
        static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> result)
        {
            foreach (Component c in go.m_Components)
            {
                if (c is T && IsAlive(c))
                {
                    result.Add((T)(object)c);
                }
            }
            foreach (Transform child in go.m_Transform.m_Children)
            {
                if (includeInactive || child.m_GameObject.m_ActiveSelf)
                {
                    CollectInChildren(child.m_GameObject, includeInactive, result);
                }
            }
        }

        // Calls the method on every script of this object and its active children; with one
        // parameter the method may take it or take nothing.
        public void BroadcastMessage(string methodName, object parameter)
        {
            bool received = false;
            Broadcast(this, methodName, parameter, ref received);
            if (!received)
            {
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
            }
        }

        static void Broadcast(GameObject go, string methodName, object parameter, ref bool received)
        {
            if (!go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (IsAlive(mb) && Messages.SendWithArgument(mb, methodName, parameter))
                {
                    received = true;
                }
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                Broadcast(child.m_GameObject, methodName, parameter, ref received);
            }
        }

        // A name finds any active object with that name; a path with '/' walks down the tree,
        // and a leading '/' makes its first part a root object.
        public static GameObject Find(string name)
        {
            if (name == null)
            {
                return null;
            }
            if (name.IndexOf('/') < 0)
            {
                foreach (GameObject go in EngineLoop.s_GameObjects)
                {
                    if (IsAlive(go) && go.m_Name == name && go.activeInHierarchy && go.IsInScene)
                    {
                        return go;
                    }
                }
                return null;
            }
            bool rootOnly = name.StartsWith("/", StringComparison.Ordinal);
            string[] parts = name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return null;
            }
            foreach (GameObject go in EngineLoop.s_GameObjects)
            {
                if (!IsAlive(go) || go.m_Name != parts[0] || !go.IsInScene)
                {
                    continue;
                }
                if (rootOnly && go.m_Transform.m_Parent != null)
                {
                    continue;
                }
                Transform found = Transform.FindPath(go.m_Transform, parts, 1, true);
                if (found != null)
                {
                    return found.m_GameObject;
                }
            }
            return null;
        }
    }
}
