// Stand-in for the device's Java side: the table of Java classes the bridge knows, each mapped to one C# stand-in class.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace SdkStandIns.Android
{
    // Put on a C# class to make it the stand-in of a Java class (or interface) of that name.
    // The bridge maps, by exact name:
    //   new AndroidJavaObject(name, args)  -> a public constructor taking those arguments
    //   Call / Call<T>                     -> a public instance method
    //   CallStatic / CallStatic<T>         -> a public static method
    //   Get<T> / Set / GetStatic / SetStatic -> a public field or property (instance or static)
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true, Inherited = false)]
    public sealed class JavaClassAttribute : Attribute
    {
        public JavaClassAttribute(string javaClassName)
        {
            Name = javaClassName;
        }

        public string Name { get; private set; }
    }

    public static class JavaClassRegistry
    {
        static readonly object s_Lock = new object();
        static Dictionary<string, Type> s_Classes;

        // Java names may be written with '.' or '/', and nested classes with '$'.
        public static string Normalize(string javaClassName)
        {
            return javaClassName == null ? null : javaClassName.Trim().Replace('/', '.');
        }

        // Adds or replaces the stand-in of a Java class; a null type removes it.
        public static void Register(string javaClassName, Type standIn)
        {
            lock (s_Lock)
            {
                EnsureScanned();
                string name = Normalize(javaClassName);
                if (standIn == null)
                {
                    s_Classes.Remove(name);
                }
                else
                {
                    s_Classes[name] = standIn;
                }
            }
        }

        // The stand-in type of a Java class, or null when the class is unknown.
        public static Type Find(string javaClassName)
        {
            lock (s_Lock)
            {
                EnsureScanned();
                Type t;
                return s_Classes.TryGetValue(Normalize(javaClassName) ?? string.Empty, out t) ? t : null;
            }
        }

        public static string[] Names
        {
            get
            {
                lock (s_Lock)
                {
                    EnsureScanned();
                    string[] names = new string[s_Classes.Count];
                    s_Classes.Keys.CopyTo(names, 0);
                    Array.Sort(names, StringComparer.Ordinal);
                    return names;
                }
            }
        }

        // The Java name a stand-in object reports: its class's first [JavaClass] name.
        public static string JavaNameOf(Type type)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (JavaClassAttribute a in t.GetCustomAttributes(typeof(JavaClassAttribute), false))
                {
                    return Normalize(a.Name);
                }
            }
            return type.FullName;
        }

        // For tests: every stand-in back to its first state (each registered type's static
        // ResetStandIn(), if it has one) and pending replies dropped. Registrations stay; a test
        // that replaced a stand-in puts the original back with Register.
        public static void ResetAll()
        {
            List<Type> types;
            lock (s_Lock)
            {
                EnsureScanned();
                types = new List<Type>(new HashSet<Type>(s_Classes.Values));
            }
            foreach (Type t in types)
            {
                MethodInfo reset = t.GetMethod("ResetStandIn", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, Type.EmptyTypes, null);
                if (reset != null)
                {
                    reset.Invoke(null, null);
                }
            }
            MainThreadQueue.Clear();
            JniHandles.Clear();
        }

        static void EnsureScanned()
        {
            if (s_Classes == null)
            {
                s_Classes = new Dictionary<string, Type>(StringComparer.Ordinal);
                Scan(typeof(JavaClassRegistry).Assembly);
            }
        }

        static void Scan(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types;
            }
            foreach (Type t in types)
            {
                if (t == null)
                {
                    continue;
                }
                foreach (JavaClassAttribute a in t.GetCustomAttributes(typeof(JavaClassAttribute), false))
                {
                    s_Classes[Normalize(a.Name)] = t;
                }
            }
        }
    }
}
