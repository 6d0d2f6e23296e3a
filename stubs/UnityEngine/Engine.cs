// Part of the Unity engine stand-in: the frame loop that Unity would run. It keeps the live objects, calls the
// life-cycle methods by name (Awake, OnEnable, Start, Update, OnDisable, OnDestroy, OnApplicationPause), steps
// coroutines, runs the tickers of the plug-in stand-ins (main-thread dispatcher, tweens) and pending destroys.
// The host (example/, tests) calls Tick.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Action<float>> tickers = new List<Action<float>>();
        static readonly List<KeyValuePair<float, Object>> pendingDestroys = new List<KeyValuePair<float, Object>>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static readonly object gate = new object();

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Exceptions thrown by game code in a life-cycle call (Unity logs them and goes on).</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        public static void AddTicker(Action<float> ticker) { lock (gate) tickers.Add(ticker); }

        internal static void Register(GameObject go) { objects.Add(go); }

        internal static IEnumerable<GameObject> LiveObjects() { return objects.Where(o => o.IsLive).ToArray(); }

        /// <summary>All live objects, roots first, for the host's view of the screen.</summary>
        public static IEnumerable<GameObject> Roots() { return LiveObjects().Where(o => o.transform.parent == null); }

        /// <summary>One frame: time, tickers, Start and Update of active behaviours, coroutines, pending destroys.</summary>
        public static void Tick(float deltaTime)
        {
            Time.Advance(deltaTime);
            Action<float>[] ts;
            lock (gate) ts = tickers.ToArray();
            foreach (var t in ts) Guard(() => t(deltaTime));
            foreach (var b in behaviours.ToArray())
                if (!b.started && b.awoken && b.isActiveAndEnabled && b.gameObject.IsLive && !DueToDestroy(b.gameObject))
                {
                    b.started = true;
                    Call(b, "Start");
                }
            foreach (var b in behaviours.ToArray())
                if (b.started && b.isActiveAndEnabled && b.gameObject.IsLive) Call(b, "Update");
            // A coroutine that was started earlier in this same frame (from a ticker, Start or
            // Update) and yielded null is run on again here before the frame ends, whereas in
            // Unity yielding null waits until after the next frame's Update.
            foreach (var c in coroutines.ToArray()) Step(c);
            coroutines.RemoveAll(c => c.done || c.stopped);
            foreach (var p in pendingDestroys.ToArray())
                if (p.Key <= Time.time)
                {
                    pendingDestroys.Remove(p);
                    DestroyNow(p.Value);
                }
            Time.frameCount++;
        }

        /// <summary>Destroyed (with its parents) at the end of this frame: as in Unity, an object made and destroyed in the
        /// same frame gets no Start.</summary>
        static bool DueToDestroy(GameObject go)
        {
            for (var t = go.transform; t != null; t = t.parent)
                if (pendingDestroys.Any(p => p.Key <= Time.time && p.Value == t.gameObject)) return true;
            return false;
        }

        /// <summary>Tells every active behaviour that the application was paused or resumed.</summary>
        public static void ApplicationPause(bool paused)
        {
            foreach (var b in behaviours.ToArray())
                if (b.isActiveAndEnabled && b.gameObject.IsLive) Call(b, "OnApplicationPause", paused);
        }

        internal static void Guard(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void Call(MonoBehaviour b, string name, params object[] args)
        {
            var m = Find(b.GetType(), name);
            if (m == null) return;
            var ps = m.GetParameters();
            object result = null;
            try { result = m.Invoke(b, ps.Length == 0 ? null : args.Take(ps.Length).ToArray()); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            // Any called method that returns an IEnumerator is run as a coroutine here, whereas
            // Unity does this for Start but logs an error for an Awake or Update written as a
            // coroutine.
            if (result is IEnumerator routine) b.StartCoroutine(routine);
        }

        static MethodInfo Find(Type type, string name)
        {
            string key = type.FullName + "." + name;
            lock (methods)
            {
                if (methods.TryGetValue(key, out var found)) return found;
                MethodInfo m = null;
                for (var t = type; t != null && m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethod);
                methods[key] = m;
                return m;
            }
        }

        // a component was added: Awake and OnEnable when its object is live and active
        internal static void Added(Component c)
        {
            if (c is MonoBehaviour b)
            {
                behaviours.Add(b);
                if (b.gameObject.IsLive && b.gameObject.activeInHierarchy) Wake(b);
            }
        }

        static void Wake(MonoBehaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Call(b, "Awake");
            }
            if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) Call(b, "OnEnable");
        }

        internal static void EnabledChanged(Behaviour b, bool enabled)
        {
            if (b is MonoBehaviour m) Call(m, enabled ? "OnEnable" : "OnDisable");
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            if (!go.IsLive) return;
            foreach (var b in go.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (active && b.gameObject.activeInHierarchy) Wake(b);
                else if (!active && b.awoken && b.enabled)
                {
                    Call(b, "OnDisable");
                    coroutines.Where(c => c.owner == b).ToList().ForEach(c => c.stopped = true);
                }
            }
        }

        internal static void HierarchyChanged(GameObject go, bool wasLive, bool wasActive)
        {
            bool live = go.IsLive, active = go.activeInHierarchy;
            if (live && (!wasLive || !wasActive) && active) ActiveChanged(go, true);
            else if (wasLive && wasActive && live && !active) ActiveChanged(go, false);
        }

        internal static void DestroyLater(Object obj, float delay)
        {
            if (Object.IsNull(obj)) return;
            pendingDestroys.Add(new KeyValuePair<float, Object>(Time.time + delay, obj));
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToArray()) DestroyComponent(c);
                go.transform.SetParent(null);
                go.destroyed = true;
                objects.Remove(go);
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component c) DestroyComponent(c);
            else if (obj is ScriptableObject so) so.Destroyed();
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour b)
            {
                if (b.awoken && b.isActiveAndEnabled) Call(b, "OnDisable");
                if (b.awoken) Call(b, "OnDestroy");
                behaviours.Remove(b);
                coroutines.Where(r => r.owner == b).ToList().ForEach(r => r.stopped = true);
            }
            if (!(c is Transform)) c.gameObject.components.Remove(c);
            c.destroyed = true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, root = routine };
            c.stack.Push(routine);
            Step(c);
            if (!c.done) coroutines.Add(c);
            return c;
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var c in coroutines.Where(c => c.owner == owner && (routine == null || c.root == routine))) c.stopped = true;
        }

        static void Step(Coroutine c)
        {
            while (!c.done && !c.stopped)
            {
                if (Object.IsNull(c.owner)) { c.stopped = true; return; }
                switch (c.waitingFor)
                {
                    case float until when until > Time.time: return;
                    case WWW www when !www.isDone: return;
                    case Coroutine other when !(other.done || other.stopped): return;
                    case CustomYieldInstruction custom when custom.keepWaiting: return;
                }
                c.waitingFor = null;
                var top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.done = true; return; }
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) c.done = true;
                    continue;
                }
                switch (top.Current)
                {
                    case WaitForSeconds w: c.waitingFor = Time.time + w.seconds; return;
                    case WWW www: c.waitingFor = www; return;
                    case CustomYieldInstruction custom: c.waitingFor = custom; return;
                    case Coroutine other: c.waitingFor = other; return;
                    case IEnumerator nested: c.stack.Push(nested); continue;
                    default: return;
                }
            }
        }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }
}
