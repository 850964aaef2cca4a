// Stand-in for the Java library classes the player builds through the bridge (java.lang.String, Throwable, StackTraceElement, java.util.HashMap).
using System.Collections.Generic;
using UnityEngine;

namespace SdkStandIns.Android
{
    /// <summary>
    /// Plain C# objects stand in for Java instances, each named by its JavaClass attribute.
    /// HashMapStandIn unwraps Java strings through JavaLangString.Plain, so equal texts share one
    /// key.
    /// </summary>
    [JavaClass("java.lang.String")]
    public class JavaLangString
    {
        public readonly string Value;

        public JavaLangString(string value)
        {
            Value = value;
        }

        public string toString()
        {
            return Value;
        }

        public override string ToString()
        {
            return Value;
        }

        // A Java string as a C# string; other values as they are.
        public static object Plain(object value)
        {
            JavaLangString s = value as JavaLangString;
            return s != null ? s.Value : value;
        }
    }

    // A primitive that a proxy returned, as Java boxes it.
    [JavaClass("java.lang.Object")]
    public class JavaBoxedValue
    {
        public readonly object Value;

        public JavaBoxedValue(object value)
        {
            Value = value;
        }

        public string toString()
        {
            return Value == null ? "null" : Value.ToString();
        }

        public override string ToString()
        {
            return toString();
        }
    }

    [JavaClass("java.lang.Throwable")]
    public class JavaLangThrowable
    {
        public readonly string Message;
        public StackTraceElementStandIn[] StackTrace = new StackTraceElementStandIn[0];

        public JavaLangThrowable(string message)
        {
            Message = message;
        }

        public void setStackTrace(StackTraceElementStandIn[] stackTrace)
        {
            StackTrace = stackTrace ?? new StackTraceElementStandIn[0];
        }

        public override string ToString()
        {
            return "java.lang.Throwable: " + Message;
        }
    }

    [JavaClass("java.lang.StackTraceElement")]
    public class StackTraceElementStandIn
    {
        public readonly string ClassName;
        public readonly string MethodName;
        public readonly string FileName;
        public readonly int LineNumber;

        public StackTraceElementStandIn(string className, string methodName, string fileName, int lineNumber)
        {
            ClassName = className;
            MethodName = methodName;
            FileName = fileName;
            LineNumber = lineNumber;
        }

        public override string ToString()
        {
            return ClassName + "." + MethodName + "(" + (FileName ?? "Unknown Source") + (LineNumber >= 0 ? ":" + LineNumber : string.Empty) + ")";
        }
    }

    [JavaClass("java.util.HashMap")]
    public class HashMapStandIn
    {
        // Keys and values as C# objects (Java strings as C# strings).
        public readonly Dictionary<object, object> Entries = new Dictionary<object, object>();

        public HashMapStandIn()
        {
        }

        public object put(object key, object value)
        {
            key = JavaLangString.Plain(key);
            value = JavaLangString.Plain(value);
            if (key == null)
            {
                throw new AndroidJavaException("java.lang.NullPointerException: null key (not supported by this stand-in)", null);
            }
            object old;
            Entries.TryGetValue(key, out old);
            Entries[key] = value;
            return old;
        }

        public int size()
        {
            return Entries.Count;
        }

        public Dictionary<string, string> ToStringDictionary()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            foreach (KeyValuePair<object, object> kv in Entries)
            {
                d[kv.Key.ToString()] = kv.Value == null ? null : kv.Value.ToString();
            }
            return d;
        }
    }
}
