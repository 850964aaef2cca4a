// Stand-in for Unity's raw JNI access (UnityEngine.AndroidJNI, AndroidJNIHelper, jvalue): handles stand for bridge objects, and calls go to the same C# stand-ins.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SdkStandIns.Android;

namespace UnityEngine
{
#pragma warning disable CS8981 // Unity's name, lower case
    [StructLayout(LayoutKind.Explicit)]
    public struct jvalue
    {
        [FieldOffset(0)] public bool z;
        [FieldOffset(0)] public sbyte b;
        [FieldOffset(0)] public char c;
        [FieldOffset(0)] public short s;
        [FieldOffset(0)] public int i;
        [FieldOffset(0)] public long j;
        [FieldOffset(0)] public float f;
        [FieldOffset(0)] public double d;
        [FieldOffset(0)] public IntPtr l;
    }
#pragma warning restore CS8981

    public static class AndroidJNI
    {
        // Every thread may call the stand-ins; attaching does nothing and reports success.
        public static int AttachCurrentThread()
        {
            return 0;
        }

        public static int DetachCurrentThread()
        {
            return 0;
        }

        // Calls the method named by methodID on the object behind obj; the result is a handle (0 for null).
        public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, jvalue[] args)
        {
            AndroidJavaObject target = JniHandles.Get(obj) as AndroidJavaObject;
            JniHandles.MethodId method = JniHandles.Get(methodID) as JniHandles.MethodId;
            if (target == null)
            {
                throw new AndroidJavaException("java.lang.NullPointerException: CallObjectMethod on an unknown object handle", null);
            }
            if (method == null)
            {
                throw new AndroidJavaException("java.lang.NoSuchMethodError: CallObjectMethod with an unknown method handle", null);
            }
            object[] values = JniHandles.ReadArgs(method.Signature, args);
            object result = JavaDispatch.Invoke(target.m_Type, target.m_Instance, target.m_ClassName, method.Name, values, false, typeof(AndroidJavaObject));
            AndroidJavaObject wrapped = JavaDispatch.Wrap(result);
            return wrapped == null ? IntPtr.Zero : JniHandles.Of(wrapped);
        }
    }

    public static class AndroidJNIHelper
    {
        // The class must have a method of that name; the signature picks the argument types.
        public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature)
        {
            string className = JniHandles.Get(javaClass) as string;
            if (className == null)
            {
                throw new AndroidJavaException("java.lang.NullPointerException: GetMethodID on an unknown class handle", null);
            }
            Type type = JavaDispatch.RequireClass(className);
            bool found = false;
            foreach (System.Reflection.MethodInfo m in type.GetMethods())
            {
                if (m.Name == methodName)
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                throw new AndroidJavaException("java.lang.NoSuchMethodError: no method with name='" + methodName + "' signature='" + signature + "' in class L" + className.Replace('.', '/') + ";", null);
            }
            return JniHandles.Add(new JniHandles.MethodId { ClassName = className, Name = methodName, Signature = signature });
        }

        // Strings become java.lang.String objects, Java objects their handles, primitives their values.
        public static jvalue[] CreateJNIArgArray(object[] args)
        {
            args = args ?? new object[0];
            jvalue[] result = new jvalue[args.Length];
            for (int n = 0; n < args.Length; n++)
            {
                switch (args[n])
                {
                    case null: result[n].l = IntPtr.Zero; break;
                    case bool v: result[n].z = v; break;
                    case sbyte v: result[n].b = v; break;
                    case char v: result[n].c = v; break;
                    case short v: result[n].s = v; break;
                    case int v: result[n].i = v; break;
                    case long v: result[n].j = v; break;
                    case float v: result[n].f = v; break;
                    case double v: result[n].d = v; break;
                    case string v: result[n].l = JniHandles.Of(new AndroidJavaObject("java.lang.String", typeof(JavaLangString), new JavaLangString(v))); break;
                    case AndroidJavaObject v: result[n].l = JniHandles.Of(v); break;
                    case AndroidJavaProxy v: result[n].l = JniHandles.Add(v); break;
                    // Anything else, C# arrays included, throws here, while Unity's helper also
                    // turns C# arrays into Java arrays.
                    default:
                        throw new AndroidJavaException("java.lang.IllegalArgumentException: cannot pass a " + args[n].GetType().Name + " to Java", null);
                }
            }
            return result;
        }
    }
}

