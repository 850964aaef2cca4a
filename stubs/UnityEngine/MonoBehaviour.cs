// Stand-in for the Unity engine (UnityEngine): MonoBehaviour, the base of scripts, with its messages, coroutines and invokes.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awakened;
        internal bool m_Started;
        internal bool m_OnEnableSent;
        Action m_Update;
        Action m_LateUpdate;
        bool m_DelegatesBound;

        // Awake once, then OnEnable when enabled; called when the object is active in the scene.
        internal void ActivateLifecycle()
        {
            if (m_Destroyed)
            {
                return;
            }
            if (!m_Awakened)
            {
                m_Awakened = true;
                Messages.Send(this, "Awake");
            }
            if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                return;
            }
            if (m_Enabled && !m_OnEnableSent)
            {
                m_OnEnableSent = true;
                Messages.Send(this, "OnEnable");
            }
        }

        // The object left the active scene: OnDisable, and its coroutines end.
        internal void DeactivateLifecycle()
        {
            if (m_OnEnableSent)
            {
                m_OnEnableSent = false;
                Messages.Send(this, "OnDisable");
            }
            EngineLoop.StopCoroutines(this);
        }

        internal override void OnEnabledChanged()
        {
            if (m_Destroyed || m_GameObject == null || !m_Awakened || !m_GameObject.activeInHierarchy || !m_GameObject.IsInScene)
            {
                return;
            }
            if (m_Enabled && !m_OnEnableSent)
            {
                m_OnEnableSent = true;
                Messages.Send(this, "OnEnable");
            }
            else if (!m_Enabled && m_OnEnableSent)
            {
                m_OnEnableSent = false;
                Messages.Send(this, "OnDisable");
            }
        }

        internal void RunStart()
        {
            m_Started = true;
            MethodInfo m = Messages.Find(GetType(), "Start");
            if (m == null)
            {
                return;
            }
            object result = Messages.Invoke(this, m, null);
            IEnumerator routine = result as IEnumerator;
            if (routine != null)
            {
                StartCoroutine(routine);
            }
        }

        void BindDelegates()
        {
            m_DelegatesBound = true;
            m_Update = Messages.Bind(this, "Update");
            m_LateUpdate = Messages.Bind(this, "LateUpdate");
        }

        internal void RunUpdate()
        {
            if (!m_DelegatesBound)
            {
                BindDelegates();
            }
            if (m_Update != null)
            {
                Messages.Call(this, m_Update);
            }
        }

        internal void RunLateUpdate()
        {
            if (!m_DelegatesBound)
            {
                BindDelegates();
            }
            if (m_LateUpdate != null)
            {
                Messages.Call(this, m_LateUpdate);
            }
        }

        // The routine runs at once up to its first yield; the object must be active.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return EngineLoop.StartCoroutine(this, routine);
        }

        // Runs the method of that name that returns an IEnumerator and takes no parameter.
        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo m = Messages.Find(GetType(), methodName);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            IEnumerator routine = (IEnumerator)Messages.Invoke(this, m, null);
            return routine == null ? null : StartCoroutine(routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.m_Owner == this)
            {
                EngineLoop.Finish(routine);
            }
        }

        public void StopAllCoroutines()
        {
            EngineLoop.StopCoroutines(this);
        }

        // Calls the method of that name after the given scaled time.
        public void Invoke(string methodName, float time)
        {
            EngineLoop.ScheduleInvoke(this, methodName, time);
        }
    }
}
