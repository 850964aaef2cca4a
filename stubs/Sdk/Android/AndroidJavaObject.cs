// Stand-in for Unity's Android Java bridge (UnityEngine.AndroidJavaObject, AndroidJavaClass, AndroidJavaException): calls go by Java class and member name to C# stand-ins.
using System;
using SdkStandIns.Android;

namespace UnityEngine
{
    // What the bridge throws when the Java side does: unknown class, method or field, or a Java exception.
    public sealed class AndroidJavaException : Exception
    {
        readonly string m_JavaStackTrace;

        public AndroidJavaException(string message, string javaStackTrace) : base(message)
        {
            m_JavaStackTrace = javaStackTrace;
        }

        public AndroidJavaException(string message, string javaStackTrace, Exception inner) : base(message, inner)
        {
            m_JavaStackTrace = javaStackTrace;
        }

        public override string StackTrace
        {
            get { return string.IsNullOrEmpty(m_JavaStackTrace) ? base.StackTrace : m_JavaStackTrace + Environment.NewLine + base.StackTrace; }
        }
    }

    // A reference to a Java object: here, to an object of the class's C# stand-in (see JavaClassRegistry).
    public class AndroidJavaObject : IDisposable
    {
        internal string m_ClassName;
        internal Type m_Type;
        internal object m_Instance;
        internal bool m_Disposed;

        // new ClassName(args): the stand-in's public constructor that takes these arguments.
        public AndroidJavaObject(string className, params object[] args)
        {
            m_ClassName = JavaClassRegistry.Normalize(className);
            m_Type = JavaDispatch.RequireClass(m_ClassName);
            args = JavaDispatch.FixArgs(args);
            try
            {
                m_Instance = JavaDispatch.Construct(m_Type, m_ClassName, args);
            }
            catch (AndroidJavaException e)
            {
                if (!IsSpreadArray(args) || !e.Message.StartsWith("java.lang.NoSuchMethodError", StringComparison.Ordinal))
                {
                    throw;
                }
                m_Instance = JavaDispatch.Construct(m_Type, m_ClassName, new object[] { args });
            }
        }

        // A reference to an existing stand-in object, as a Java method returns it.
        internal AndroidJavaObject(string className, Type type, object instance)
        {
            m_ClassName = className;
            m_Type = type;
            m_Instance = instance;
        }

        internal AndroidJavaObject()
        {
        }

        // For tests: the C# stand-in object behind this reference (null for a class).
        public object StandIn
        {
            get { return m_Instance; }
        }

        public string JavaClassName
        {
            get { return m_ClassName; }
        }

        public void Dispose()
        {
            m_Disposed = true;
        }

        public void Call(string methodName, params object[] args)
        {
            Invoke(methodName, args, false, null);
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            object result = Invoke(methodName, args, false, typeof(ReturnType));
            return JavaDispatch.ConvertResult<ReturnType>(result, m_ClassName + "." + methodName);
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Invoke(methodName, args, true, null);
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            object result = Invoke(methodName, args, true, typeof(ReturnType));
            return JavaDispatch.ConvertResult<ReturnType>(result, m_ClassName + "." + methodName);
        }

        public FieldType Get<FieldType>(string fieldName)
        {
            return GetField<FieldType>(fieldName, false);
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            return GetField<FieldType>(fieldName, true);
        }

        FieldType GetField<FieldType>(string fieldName, bool isStatic)
        {
            CheckAlive();
            object value = JavaDispatch.GetField(m_Type, isStatic ? null : m_Instance, m_ClassName, fieldName, isStatic, typeof(FieldType));
            return JavaDispatch.ConvertResult<FieldType>(value, m_ClassName + "." + fieldName);
        }

        // A handle for AndroidJNI calls; the same object always gives the same handle.
        public IntPtr GetRawObject()
        {
            CheckAlive();
            return JniHandles.Of(this);
        }

        public IntPtr GetRawClass()
        {
            CheckAlive();
            return JniHandles.ClassOf(m_ClassName);
        }

        public override string ToString()
        {
            return m_Instance != null ? m_Instance.ToString() : m_ClassName;
        }

        object Invoke(string methodName, object[] args, bool isStatic, Type returnType)
        {
            CheckAlive();
            args = JavaDispatch.FixArgs(args);
            try
            {
                return JavaDispatch.Invoke(m_Type, m_Instance, m_ClassName, methodName, args, isStatic, returnType);
            }
            catch (AndroidJavaException e)
            {
                // A typed array (string[]...) given as the params array spreads into several
                // arguments; Java reads it as one array argument when the method takes varargs.
                if (!IsSpreadArray(args) || !e.Message.StartsWith("java.lang.NoSuchMethodError", StringComparison.Ordinal))
                {
                    throw;
                }
                return JavaDispatch.Invoke(m_Type, m_Instance, m_ClassName, methodName, new object[] { args }, isStatic, returnType);
            }
        }

        static bool IsSpreadArray(object[] args)
        {
            return args != null && args.GetType() != typeof(object[]);
        }

        void CheckAlive()
        {
            if (m_Disposed)
            {
                throw new AndroidJavaException("java.lang.NullPointerException: the reference to " + m_ClassName + " was disposed", null);
            }
        }
    }

    // A Java class: static members only (CallStatic, GetStatic, SetStatic).
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
            m_ClassName = JavaClassRegistry.Normalize(className);
            m_Type = JavaDispatch.RequireClass(m_ClassName);
        }
    }
}