namespace SdkStandIns.Android
{
    using UnityEngine;

    // The numbers that stand for bridge objects, classes and method ids in AndroidJNI calls.
    internal static class JniHandles
    {
        internal sealed class MethodId
        {
            internal string ClassName;
            internal string Name;
            internal string Signature;
        }

        static readonly object s_Lock = new object();
        static readonly Dictionary<long, object> s_ByHandle = new Dictionary<long, object>();
        static readonly Dictionary<AndroidJavaObject, long> s_ByObject = new Dictionary<AndroidJavaObject, long>(ReferenceEqualityComparer.Instance);
        static readonly Dictionary<string, long> s_Classes = new Dictionary<string, long>(StringComparer.Ordinal);
        static long s_Next = 0x1000;

        internal static IntPtr Add(object o)
        {
            lock (s_Lock)
            {
                long h = s_Next;
                s_Next += 8;
                s_ByHandle[h] = o;
                return new IntPtr(h);
            }
        }

        internal static IntPtr Of(AndroidJavaObject o)
        {
            return Interned(s_ByObject, o);
        }

        internal static IntPtr ClassOf(string className)
        {
            return Interned(s_Classes, className);
        }

        // The one handle kept for that key, added on first use.
        static IntPtr Interned<T>(Dictionary<T, long> handles, T key)
        {
            lock (s_Lock)
            {
                long h;
                if (!handles.TryGetValue(key, out h))
                {
                    h = Add(key).ToInt64();
                    handles[key] = h;
                }
                return new IntPtr(h);
            }
        }

        internal static object Get(IntPtr handle)
        {
            lock (s_Lock)
            {
                object o;
                return s_ByHandle.TryGetValue(handle.ToInt64(), out o) ? o : null;
            }
        }

        internal static void Clear()
        {
            lock (s_Lock)
            {
                s_ByHandle.Clear();
                s_ByObject.Clear();
                s_Classes.Clear();
            }
        }

        // Reads the jvalues by the JNI signature's parameter types, e.g. "(Ljava/lang/Object;I)V".
        internal static object[] ReadArgs(string signature, jvalue[] args)
        {
            args = args ?? new jvalue[0];
            List<object> values = new List<object>();
            int p = signature != null ? signature.IndexOf('(') + 1 : 0;
            int n = 0;
            while (signature != null && p > 0 && p < signature.Length && signature[p] != ')' && n < args.Length)
            {
                char code = signature[p];
                int end = p;
                while (signature[end] == '[')
                {
                    end++;
                }
                if (signature[end] == 'L')
                {
                    end = signature.IndexOf(';', end);
                }
                bool isObject = signature[p] == 'L' || signature[p] == '[';
                jvalue v = args[n];
                if (isObject)
                {
                    object o = v.l == IntPtr.Zero ? null : Get(v.l);
                    values.Add(o);
                }
                else
                {
                    switch (code)
                    {
                        case 'Z': values.Add(v.z); break;
                        case 'B': values.Add(v.b); break;
                        case 'C': values.Add(v.c); break;
                        case 'S': values.Add(v.s); break;
                        case 'I': values.Add(v.i); break;
                        case 'J': values.Add(v.j); break;
                        case 'F': values.Add(v.f); break;
                        case 'D': values.Add(v.d); break;
                        default:
                            throw new AndroidJavaException("java.lang.IllegalArgumentException: bad JNI signature " + signature, null);
                    }
                }
                p = end + 1;
                n++;
            }
            if (n != args.Length)
            {
                throw new AndroidJavaException("java.lang.IllegalArgumentException: JNI signature " + signature + " does not fit " + args.Length + " arguments", null);
            }
            return values.ToArray();
        }
    }
}
