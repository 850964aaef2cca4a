// Stand-in for the device's Java side: how bridge calls reach the C# stand-in classes (by name, with the Java rules on argument and return types).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace SdkStandIns.Android
{
    internal static class JavaDispatch
    {
        internal static Type RequireClass(string javaClassName)
        {
            if (string.IsNullOrEmpty(javaClassName))
            {
                throw new AndroidJavaException("java.lang.NullPointerException: class name is empty", null);
            }
            Type t = JavaClassRegistry.Find(javaClassName);
            if (t == null)
            {
                throw new AndroidJavaException("java.lang.ClassNotFoundException: " + JavaClassRegistry.Normalize(javaClassName), null);
            }
            return t;
        }

        // Unity passes a lone null argument as a null array; it means one null argument.
        internal static object[] FixArgs(object[] args)
        {
            return args ?? new object[] { null };
        }

        internal static object Construct(Type type, string className, object[] args)
        {
            if (type.IsAbstract || type.IsInterface)
            {
                throw new AndroidJavaException("java.lang.InstantiationException: " + className, null);
            }
            foreach (ConstructorInfo c in type.GetConstructors(BindingFlags.Public | BindingFlags.Instance))
            {
                object[] converted;
                if (TryConvertArgs(c.GetParameters(), args, out converted))
                {
                    return Run(() => c.Invoke(converted));
                }
            }
            throw new AndroidJavaException("java.lang.NoSuchMethodError: no constructor with signature '" + Signature(args, null) + "' in class L" + className.Replace('.', '/') + ";", null);
        }

        // expectedReturn: null for a call whose result is dropped (Call, CallStatic), else the T of Call<T>.
        internal static object Invoke(Type type, object target, string className, string methodName, object[] args, bool isStatic, Type expectedReturn)
        {
            if (string.IsNullOrEmpty(methodName))
            {
                throw new AndroidJavaException("java.lang.NullPointerException: method name is empty", null);
            }
            if (!isStatic && target == null)
            {
                throw new AndroidJavaException("java.lang.NoSuchMethodError: no non-static method with name='" + methodName + "' signature='" + Signature(args, expectedReturn)
                    + "' in class L" + className.Replace('.', '/') + "; (called on the class, not on an object)", null);
            }
            BindingFlags flags = BindingFlags.Public | BindingFlags.FlattenHierarchy | (isStatic ? BindingFlags.Static : BindingFlags.Instance);
            foreach (MethodInfo m in type.GetMethods(flags))
            {
                if (m.Name != methodName || m.IsGenericMethodDefinition || !ReturnFits(m.ReturnType, expectedReturn))
                {
                    continue;
                }
                object[] converted;
                if (TryConvertArgs(m.GetParameters(), args, out converted))
                {
                    object result = Run(() => m.Invoke(isStatic ? null : target, converted));
                    return result;
                }
            }
            throw new AndroidJavaException("java.lang.NoSuchMethodError: no " + (isStatic ? "static" : "non-static") + " method with name='" + methodName
                + "' signature='" + Signature(args, expectedReturn) + "' in class L" + className.Replace('.', '/') + ";", null);
        }

        internal static object GetField(Type type, object target, string className, string fieldName, bool isStatic, Type expected)
        {
            MemberInfo member = FindField(type, target, className, fieldName, isStatic);
            Type memberType = member is FieldInfo ? ((FieldInfo)member).FieldType : ((PropertyInfo)member).PropertyType;
            if (!ReturnFits(memberType, expected))
            {
                throw new AndroidJavaException("java.lang.NoSuchFieldError: no field '" + fieldName + "' of type " + TypeCode(expected) + " in class L" + className.Replace('.', '/') + ";", null);
            }
            FieldInfo f = member as FieldInfo;
            if (f != null)
            {
                return f.GetValue(isStatic ? null : target);
            }
            PropertyInfo p = (PropertyInfo)member;
            return Run(() => p.GetValue(isStatic ? null : target, null));
        }

        static MemberInfo FindField(Type type, object target, string className, string fieldName, bool isStatic)
        {
            if (!isStatic && target == null)
            {
                throw new AndroidJavaException("java.lang.NoSuchFieldError: no non-static field '" + fieldName + "' in class L" + className.Replace('.', '/') + "; (read on the class, not on an object)", null);
            }
            BindingFlags flags = BindingFlags.Public | BindingFlags.FlattenHierarchy | (isStatic ? BindingFlags.Static : BindingFlags.Instance);
            FieldInfo f = type.GetField(fieldName ?? string.Empty, flags);
            if (f != null)
            {
                return f;
            }
            // When no public field has the name, a public property without index parameters is
            // read in its place, which runs its getter; JNI field lookup on a real Java class
            // finds only fields and never calls a method.
            PropertyInfo p = type.GetProperty(fieldName ?? string.Empty, flags);
            if (p != null && p.GetIndexParameters().Length == 0)
            {
                return p;
            }
            throw new AndroidJavaException("java.lang.NoSuchFieldError: no " + (isStatic ? "static" : "non-static") + " field '" + fieldName + "' in class L" + className.Replace('.', '/') + ";", null);
        }

        // Object results fit any reference type (and void, read as null); others must match exactly.
        static bool ReturnFits(Type actual, Type expected)
        {
            if (expected == null)
            {
                return true;
            }
            if (expected == typeof(AndroidJavaObject) || expected == typeof(object))
            {
                return actual == typeof(void) || !actual.IsValueType;
            }
            return actual == expected;
        }

        static bool TryConvertArgs(ParameterInfo[] ps, object[] args, out object[] converted)
        {
            converted = null;
            if (ps.Length != args.Length)
            {
                return false;
            }
            object[] result = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                if (!TryConvertArg(args[i], ps[i].ParameterType, out result[i]))
                {
                    return false;
                }
            }
            converted = result;
            return true;
        }

        // Primitives must match exactly (as a JNI signature does); Java objects are handed to the
        // stand-in as its own object unless the parameter asks for the AndroidJavaObject.
        internal static bool TryConvertArg(object arg, Type p, out object value)
        {
            value = null;
            if (arg == null)
            {
                return !p.IsValueType || Nullable.GetUnderlyingType(p) != null;
            }
            AndroidJavaObject jo = arg as AndroidJavaObject;
            if (jo != null)
            {
                if (p == typeof(object))
                {
                    value = jo.m_Instance ?? (object)jo;
                    return true;
                }
                if (p.IsInstanceOfType(jo))
                {
                    value = jo;
                    return true;
                }
                if (jo.m_Instance != null && p.IsInstanceOfType(jo.m_Instance))
                {
                    value = jo.m_Instance;
                    return true;
                }
                if (p == typeof(string) && jo.m_Instance is JavaLangString)
                {
                    value = ((JavaLangString)jo.m_Instance).Value;
                    return true;
                }
                return false;
            }
            Array array = arg as Array;
            if (array != null && p.IsArray && !p.GetElementType().IsValueType && typeof(AndroidJavaObject).IsAssignableFrom(arg.GetType().GetElementType())
                && !typeof(AndroidJavaObject).IsAssignableFrom(p.GetElementType()))
            {
                Type element = p.GetElementType();
                Array copy = Array.CreateInstance(element, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object item;
                    if (!TryConvertArg(array.GetValue(i), element, out item))
                    {
                        return false;
                    }
                    copy.SetValue(item, i);
                }
                value = copy;
                return true;
            }
            if (p.IsValueType)
            {
                Type under = Nullable.GetUnderlyingType(p) ?? p;
                if (arg.GetType() == under)
                {
                    value = arg;
                    return true;
                }
                return false;
            }
            if (p.IsInstanceOfType(arg))
            {
                value = arg;
                return true;
            }
            return false;
        }

        // Wraps a stand-in's result as Java hands it back: objects become AndroidJavaObjects.
        internal static AndroidJavaObject Wrap(object value)
        {
            if (value == null)
            {
                return null;
            }
            AndroidJavaObject jo = value as AndroidJavaObject;
            if (jo != null)
            {
                return jo;
            }
            string s = value as string;
            if (s != null)
            {
                value = new JavaLangString(s);
            }
            else if (value.GetType().IsPrimitive)
            {
                throw new AndroidJavaException("java.lang.ClassCastException: a " + value.GetType().Name + " result cannot be read as an object", null);
            }
            return new AndroidJavaObject(JavaClassRegistry.JavaNameOf(value.GetType()), value.GetType(), value);
        }

        internal static T ConvertResult<T>(object value, string what)
        {
            if (typeof(T) == typeof(AndroidJavaObject))
            {
                return (T)(object)Wrap(value);
            }
            if (value == null)
            {
                return default(T);
            }
            if (value is T)
            {
                return (T)value;
            }
            if (typeof(T) == typeof(string) && value is JavaLangString)
            {
                return (T)(object)((JavaLangString)value).Value;
            }
            throw new AndroidJavaException("java.lang.ClassCastException: " + what + " gave a " + value.GetType().Name + ", read as " + typeof(T).Name, null);
        }

        static object Run(Func<object> call)
        {
            try
            {
                return call();
            }
            catch (TargetInvocationException e)
            {
                Exception inner = e.InnerException ?? e;
                if (inner is AndroidJavaException)
                {
                    throw inner;
                }
                throw new AndroidJavaException("java.lang.RuntimeException: " + inner.GetType().Name + ": " + inner.Message, inner.StackTrace, inner);
            }
        }

        internal static string Signature(object[] args, Type returnType)
        {
            StringBuilder sb = new StringBuilder("(");
            if (args != null)
            {
                foreach (object a in args)
                {
                    sb.Append(a == null ? "Ljava/lang/Object;" : TypeCode(a));
                }
            }
            sb.Append(')');
            sb.Append(returnType == null ? "V" : TypeCode(returnType));
            return sb.ToString();
        }

        static string TypeCode(object a)
        {
            AndroidJavaObject jo = a as AndroidJavaObject;
            if (jo != null)
            {
                return "L" + jo.m_ClassName.Replace('.', '/') + ";";
            }
            AndroidJavaProxy proxy = a as AndroidJavaProxy;
            if (proxy != null)
            {
                return "L" + proxy.m_InterfaceName.Replace('.', '/') + ";";
            }
            Array array = a as Array;
            if (array != null)
            {
                return "[" + TypeCode(a.GetType().GetElementType());
            }
            return TypeCode(a.GetType());
        }

        static string TypeCode(Type t)
        {
            if (t == null || t == typeof(void))
            {
                return "V";
            }
            if (t == typeof(bool))
            {
                return "Z";
            }
            if (t == typeof(sbyte) || t == typeof(byte))
            {
                return "B";
            }
            if (t == typeof(char))
            {
                return "C";
            }
            if (t == typeof(short))
            {
                return "S";
            }
            if (t == typeof(int))
            {
                return "I";
            }
            if (t == typeof(long))
            {
                return "J";
            }
            if (t == typeof(float))
            {
                return "F";
            }
            if (t == typeof(double))
            {
                return "D";
            }
            if (t == typeof(string))
            {
                return "Ljava/lang/String;";
            }
            if (t.IsArray)
            {
                return "[" + TypeCode(t.GetElementType());
            }
            return "Ljava/lang/Object;";
        }
    }
}
