// Stand-in helper for the Unity engine (UnityEngine): EngineLoop, the frame loop a host program ticks, and the registry of live objects.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static readonly List<ScriptableObject> s_ScriptableObjects = new List<ScriptableObject>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<Object> s_PendingDestroy = new List<Object>();
        static readonly List<PendingInvoke> s_Invokes = new List<PendingInvoke>();
        static readonly List<Func<bool>> s_FrameTasks = new List<Func<bool>>();
        static bool s_InTick;
        static bool s_InEndOfFrame;
        static int s_LifecycleSuspended;

        sealed class PendingInvoke
        {
            internal MonoBehaviour m_Target;
            internal string m_Method;
            internal float m_Time;
            internal int m_Frame;
        }

        // Set by Application.Quit; the host reads it to leave its loop.
        public static bool QuitRequested { get; internal set; }

        // Every URL given to Application.OpenURL, in order.
        public static readonly List<string> OpenedUrls = new List<string>();

        // Runs one frame: Start, Update, invokes, coroutines, LateUpdate, end-of-frame coroutines, then destruction.
        public static void Tick(float deltaTime)
        {
            if (s_InTick)
            {
                throw new InvalidOperationException("EngineLoop.Tick called from inside a frame.");
            }
            Time.BeginFrame(Math.Max(0f, deltaTime));
            s_InTick = true;
            s_InEndOfFrame = false;
            try
            {
                InputSimulator.BeginFrame();
                RunFrameTasks();
                RunStarts();
                // No FixedUpdate or physics step runs anywhere in this frame, unlike Unity, which
                // calls FixedUpdate before Update. Nothing is rendered between LateUpdate and the
                // end-of-frame coroutines either.
                foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                {
                    if (mb.m_Started && Runs(mb))
                    {
                        mb.RunUpdate();
                    }
                }
                RunInvokes();
                RunCoroutines(false);
                foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                {
                    if (mb.m_Started && Runs(mb))
                    {
                        mb.RunLateUpdate();
                    }
                }
                s_InEndOfFrame = true;
                RunCoroutines(true);
                ProcessDestroys();
            }
            finally
            {
                s_InTick = false;
                s_InEndOfFrame = false;
                s_Behaviours.RemoveAll(b => b.m_Destroyed);
                s_GameObjects.RemoveAll(g => g.m_Destroyed);
                s_Coroutines.RemoveAll(c => c.m_Done);
            }
        }

        // Sends OnApplicationPause(paused) to the scripts of active objects; pausing saves PlayerPrefs.
        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (InActiveScene(mb))
                {
                    Messages.Send(mb, "OnApplicationPause", paused);
                }
            }
            if (paused)
            {
                PlayerPrefs.Save();
            }
        }

        // Shuts the application down: OnApplicationQuit to the scripts of active objects, then every
        // object is destroyed (OnDisable, OnDestroy) and PlayerPrefs are saved.
        public static void Quit()
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (InActiveScene(mb))
                {
                    Messages.Send(mb, "OnApplicationQuit");
                }
            }
            DestroyEverything();
            PlayerPrefs.Save();
            QuitRequested = true;
        }

        // For tests: destroys every object and returns the loop, time and application state to the start.
        public static void Reset()
        {
            DestroyEverything();
            s_GameObjects.Clear();
            s_Behaviours.Clear();
            s_ScriptableObjects.Clear();
            s_Coroutines.Clear();
            s_PendingDestroy.Clear();
            s_Invokes.Clear();
            s_FrameTasks.Clear();
            s_LifecycleSuspended = 0;
            QuitRequested = false;
            OpenedUrls.Clear();
            Time.ResetState();
            Application.ResetState();
            Screen.ResetState();
            Resources.ResetState();
            PlayerPrefs.Reload();
            InputSimulator.ResetState();
            SceneManagement.SceneManager.ResetState();
            WebFetch.AbortAll();
            Camera.ResetState();
            Shader.ResetState();
            RenderTexture.ResetState();
            GL.ResetState();
            GUI.ResetState();
            LayerMask.ResetState();
            Handheld.ResetState();
        }

        // Work checked at the start of every frame, before Start and Update, until it returns true
        // (scene loads, finished web requests, video preparation).
        internal static void AddFrameTask(Func<bool> task)
        {
            s_FrameTasks.Add(task);
        }

        static void RunFrameTasks()
        {
            foreach (Func<bool> task in s_FrameTasks.ToArray())
            {
                bool done;
                try
                {
                    done = task();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    done = true;
                }
                if (done)
                {
                    s_FrameTasks.Remove(task);
                }
            }
        }

        static void DestroyEverything()
        {
            foreach (GameObject go in s_GameObjects.ToArray())
            {
                if (Object.IsAlive(go) && go.transform.m_Parent == null)
                {
                    DestroyNow(go);
                }
            }
            foreach (GameObject go in s_GameObjects.ToArray())
            {
                if (Object.IsAlive(go))
                {
                    DestroyNow(go);
                }
            }
            foreach (ScriptableObject so in s_ScriptableObjects.ToArray())
            {
                DestroyNow(so);
            }
            s_PendingDestroy.Clear();
        }

        static bool Runs(MonoBehaviour mb)
        {
            return !mb.m_Destroyed && mb.m_Enabled && mb.m_GameObject != null && mb.m_GameObject.activeInHierarchy && mb.m_GameObject.IsInScene;
        }

        static bool InActiveScene(MonoBehaviour mb)
        {
            return !mb.m_Destroyed && mb.m_GameObject != null && mb.m_GameObject.activeInHierarchy && mb.m_GameObject.IsInScene;
        }

        // Start for every awake, enabled script that has not started; scripts made by a Start start too.
        static void RunStarts()
        {
            for (int pass = 0; pass < 100; pass++)
            {
                bool any = false;
                foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                {
                    if (!mb.m_Started && mb.m_Awakened && Runs(mb))
                    {
                        any = true;
                        mb.RunStart();
                    }
                }
                if (!any)
                {
                    return;
                }
            }
        }

        internal static void Register(GameObject go)
        {
            s_GameObjects.Add(go);
        }

        internal static void Register(MonoBehaviour mb)
        {
            s_Behaviours.Add(mb);
        }

        internal static void Register(ScriptableObject so)
        {
            s_ScriptableObjects.Add(so);
        }

        internal static bool LifecycleSuspended { get { return s_LifecycleSuspended > 0; } }

        internal static void SuspendLifecycle()
        {
            s_LifecycleSuspended++;
        }

        internal static void ResumeLifecycle()
        {
            s_LifecycleSuspended--;
        }

        // The object's activeInHierarchy changed: Awake/OnEnable or OnDisable down the tree.
        internal static void PropagateActivation(GameObject go, bool active)
        {
            if (go.m_Destroyed)
            {
                return;
            }
            foreach (Component c in go.m_Components.ToArray())
            {
                if (active && !go.activeInHierarchy)
                {
                    return;
                }
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_Destroyed)
                {
                    continue;
                }
                if (active)
                {
                    mb.ActivateLifecycle();
                }
                else
                {
                    mb.DeactivateLifecycle();
                }
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                if (child.m_GameObject.m_ActiveSelf && child.m_Parent == go.transform)
                {
                    PropagateActivation(child.m_GameObject, active);
                }
            }
        }

        internal static void NotifyChildrenChanged(Transform parent)
        {
            if (parent == null || parent.m_Destroyed || !parent.m_GameObject.activeInHierarchy || !parent.m_GameObject.IsInScene)
            {
                return;
            }
            foreach (Component c in parent.m_GameObject.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && !mb.m_Destroyed && mb.m_Awakened)
                {
                    Messages.Send(mb, "OnTransformChildrenChanged");
                }
            }
        }

        // ---- Destruction ----

        internal static void ScheduleDestroy(Object obj)
        {
            if (!Object.IsAlive(obj) || obj.m_PendingDestroy)
            {
                return;
            }
            if (obj is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                return;
            }
            obj.m_PendingDestroy = true;
            s_PendingDestroy.Add(obj);
        }

        static void ProcessDestroys()
        {
            for (int pass = 0; pass < 100 && s_PendingDestroy.Count > 0; pass++)
            {
                Object[] batch = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                foreach (Object obj in batch)
                {
                    DestroyNow(obj);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj))
            {
                return;
            }
            GameObject go = obj as GameObject;
            if (go != null)
            {
                DestroyGameObject(go);
                return;
            }
            Transform tr = obj as Transform;
            if (tr != null)
            {
                Debug.LogError("Can't destroy Transform component of '" + tr.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                return;
            }
            Component c = obj as Component;
            if (c != null)
            {
                DestroyComponent(c);
                if (c.m_GameObject != null)
                {
                    c.m_GameObject.m_Components.Remove(c);
                }
                return;
            }
            ScriptableObject so = obj as ScriptableObject;
            if (so != null)
            {
                Messages.Send(so, "OnDisable");
                Messages.Send(so, "OnDestroy");
                s_ScriptableObjects.Remove(so);
            }
            MarkDestroyed(obj);
        }

        static void DestroyGameObject(GameObject go)
        {
            bool inScene = go.IsInScene;
            if (inScene && go.activeInHierarchy)
            {
                PropagateActivation(go, false);
            }
            DestroyTree(go);
            Transform parent = go.transform.m_Parent;
            go.transform.SetParentRaw(null);
            if (inScene)
            {
                NotifyChildrenChanged(parent);
            }
        }

        static void DestroyTree(GameObject go)
        {
            if (go.m_Destroyed)
            {
                return;
            }
            foreach (Component c in go.m_Components.ToArray())
            {
                DestroyComponent(c);
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                DestroyTree(child.m_GameObject);
            }
            MarkDestroyed(go);
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed)
            {
                return;
            }
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                if (mb.m_OnEnableSent)
                {
                    mb.m_OnEnableSent = false;
                    Messages.Send(mb, "OnDisable");
                }
                if (mb.m_Awakened)
                {
                    Messages.Send(mb, "OnDestroy");
                }
                StopCoroutines(mb);
                CancelInvokes(mb);
            }
            MarkDestroyed(c);
        }

        static void MarkDestroyed(Object obj)
        {
            if (obj.m_Destroyed)
            {
                return;
            }
            obj.m_Destroyed = true;
            obj.m_PendingDestroy = false;
            obj.OnDestroyedInternal();
        }

        // ---- Invokes ----

        internal static void ScheduleInvoke(MonoBehaviour target, string methodName, float delay)
        {
            PendingInvoke p = new PendingInvoke();
            p.m_Target = target;
            p.m_Method = methodName;
            p.m_Time = Time.time + delay;
            p.m_Frame = Time.frameCount + 1;
            s_Invokes.Add(p);
        }

        static void RunInvokes()
        {
            foreach (PendingInvoke p in s_Invokes.ToArray())
            {
                if (Time.frameCount < p.m_Frame || Time.time < p.m_Time)
                {
                    continue;
                }
                s_Invokes.Remove(p);
                if (Object.IsAlive(p.m_Target) && !Messages.Send(p.m_Target, p.m_Method))
                {
                    Debug.LogError("Trying to Invoke method: " + p.m_Target.GetType().Name + "." + p.m_Method + " couldn't be called.");
                }
            }
        }

        static void CancelInvokes(MonoBehaviour target)
        {
            s_Invokes.RemoveAll(p => p.m_Target == (object)target);
        }

        // ---- Coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine();
            c.m_Owner = owner;
            c.m_Stack.Add(routine);
            s_Coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                if (c.m_Owner == (object)owner && !c.m_Done)
                {
                    Finish(c);
                }
            }
        }

        // Ends the coroutine; coroutines waiting on it go on at once.
        internal static void Finish(Coroutine c)
        {
            if (c.m_Done)
            {
                return;
            }
            c.m_Done = true;
            c.m_Stack.Clear();
            if (c.m_Awaited != null)
            {
                c.m_Awaited.m_Waiters.Remove(c);
                c.m_Awaited = null;
            }
            Coroutine[] waiters = c.m_Waiters.ToArray();
            c.m_Waiters.Clear();
            foreach (Coroutine w in waiters)
            {
                if (!w.m_Done && w.m_Awaited == c)
                {
                    w.m_Awaited = null;
                    Advance(w);
                }
            }
        }

        // Frame whose end-of-frame pass comes next.
        static int EndOfFrameTarget
        {
            get { return s_InTick && !s_InEndOfFrame ? Time.frameCount : Time.frameCount + 1; }
        }

        // Runs the coroutine until it yields something to wait for, or ends.
        static void Advance(Coroutine c)
        {
            while (!c.m_Done)
            {
                if (!Object.IsAlive(c.m_Owner) || c.m_Owner.m_GameObject == null || !c.m_Owner.m_GameObject.activeInHierarchy)
                {
                    Finish(c);
                    return;
                }
                IEnumerator top = c.m_Stack[c.m_Stack.Count - 1];
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (c.m_Done)
                {
                    return;
                }
                if (!moved)
                {
                    c.m_Stack.RemoveAt(c.m_Stack.Count - 1);
                    if (c.m_Stack.Count == 0)
                    {
                        Finish(c);
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                IEnumerator nested = y as IEnumerator;
                if (nested != null)
                {
                    c.m_Stack.Add(nested);
                    continue;
                }
                Coroutine other = y as Coroutine;
                if (other != null)
                {
                    if (other.m_Done)
                    {
                        continue;
                    }
                    c.m_Wait = WaitKind.Coroutine;
                    c.m_Awaited = other;
                    other.m_Waiters.Add(c);
                    return;
                }
                c.m_ResumeFrame = Time.frameCount + 1;
                WaitForSeconds seconds = y as WaitForSeconds;
                if (seconds != null)
                {
                    c.m_Wait = WaitKind.Seconds;
                    c.m_ResumeTime = Time.time + seconds.m_Seconds;
                    return;
                }
                if (y is WaitForEndOfFrame)
                {
                    c.m_Wait = WaitKind.EndOfFrame;
                    c.m_ResumeFrame = EndOfFrameTarget;
                    return;
                }
                AsyncOperation op = y as AsyncOperation;
                if (op != null)
                {
                    c.m_Wait = WaitKind.Operation;
                    c.m_Operation = op;
                    return;
                }
                // null and anything else: the next frame.
                c.m_Wait = WaitKind.NextFrame;
                return;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            int frame = Time.frameCount;
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                if (c.m_Done || c.m_Wait == WaitKind.Coroutine || frame < c.m_ResumeFrame)
                {
                    continue;
                }
                if ((c.m_Wait == WaitKind.EndOfFrame) != endOfFrame)
                {
                    continue;
                }
                if (c.m_Wait == WaitKind.Seconds && Time.time < c.m_ResumeTime)
                {
                    continue;
                }
                if (c.m_Wait == WaitKind.Operation && !c.m_Operation.isDone)
                {
                    continue;
                }
                c.m_Operation = null;
                Advance(c);
            }
        }
    }
}
