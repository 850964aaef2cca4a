// Stand-in for the Unity engine (UnityEngine): Instantiate, copying objects and GameObject trees.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    // Scripts are copied the way the engine serializes them: public fields and [SerializeField]
    // fields of serializable types, with a deep copy of arrays, lists and [Serializable] classes.
    // Engine components (declared in this assembly) copy every field (arrays are copied too). References to objects inside
    // the copied tree point to their copies.
    internal static class Cloning
    {
        const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        const int MaxDepth = 10;

        internal static Object Instantiate(Object original, Transform parent)
        {
            if ((object)original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject go = original as GameObject;
            Component component = original as Component;
            if (go == null && component != null)
            {
                go = component.gameObject;
            }
            if (go == null)
            {
                Object copy = original.CloneAsset();
                copy.m_Name = original.name + "(Clone)";
                ScriptableObject so = copy as ScriptableObject;
                if (so != null)
                {
                    ScriptableObject.Initialize(so);
                }
                return copy;
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceComparer.Instance);
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject clone;
            EngineLoop.SuspendLifecycle();
            try
            {
                clone = CloneTree(go, map, pairs);
                clone.m_Name = go.m_Name + "(Clone)";
                foreach (KeyValuePair<Component, Component> pair in pairs)
                {
                    CopyFields(pair.Key, pair.Value, map);
                    pair.Value.OnClonedInternal();
                }
                if (parent != null)
                {
                    clone.transform.SetParentRaw(parent);
                }
            }
            finally
            {
                EngineLoop.ResumeLifecycle();
            }
            if (clone.activeInHierarchy && clone.IsInScene && !EngineLoop.LifecycleSuspended)
            {
                EngineLoop.PropagateActivation(clone, true);
            }
            if (parent != null)
            {
                EngineLoop.NotifyChildrenChanged(parent);
            }
            if (component != null)
            {
                Object mapped;
                return map.TryGetValue(component, out mapped) ? mapped : null;
            }
            return clone;
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject copy = new GameObject(source.m_Name);
            copy.m_ActiveSelf = source.m_ActiveSelf;
            copy.m_Tag = source.m_Tag;
            copy.layer = source.layer;
            copy.hideFlags = source.hideFlags;
            map[source] = copy;

            Transform st = source.transform;
            Transform ct = copy.transform;
            ct.m_LocalPosition = st.m_LocalPosition;
            ct.m_LocalRotation = st.m_LocalRotation;
            ct.m_LocalScale = st.m_LocalScale;
            map[st] = ct;

            foreach (Component c in source.m_Components)
            {
                if (c is Transform || c.m_Destroyed)
                {
                    continue;
                }
                Component cc = copy.CreateComponent(c.GetType());
                Behaviour b = c as Behaviour;
                if (b != null)
                {
                    ((Behaviour)cc).m_Enabled = b.m_Enabled;
                }
                cc.hideFlags = c.hideFlags;
                map[c] = cc;
                pairs.Add(new KeyValuePair<Component, Component>(c, cc));
            }
            foreach (Transform child in st.m_Children)
            {
                if (child.m_GameObject.m_Destroyed)
                {
                    continue;
                }
                GameObject childCopy = CloneTree(child.m_GameObject, map, pairs);
                childCopy.transform.SetParentRaw(ct);
            }
            return copy;
        }

        static bool IsEngineBase(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(ScriptableObject) || t == typeof(object);
        }

        static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            for (Type t = source.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(FieldFlags))
                {
                    if (f.IsLiteral || f.IsInitOnly)
                    {
                        continue;
                    }
                    if (engineType)
                    {
                        f.SetValue(target, CopyShallow(f.GetValue(source), map));
                    }
                    else if (IsSerialized(f))
                    {
                        f.SetValue(target, CopyValue(f.GetValue(source), map, 0));
                    }
                }
            }
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsDefined(typeof(NonSerializedAttribute), false))
            {
                return false;
            }
            if (!f.IsPublic && f.GetCustomAttribute(typeof(SerializeField)) == null)
            {
                return false;
            }
            return IsSerializableType(f.FieldType, 0);
        }

        static bool IsSerializableType(Type t, int depth)
        {
            if (depth > 2)
            {
                return false;
            }
            if (t.IsPrimitive || t.IsEnum || t == typeof(string))
            {
                return true;
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                Type e = t.GetElementType();
                return t.GetArrayRank() == 1 && !e.IsArray && !IsList(e) && IsSerializableType(e, depth + 1);
            }
            if (IsList(t))
            {
                Type e = t.GetGenericArguments()[0];
                return !e.IsArray && !IsList(e) && IsSerializableType(e, depth + 1);
            }
            if (t.Assembly == typeof(Object).Assembly)
            {
                return t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
            }
            return IsCustomSerializable(t);
        }

        static bool IsList(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        static bool IsCustomSerializable(Type t)
        {
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsGenericType && !t.IsPointer
                && !typeof(Delegate).IsAssignableFrom(t)
                && (t.Namespace == null || !t.Namespace.StartsWith("System", StringComparison.Ordinal));
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            // A null array, list or [Serializable] class field stays null in the copy here.
            // Unity's serializer puts an empty array or list, or a new instance, in its place.
            if (value == null)
            {
                return null;
            }
            Object o = value as Object;
            if ((object)o != null)
            {
                return Remap(o, map);
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string)
            {
                return value;
            }
            Array array = value as Array;
            if (array != null)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                }
                return copy;
            }
            if (IsList(t))
            {
                IList list = (IList)value;
                IList copy = (IList)Activator.CreateInstance(t, list.Count);
                foreach (object item in list)
                {
                    copy.Add(CopyValue(item, map, depth + 1));
                }
                return copy;
            }
            if (t.Assembly == typeof(Object).Assembly && t.IsValueType)
            {
                return value;
            }
            if (!IsCustomSerializable(t) || depth >= MaxDepth)
            {
                return t.IsValueType ? value : null;
            }
            // The copy takes the runtime type of the value, so an instance of a derived class
            // stays derived. Unity's serializer, without SerializeReference, copies a plain
            // [Serializable] class field as its declared type.
            object result = t.IsValueType ? value : CreateInstance(t);
            for (Type bt = t; bt != null && bt != typeof(object) && bt != typeof(ValueType); bt = bt.BaseType)
            {
                foreach (FieldInfo f in bt.GetFields(FieldFlags))
                {
                    if (!f.IsLiteral && !f.IsInitOnly && IsSerialized(f))
                    {
                        f.SetValue(result, CopyValue(f.GetValue(value), map, depth + 1));
                    }
                }
            }
            return result;
        }

        static object CreateInstance(Type t)
        {
            try
            {
                return Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(t);
            }
        }

        static object CopyShallow(object value, Dictionary<Object, Object> map)
        {
            Object o = value as Object;
            if ((object)o != null)
            {
                return Remap(o, map);
            }
            Array array = value as Array;
            if (array != null)
            {
                Array copy = (Array)array.Clone();
                if (typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
                {
                    for (int i = 0; i < copy.Length; i++)
                    {
                        copy.SetValue(Remap((Object)copy.GetValue(i), map), i);
                    }
                }
                return copy;
            }
            return value;
        }

        static Object Remap(Object o, Dictionary<Object, Object> map)
        {
            Object mapped;
            if ((object)o != null && map.TryGetValue(o, out mapped))
            {
                return mapped;
            }
            return o;
        }

        sealed class ReferenceComparer : IEqualityComparer<Object>
        {
            internal static readonly ReferenceComparer Instance = new ReferenceComparer();

            public bool Equals(Object x, Object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(Object obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
