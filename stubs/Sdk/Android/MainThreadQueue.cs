// Stand-in for the device's Java side: replies that Java sends to the player later (UnitySendMessage, proxy callbacks, SDK events), queued and delivered on the next frame.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine;

namespace SdkStandIns.Android
{
    // The engine has no per-frame hook for plug-ins, so a hidden object (hideFlags HideAndDontSave,
    // kept across scene loads) delivers the queue from its Update, i.e. on the next EngineLoop.Tick.
    // It is made again after EngineLoop.Reset when something is queued. A host or a test without a
    // frame loop calls DeliverPending itself.
    public static class MainThreadQueue
    {
        public const string PumpObjectName = "[SdkStandIns message pump]";

        static readonly object s_Lock = new object();
        static List<Action> s_Pending = new List<Action>();
        static MainThreadQueuePump s_Pump;
        static readonly int s_MainThread = Thread.CurrentThread.ManagedThreadId;

        // For tests: when true, Post runs the action at once instead of queueing it.
        public static bool DeliverImmediately { get; set; }

        public static int PendingCount
        {
            get
            {
                lock (s_Lock)
                {
                    return s_Pending.Count;
                }
            }
        }

        public static void Post(Action action)
        {
            if (action == null)
            {
                return;
            }
            if (DeliverImmediately)
            {
                Run(action);
                return;
            }
            lock (s_Lock)
            {
                s_Pending.Add(action);
            }
            EnsurePump();
        }

        // Runs what was queued before the call (what those actions queue waits for the next
        // delivery); returns how many ran.
        public static int DeliverPending()
        {
            List<Action> batch;
            lock (s_Lock)
            {
                if (s_Pending.Count == 0)
                {
                    return 0;
                }
                batch = s_Pending;
                s_Pending = new List<Action>();
            }
            foreach (Action a in batch)
            {
                Run(a);
            }
            return batch.Count;
        }

        // Drops what is queued.
        public static void Clear()
        {
            lock (s_Lock)
            {
                s_Pending.Clear();
            }
            DeliverImmediately = false;
        }

        static void Run(Action action)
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

        static void EnsurePump()
        {
            if (Thread.CurrentThread.ManagedThreadId != s_MainThread)
            {
                return;
            }
            if (s_Pump != null)
            {
                return;
            }
            GameObject go = new GameObject(PumpObjectName);
            go.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(go);
            s_Pump = go.AddComponent<MainThreadQueuePump>();
        }

        // UnityPlayer.UnitySendMessage: the active object of that name gets SendMessage(method, message).
        internal static void SendToGameObject(string gameObjectName, string methodName, string message)
        {
            GameObject go = GameObject.Find(gameObjectName);
            if (go == null)
            {
                Debug.LogError("UnitySendMessage: object " + gameObjectName + " not found (method " + methodName + ")");
                return;
            }
            MethodInfo sendMessage = typeof(GameObject).GetMethod("SendMessage", BindingFlags.Public | BindingFlags.Instance, null, new[] { typeof(string), typeof(object) }, null);
            if (sendMessage != null)
            {
                sendMessage.Invoke(go, new object[] { methodName, message });
                return;
            }
            bool received = false;
            foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (mb.gameObject != go)
                {
                    continue;
                }
                MethodInfo m = FindReceiver(mb.GetType(), methodName);
                if (m == null)
                {
                    continue;
                }
                received = true;
                try
                {
                    m.Invoke(mb, m.GetParameters().Length == 1 ? new object[] { message } : null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
            }
            if (!received)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        static MethodInfo FindReceiver(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo none = null;
                foreach (MethodInfo m in t.GetMethods(flags))
                {
                    if (m.Name != name || m.IsAbstract || m.ContainsGenericParameters)
                    {
                        continue;
                    }
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(typeof(string)))
                    {
                        return m;
                    }
                    if (ps.Length == 0)
                    {
                        none = m;
                    }
                }
                if (none != null)
                {
                    return none;
                }
            }
            return null;
        }
    }

    internal sealed class MainThreadQueuePump : MonoBehaviour
    {
        void Update()
        {
            MainThreadQueue.DeliverPending();
        }
    }
}
