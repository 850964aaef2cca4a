// Stand-in for the Unity engine (UnityEngine): Transform, position, rotation and scale in a parent-child tree.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        internal Vector3 m_LocalPosition = Vector3.zero;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;

        internal Transform()
        {
        }

        public Vector3 localPosition
        {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_LocalRotation; }
            set { m_LocalRotation = Quaternion.Normalize(value); }
        }

        public Vector3 localScale
        {
            get { return m_LocalScale; }
            set { m_LocalScale = value; }
        }

        public Vector3 position
        {
            get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
            set { m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        public Vector3 localEulerAngles
        {
            get { return m_LocalRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        // The product of the scales up the tree; exact while no rotated parent scales unevenly.
        public Vector3 lossyScale
        {
            get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
                return m_Parent == null ? local : m_Parent.localToWorldMatrix * local;
            }
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 p = m_LocalRotation * Vector3.Scale(m_LocalScale, position) + m_LocalPosition;
            return m_Parent == null ? p : m_Parent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 p = m_Parent == null ? position : m_Parent.InverseTransformPoint(position);
            return DivideScale(Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition), m_LocalScale);
        }

        public Vector3 InverseTransformDirection(Vector3 direction)
        {
            return Quaternion.Inverse(rotation) * direction;
        }

        static Vector3 DivideScale(Vector3 v, Vector3 s)
        {
            return new Vector3(s.x != 0f ? v.x / s.x : 0f, s.y != 0f ? v.y / s.y : 0f, s.z != 0f ? v.z / s.z : 0f);
        }

        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        // With worldPositionStays the world position, rotation and (as far as it can) scale are kept.
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == m_Parent)
            {
                return;
            }
            for (Transform t = parent; t != null; t = t.m_Parent)
            {
                if (t == this)
                {
                    Debug.LogError("Cannot set the parent of '" + name + "' to itself or to one of its children.");
                    return;
                }
            }
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            bool wasActive = m_GameObject.activeInHierarchy;
            Transform oldParent = m_Parent;

            SetParentRaw(parent);

            if (worldPositionStays)
            {
                if (parent == null)
                {
                    m_LocalPosition = worldPosition;
                    m_LocalRotation = worldRotation;
                    m_LocalScale = worldScale;
                }
                else
                {
                    m_LocalPosition = parent.InverseTransformPoint(worldPosition);
                    m_LocalRotation = Quaternion.Normalize(Quaternion.Inverse(parent.rotation) * worldRotation);
                    m_LocalScale = DivideScale(worldScale, parent.lossyScale);
                }
            }

            bool nowActive = m_GameObject.activeInHierarchy;
            if (wasActive != nowActive && m_GameObject.IsInScene)
            {
                EngineLoop.PropagateActivation(m_GameObject, nowActive);
            }
            EngineLoop.NotifyChildrenChanged(oldParent);
            EngineLoop.NotifyChildrenChanged(parent);
        }

        // Moves this transform under another one, keeping its local values and sending nothing.
        internal void SetParentRaw(Transform parent)
        {
            if (m_Parent != null)
            {
                m_Parent.m_Children.Remove(this);
            }
            m_Parent = parent;
            if (parent != null)
            {
                parent.m_Children.Add(this);
            }
        }

        internal Transform Root
        {
            get
            {
                Transform t = this;
                while (t.m_Parent != null)
                {
                    t = t.m_Parent;
                }
                return t;
            }
        }

        public int childCount { get { return m_Children.Count; } }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_Children.Count)
            {
                throw new UnityException("Transform child out of bounds");
            }
            return m_Children[index];
        }

        // A name or a '/'-separated path below this transform; inactive children are found too.
        public Transform Find(string n)
        {
            if (n == null)
            {
                return null;
            }
            string[] parts = n.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return this;
            }
            return FindPath(this, parts, 0, false);
        }

        [Obsolete("FindChild has been deprecated. Use Find instead.")]
        public Transform FindChild(string n)
        {
            return Find(n);
        }

        internal static Transform FindPath(Transform from, string[] parts, int index, bool activeOnly)
        {
            if (index >= parts.Length)
            {
                if (activeOnly && !from.m_GameObject.activeInHierarchy)
                {
                    return null;
                }
                return from;
            }
            foreach (Transform child in from.m_Children)
            {
                if (child.m_GameObject.m_Name != parts[index] || !IsAlive(child.m_GameObject))
                {
                    continue;
                }
                Transform found = FindPath(child, parts, index + 1, activeOnly);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        // Walks the children by index, as the engine does, so that changes while walking are seen.
        public IEnumerator GetEnumerator()
        {
            return new ChildEnumerator(this);
        }

        sealed class ChildEnumerator : IEnumerator
        {
            readonly Transform m_Outer;
            int m_Index = -1;

            internal ChildEnumerator(Transform outer)
            {
                m_Outer = outer;
            }

            public object Current { get { return m_Outer.m_Children[m_Index]; } }

            public bool MoveNext()
            {
                m_Index++;
                return m_Index < m_Outer.m_Children.Count;
            }

            public void Reset()
            {
                m_Index = -1;
            }
        }
    }

    /// <summary>
    /// Internal and sealed in this stub, unlike Unity's public UnityException, so code outside this
    /// assembly can catch the out-of-bounds error from GetChild only as a plain Exception.
    /// </summary>
    internal sealed class UnityException : Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }
}
