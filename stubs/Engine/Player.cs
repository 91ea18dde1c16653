// Stand-in for the Unity engine: the player loop (Awake, Start, Update, coroutines, Invoke, Destroy,
// level loading, pointer messages) on a fixed time step, and the static services it drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class YieldInstruction { }
    public class WaitForEndOfFrame : YieldInstruction { }
    public class Coroutine : YieldInstruction { internal bool finished; }
    public class AsyncOperation : YieldInstruction { public virtual bool isDone { get; internal set; } }

    public static class Time
    {
        /// <summary>
        /// Every frame advances the clock by the same fixed step, so deltaTime is always 0.05,
        /// unlike Unity, where it follows the real frame time.
        /// </summary>
        public const float step = 0.05f;
        public static float time { get; internal set; }
        public static float deltaTime => step;
    }

    /// <summary>The host's handle on the player: frames, levels and the pointer.</summary>
    public static class Player
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<(MonoBehaviour owner, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
        static readonly List<(MonoBehaviour owner, Stack<IEnumerator> stack, object wait, Coroutine handle)> routines = new List<(MonoBehaviour, Stack<IEnumerator>, object, Coroutine)>();
        static readonly List<(Object target, float time)> destroys = new List<(Object, float)>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase);
        static string pendingLevel;
        static int suspended;
        internal static string level = "";
        internal static int requests;

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        /// <summary>Takes an object out of the scene: an asset (a prefab) that only Instantiate copies.</summary>
        public static void MakeAsset(GameObject prefab)
        {
            foreach (var t in prefab.GetComponentsInChildren<Transform>()) objects.Remove(t.gameObject);
        }

        /// <summary>Ends every object and everything pending: a new start for the host.</summary>
        public static void Reset()
        {
            foreach (var g in objects.ToArray()) Kill(g);
            invokes.Clear();
            routines.Clear();
            destroys.Clear();
            pendingLevel = null;
            level = "";
        }

        internal static IDisposable Suspend() { suspended++; return new Resume(); }
        class Resume : IDisposable { public void Dispose() => suspended--; }

        internal static void Awaken(GameObject root)
        {
            if (suspended > 0) return;
            foreach (var b in root.GetComponentsInChildren<MonoBehaviour>().ToArray())
                if (!b.awoken && b.gameObject.activeInHierarchy)
                {
                    b.awoken = true;
                    Call(b, "Awake");
                }
        }

        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>Calls a message (Awake, Update, OnMouseDown…) the way Unity does: any access, looked up once a type.</summary>
        internal static void Call(object target, string method, params object[] args)
        {
            var key = (target.GetType(), method, args.Length);
            if (!methods.TryGetValue(key, out var m))
            {
                for (var type = key.Item1; type != null && m == null; type = type.BaseType)
                    m = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length);
                methods[key] = m;
            }
            if (m == null) return;
            try { m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.Log(e.InnerException); }
        }

        internal static void Destroy(Object o, float t) => destroys.Add((o, Time.time + t));

        /// <summary>
        /// Objects are marked destroyed and dropped from the scene with no OnDisable or OnDestroy
        /// message, unlike Unity, which sends both.
        /// </summary>
        static void Kill(GameObject g)
        {
            foreach (var child in g.transform.children.ToArray()) Kill(child.gameObject);
            g.destroyed = true;
            foreach (var c in g.components) c.destroyed = true;
            objects.Remove(g);
        }

        public static void LoadLevel(string name) => pendingLevel = name;

        static void DoLoad(string name)
        {
            pendingLevel = null;
            foreach (var g in objects.Where(g => g.transform.parent == null && !g.keep).ToArray())
                Kill(g);
            if (!scenes.TryGetValue(name, out var build)) throw new ArgumentException("no scene " + name);
            level = scenes.Keys.First(k => k.Equals(name, StringComparison.OrdinalIgnoreCase));
            var before = objects.ToList();
            using (Suspend()) build();
            foreach (var c in objects.Except(before).SelectMany(g => g.components)) Object.FillNulls(c);
            foreach (var g in objects.Except(before).Where(g => g.transform.parent == null).ToArray()) Awaken(g);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var handle = new Coroutine();
            var stack = new Stack<IEnumerator>();
            stack.Push(routine);
            var entry = (owner, stack, (object)null, handle);
            if (Step(ref entry)) routines.Add(entry);
            return handle;
        }

        /// <summary>Runs a coroutine to its next wait; false once it has ended.</summary>
        static bool Step(ref (MonoBehaviour owner, Stack<IEnumerator> stack, object wait, Coroutine handle) r)
        {
            while (r.stack.Count > 0)
            {
                var top = r.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.Log(e); more = false; r.stack.Clear(); break; }
                if (!more) { r.stack.Pop(); continue; }
                if (top.Current is IEnumerator nested) { r.stack.Push(nested); continue; }
                r.wait = top.Current;
                return true;
            }
            r.handle.finished = true;
            return false;
        }

        /// <summary>
        /// Only AsyncOperations and Coroutines hold a routine back; any other yielded value,
        /// WaitForEndOfFrame included, resumes it on the next frame, while Unity resumes
        /// WaitForEndOfFrame late in the same frame.
        /// </summary>
        static bool Waiting(object wait) => wait is AsyncOperation op ? !op.isDone : wait is Coroutine c && !c.finished;

        /// <summary>One frame: pointer messages, Start, Update, coroutines, Invoke, Destroy, level load.</summary>
        public static void Frame()
        {
            if (pendingLevel != null) DoLoad(pendingLevel);
            Time.time += Time.step;
            Input.SendPointer();
            var live = objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<MonoBehaviour>().Where(b => b.enabled).ToArray();
            foreach (var b in live)
                if (!b.started && b && b.gameObject.activeInHierarchy) { b.started = true; Call(b, "Start"); }
            foreach (var b in live)
                if (b && b.gameObject.activeInHierarchy && b.enabled) Call(b, "Update");
            for (int i = 0; i < routines.Count; i++)
            {
                var r = routines[i];
                if (!r.owner || !r.owner.gameObject.activeInHierarchy) { routines.RemoveAt(i--); continue; }
                if (Waiting(r.wait)) continue;
                if (Step(ref r)) routines[i] = r; else routines.RemoveAt(i--);
            }
            foreach (var inv in invokes.Where(i => i.time <= Time.time).ToArray())
            {
                invokes.Remove(inv);
                if (inv.owner) Call(inv.owner, inv.method);
            }
            foreach (var d in destroys.Where(d => d.time <= Time.time).ToArray())
            {
                destroys.Remove(d);
                if (!d.target) continue;
                if (d.target is GameObject g) { g.transform.parent?.children.Remove(g.transform); Kill(g); }
                else d.target.destroyed = true;
            }
            Input.EndFrame();
        }

        /// <summary>Whether a request is in flight or anything is pending for the next second.</summary>
        public static bool Busy => requests > 0 || routines.Count > 0 || pendingLevel != null
            || invokes.Any(i => i.time <= Time.time + 1) || destroys.Any(d => d.time <= Time.time + 1);

        /// <summary>Frames until nothing has been busy for a few frames; at most a minute of game time.</summary>
        public static void RunToRest()
        {
            var limit = Time.time + 60;
            for (int idle = 0; idle < 3 && Time.time < limit; idle = Busy ? 0 : idle + 1)
            {
                Frame();
                if (requests > 0) System.Threading.Thread.Sleep(1);
            }
        }

        public static void Wait(float seconds)
        {
            var end = Time.time + seconds;
            while (Time.time < end) { Frame(); if (requests > 0) System.Threading.Thread.Sleep(1); }
        }
    }
}
