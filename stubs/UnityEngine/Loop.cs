// Stands in for Unity's player loop, Time and coroutines; EngineHost is the host's handle on the engine
// (frame stepping, input, taps, pause/quit, lookup and the renderer's text).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal int waitFrame, waitFixedStep;
        internal double resumeTime;
        internal bool done;
    }

    public static class Time
    {
        internal static int frame, fixedSteps;
        internal static bool inFixedStep;
        private static float fixedStep = 0.02f;

        public static float time { get { return inFixedStep ? fixedTime : (float)(frame / 60.0); } }
        public static float deltaTime { get { return inFixedStep ? fixedStep : 1f / 60; } }
        public static float fixedDeltaTime { get { return fixedStep; } set { fixedStep = value; } }
        public static float fixedTime { get { return (float)(fixedSteps * (double)fixedStep); } }
        public static float realtimeSinceStartup { get { return (float)(frame / 60.0); } }
    }

    public static partial class EngineHost
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Object> pendingDestroy = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static bool running;

        public static bool QuitRequested { get; internal set; }

        // One frame; before the first one the scene is only built, so its Awake calls come here.
        public static void Step()
        {
            if (!running)
            {
                running = true;
                foreach (GameObject go in objects.ToArray())
                    if (go.transform.parent == null && go.activeInHierarchy) ActivityChanged(go, true);
            }
            Input.BeginFrame();
            RunStarts();
            while ((Time.fixedSteps + 1) * (double)Time.fixedDeltaTime <= Time.frame / 60.0 + 1e-9)
            {
                Time.fixedSteps++;
                Time.inFixedStep = true;
                try
                {
                    Broadcast("FixedUpdate", true);
                    ResumeCoroutines(true);
                }
                finally { Time.inFixedStep = false; }
            }
            RunStarts();
            Broadcast("Update", true);
            ResumeCoroutines(false);
            Broadcast("LateUpdate", true);
            while (pendingDestroy.Count > 0)
            {
                Object[] batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object obj in batch) DestroyNow(obj);
            }
            Input.EndFrame();
            Time.frame++;
        }

        public static void Pause(bool paused) { Broadcast("OnApplicationPause", false, paused); }
        public static void Quit() { Broadcast("OnApplicationQuit", false); }

        public static GameObject Find(string name)
        {
            foreach (GameObject go in objects) if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        private static void RunStarts()
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.started || !mb.awoken || mb.destroyed || !mb.isActiveAndEnabled) continue;
                mb.started = true;
                if (Send(mb, "Start") is IEnumerator routine) StartCoroutine(mb, routine);
            }
        }

        private static void Broadcast(string message, bool needStart, params object[] args)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (!mb.destroyed && mb.awoken && (mb.started || !needStart) && mb.isActiveAndEnabled) Send(mb, message, args);
        }

        // Calls a message method found by name (private ones too); exceptions are logged as Unity does.
        internal static object Send(MonoBehaviour mb, string message, params object[] args)
        {
            MethodInfo method;
            if (!messages.TryGetValue((mb.GetType(), message), out method))
            {
                for (Type t = mb.GetType(); method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == message && m.GetParameters().Length == args.Length) { method = m; break; }
                messages[(mb.GetType(), message)] = method;
            }
            if (method == null) return null;
            try
            {
                return method.Invoke(mb, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException.ToString());
                return null;
            }
        }

        // Awake (once) and OnEnable for a behaviour whose object is active in the hierarchy.
        internal static void Wake(MonoBehaviour mb)
        {
            if (!running || mb.destroyed) return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            if (!mb.onEnableSent && mb.isActiveAndEnabled)
            {
                mb.onEnableSent = true;
                Send(mb, "OnEnable");
            }
        }

        private static void Disable(MonoBehaviour mb)
        {
            if (!mb.onEnableSent) return;
            mb.onEnableSent = false;
            Send(mb, "OnDisable");
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (!mb.awoken || !mb.go.activeInHierarchy) return;
            if (mb.enabled) Wake(mb);
            else Disable(mb);
        }

        // go (and its subtree) just became active or inactive in the hierarchy.
        internal static void ActivityChanged(GameObject go, bool nowActive)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                if (nowActive && go.activeInHierarchy) Wake(mb);
                else if (!nowActive)
                {
                    Disable(mb);
                    StopCoroutines(mb, null);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.go.active) ActivityChanged(child.go, nowActive);
        }

        internal static void DestroyLater(Object obj)
        {
            if (obj != null && !pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) ActivityChanged(go, false);
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.go);
                foreach (Component c in go.components.ToArray()) DestroyComponent(c);
                if (go.transform.parentTransform != null) go.transform.parentTransform.children.Remove(go.transform);
                go.transform.parentTransform = null;
                go.destroyed = true;
                objects.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is Transform) throw new InvalidOperationException("Can't destroy Transform component");
                if (c is MonoBehaviour mb && mb.go.activeInHierarchy) Disable(mb);
                DestroyComponent(c);
                c.go.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb, null);
                if (mb.awoken) Send(mb, "OnDestroy");
                behaviours.Remove(mb);
            }
            c.destroyed = true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in coroutines)
                if (co.owner == owner && (routine == null || co.routine == routine)) co.done = true;
        }

        private static void Advance(Coroutine co)
        {
            try
            {
                if (!co.routine.MoveNext())
                {
                    co.done = true;
                    return;
                }
            }
            catch (Exception e)
            {
                co.done = true;
                Debug.LogError(e.ToString());
                return;
            }
            object wait = co.routine.Current;
            if (wait is IEnumerator nested) wait = StartCoroutine(co.owner, nested);
            else if (wait != null && !(wait is YieldInstruction)) throw new NotSupportedException("yield return " + wait.GetType());
            co.wait = wait;
            co.waitFrame = Time.frame;
            co.waitFixedStep = Time.fixedSteps;
            if (wait is WaitForSeconds w) co.resumeTime = Time.time + (double)w.seconds;
        }

        private static void ResumeCoroutines(bool fixedStep)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner.destroyed) { co.done = true; continue; }
                bool resume = fixedStep
                    ? co.wait is WaitForFixedUpdate && co.waitFixedStep < Time.fixedSteps
                    : co.wait == null ? co.waitFrame < Time.frame
                    : co.wait is WaitForSeconds ? co.waitFrame < Time.frame && Time.time >= co.resumeTime - 1e-6
                    : co.wait is Coroutine inner && inner.done;
                if (resume) Advance(co);
            }
            coroutines.RemoveAll(co => co.done);
        }
    }
}
