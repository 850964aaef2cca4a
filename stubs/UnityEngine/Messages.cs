// Stand-in for the Unity engine (UnityEngine): finding and calling script messages (Awake, Update...) by name.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly Dictionary<string, MethodInfo> s_Cache = new Dictionary<string, MethodInfo>();

        // The most derived instance method of that name with exactly these parameter types, public or not.
        internal static MethodInfo Find(Type type, string name, params Type[] parameters)
        {
            string key = type.AssemblyQualifiedName + "|" + name + "|" + parameters.Length + (parameters.Length > 0 ? parameters[0].FullName : "");
            MethodInfo found;
            if (s_Cache.TryGetValue(key, out found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, Flags, null, parameters, null);
                if (m != null && !m.IsAbstract && !m.ContainsGenericParameters)
                {
                    found = m;
                    break;
                }
            }
            s_Cache[key] = found;
            return found;
        }

        // Calls a parameterless message; false when the object has none.
        internal static bool Send(Object target, string name)
        {
            MethodInfo m = Find(target.GetType(), name, Type.EmptyTypes);
            if (m == null)
            {
                return false;
            }
            Invoke(target, m, null);
            return true;
        }

        internal static bool Send(Object target, string name, bool argument)
        {
            MethodInfo m = Find(target.GetType(), name, typeof(bool));
            if (m == null)
            {
                return false;
            }
            Invoke(target, m, new object[] { argument });
            return true;
        }

        // A method taking one parameter of the argument's type, else one taking nothing.
        internal static bool SendWithArgument(Object target, string name, object argument)
        {
            for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Flags))
                {
                    if (m.Name != name || m.IsAbstract || m.ContainsGenericParameters)
                    {
                        continue;
                    }
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 1 && (argument == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(argument)))
                    {
                        Invoke(target, m, new[] { argument });
                        return true;
                    }
                }
            }
            return Send(target, name);
        }

        // Exceptions thrown by scripts are logged and do not stop the frame.
        internal static object Invoke(Object target, MethodInfo m, object[] arguments)
        {
            try
            {
                return m.Invoke(target, arguments);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal static Action Bind(Object target, string name)
        {
            MethodInfo m = Find(target.GetType(), name, Type.EmptyTypes);
            if (m == null)
            {
                return null;
            }
            if (m.ReturnType != typeof(void))
            {
                return () => m.Invoke(target, null);
            }
            return (Action)Delegate.CreateDelegate(typeof(Action), target, m);
        }

        internal static void Call(Object target, Action action)
        {
            try
            {
                action();
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
