// Stand-in for the host engine's player loop: fixed 0.02 s steps, lifecycle calls, deferred
// destruction, timers and the event log that the example prints.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host
{
    public static class World
    {
        public const float Step = 0.02f;
        public static float Time { get; private set; }
        public static Action<string> OnEvent;
        static readonly List<GameObject> live = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<(float at, Object obj)> pendingDestroy = new List<(float, Object)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        public static IEnumerable<GameObject> Live => live.Where(g => g && g.IsLive).ToList();

        public static void Log(string message)
        {
            string line = $"[{Time,6:0.00}] {message}";
            OnEvent?.Invoke(line);
        }

        public static void Reset()
        {
            foreach (var g in live.ToList()) if (g && g.IsLive && g.transform.parent == null) DestroyNow(g);
            live.Clear(); behaviours.Clear(); pendingDestroy.Clear();
            Time = 0f;
        }

        internal static void Register(GameObject g) => live.Add(g);

        internal static void Call(object target, string name)
        {
            Type type = target.GetType();
            if (!methods.TryGetValue((type, name), out MethodInfo m))
            {
                for (Type t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[(type, name)] = m;
            }
            // The result is dropped here, so a Start or other message declared as IEnumerator only
            // builds its enumerator and runs none of its body, unlike Unity, which starts it as a
            // coroutine.
            m?.Invoke(target, null);
        }

        /// <summary>Brings each behaviour under g (or just c) to the state its object is in: Awake once when live
        /// and active, OnEnable and OnDisable as it starts and stops being live, active and enabled.</summary>
        internal static void Refresh(GameObject g, Component only = null)
        {
            var list = only != null ? new List<Component> { only } : Subtree(g).SelectMany(o => o.components).ToList();
            foreach (var b in list.OfType<MonoBehaviour>())
            {
                if (b.destroyed) continue;
                bool active = b.gameObject.IsLive && b.gameObject.activeInHierarchy;
                if (active && !b.awoken)
                {
                    b.awoken = true; behaviours.Add(b);
                    Call(b, "Awake");
                    if (b.destroyed) continue;
                }
                bool want = active && b.enabled;
                if (want != b.enabledState)
                {
                    b.enabledState = want;
                    Call(b, want ? "OnEnable" : "OnDisable");
                }
            }
        }
        internal static void LiveChanged(GameObject g) { if (g.IsLive && !live.Contains(g)) live.Add(g); }

        internal static IEnumerable<GameObject> Subtree(GameObject g)
        {
            yield return g;
            foreach (Transform c in g.transform.children.ToList())
                foreach (var o in Subtree(c.gameObject)) yield return o;
        }

        internal static void Destroy(Object obj, float t)
        {
            if (!obj) return;
            pendingDestroy.Add((Time + t, obj));
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject g)
            {
                var all = Subtree(g).ToList();
                var parts = all.SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();
                foreach (var b in parts.Where(b => b.enabledState)) { b.enabledState = false; Call(b, "OnDisable"); }
                foreach (var b in parts.Where(b => b.awoken && !b.destroyed)) Call(b, "OnDestroy");
                foreach (var o in all) { o.m_Active = false; o.destroyed = true; foreach (var c in o.components) c.destroyed = true; }
                g.transform.parent?.children.Remove(g.transform);
            }
            else if (obj is Component c)
            {
                Finish(c);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void Finish(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour b)
            {
                if (b.enabledState) { b.enabledState = false; Call(b, "OnDisable"); }
                if (b.awoken) Call(b, "OnDestroy");
            }
            c.destroyed = true;
        }

        /// <summary>Runs destructions whose time has come; the loader calls it at the end of its frame.</summary>
        public static void EndOfFrame()
        {
            var due = pendingDestroy.Where(p => p.at <= Time + 1e-4f).ToList();
            foreach (var p in due) pendingDestroy.Remove(p);
            foreach (var p in due) DestroyNow(p.obj);
        }

        /// <summary>One fixed step: Start for new behaviours, FixedUpdate, Update, then destruction.</summary>
        public static void StepOnce()
        {
            // Each step runs FixedUpdate and Update exactly once and never calls LateUpdate,
            // unlike Unity, which may run several or no FixedUpdates per frame and calls
            // LateUpdate after Update.
            var snapshot = behaviours.Where(b => !b.destroyed).ToList();
            foreach (var b in snapshot)
                if (!b.destroyed && b.enabledState && !b.started) { b.started = true; Call(b, "Start"); }
            foreach (var b in snapshot)
                if (!b.destroyed && b.enabledState && b.started) Call(b, "FixedUpdate");
            foreach (var b in snapshot)
                if (!b.destroyed && b.enabledState && b.started) Call(b, "Update");
            Time += Step;
            EndOfFrame();
            behaviours.RemoveAll(b => b.destroyed);
            live.RemoveAll(g => g.destroyed);
        }

    }
}
