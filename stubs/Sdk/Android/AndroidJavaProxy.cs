// Stand-in for Unity's Android Java bridge (UnityEngine.AndroidJavaProxy): a C# object that implements a Java interface; stand-ins call it back by method name.
using System;
using System.Reflection;
using SdkStandIns.Android;

namespace UnityEngine
{
    public class AndroidJavaProxy
    {
        public readonly AndroidJavaClass javaInterface;
        internal readonly string m_InterfaceName;

        // The interface must be a Java class the bridge knows, as on the device.
        public AndroidJavaProxy(string javaInterface) : this(new AndroidJavaClass(javaInterface))
        {
        }

        public AndroidJavaProxy(AndroidJavaClass javaInterface)
        {
            if (javaInterface == null)
            {
                throw new AndroidJavaException("java.lang.NullPointerException: proxy interface is null", null);
            }
            this.javaInterface = javaInterface;
            m_InterfaceName = javaInterface.m_ClassName;
        }

        // Java calls an interface method: the C# method of that name whose parameters take the arguments.
        public virtual AndroidJavaObject Invoke(string methodName, object[] args)
        {
            object result = InvokeMethod(methodName, args);
            if (result != null && result.GetType().IsPrimitive)
            {
                // A primitive result comes back as a plain java.lang.Object here, where Unity
                // boxes it as the matching Java wrapper class, such as java.lang.Integer for an
                // int.
                return new AndroidJavaObject("java.lang.Object", typeof(JavaBoxedValue), new JavaBoxedValue(result));
            }
            return JavaDispatch.Wrap(result);
        }

        public virtual AndroidJavaObject Invoke(string methodName, AndroidJavaObject[] javaArgs)
        {
            return Invoke(methodName, (object[])javaArgs);
        }

        // The C# result as it is; used by the stand-ins that call back.
        internal object InvokeMethod(string methodName, object[] args)
        {
            args = args ?? new object[0];
            for (Type t = GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != methodName || m.IsAbstract || m.ContainsGenericParameters)
                    {
                        continue;
                    }
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length != args.Length)
                    {
                        continue;
                    }
                    object[] converted = new object[args.Length];
                    bool fits = true;
                    for (int i = 0; i < args.Length && fits; i++)
                    {
                        fits = JavaDispatch.TryConvertArg(args[i], ps[i].ParameterType, out converted[i]);
                    }
                    if (!fits)
                    {
                        continue;
                    }
                    try
                    {
                        return m.Invoke(this, converted);
                    }
                    catch (TargetInvocationException e)
                    {
                        throw e.InnerException ?? e;
                    }
                }
            }
            throw new AndroidJavaException("java.lang.NoSuchMethodError: the proxy for " + m_InterfaceName + " has no method " + methodName + JavaDispatch.Signature(args, null), null);
        }

        public virtual bool equals(AndroidJavaObject obj)
        {
            return obj != null && ReferenceEquals(obj.m_Instance, this);
        }

        public virtual int hashCode()
        {
            return GetHashCode();
        }

        public virtual string toString()
        {
            return ToString() + " <C# proxy java object>";
        }
    }
}
