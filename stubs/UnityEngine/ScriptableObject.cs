// Stand-in for the Unity engine (UnityEngine): ScriptableObject, data objects that live outside the scene tree.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("Instance of " + (type == null ? "null" : type.Name) + " couldn't be created.");
                return null;
            }
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            Initialize(so);
            return so;
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        // Registers a new instance and sends it Awake and OnEnable.
        internal static void Initialize(ScriptableObject so)
        {
            EngineLoop.Register(so);
            Messages.Send(so, "Awake");
            if (!so.m_Destroyed)
            {
                Messages.Send(so, "OnEnable");
            }
        }
    }
}
