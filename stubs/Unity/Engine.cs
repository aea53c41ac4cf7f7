// Stands in for Unity's player loop: messages in Unity's order, fixed steps with 2D physics, coroutines,
// end-of-frame Destroy; plus Time and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> doomed = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static float fixedTime;
        static int frame;

        // The first exceptions thrown by game code in messages or coroutines (Unity logs them and goes on).
        public static readonly List<Exception> Errors = new List<Exception>();

        // Runs one frame of deltaTime unscaled seconds.
        public static void Step(float deltaTime)
        {
            frame++;
            Time.unscaledDeltaTime = deltaTime;
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            Input.BeginFrame();
            SceneManagement.SceneManager.RunPending();
            RunStarts();
            float frameDelta = Time.deltaTime;
            Time.deltaTime = Time.fixedDeltaTime;
            while (fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
            {
                fixedTime += Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
                Physics2D.AutoSimulate(Time.fixedDeltaTime);
            }
            Time.deltaTime = frameDelta;
            RunStarts();
            Broadcast("Update");
            foreach (var c in coroutines.ToArray())
            {
                bool ready = false;
                try { ready = !c.done && c.frame != frame && Ready(c); }
                catch (Exception e) { Fail(e); c.done = true; }
                if (ready) Resume(c);
            }
            coroutines.RemoveAll(c => c.done);
            Broadcast("LateUpdate");
            FlushDestroyed();
            Input.EndFrame();
        }

        // Destroys every object and clears the clock, input and pending scene loads (for tests).
        public static void Reset()
        {
            foreach (var go in objects.ToArray()) if (go.transform.parent == null) Destroy(go);
            FlushDestroyed();
            objects.Clear(); components.Clear(); coroutines.Clear(); doomed.Clear(); Errors.Clear();
            Time.time = Time.deltaTime = Time.unscaledDeltaTime = fixedTime = 0;
            Time.timeScale = 1;
            Application.quitRequested = false;
            Input.Clear();
            SceneManagement.SceneManager.RunPending(false);
            Physics2D.Reset();
        }

        // Live components of type T: on objects active in the hierarchy, enabled, not destroyed.
        public static IEnumerable<T> FindLive<T>() => components.Where(c => c.Live).OfType<T>().ToArray();

        // Calls a message on every live component of go.
        internal static void Send(GameObject go, string message, object arg)
        {
            foreach (var c in go.components.ToArray()) if (c.Live) Call(c, message, arg);
        }

        static void Broadcast(string message)
        {
            foreach (var c in components.ToArray()) if (c.started && c.Live) Call(c, message);
        }

        static void RunStarts()
        {
            foreach (var c in components.ToArray())
                if (!c.started && c.awoken && c.Live) { c.started = true; Call(c, "Start"); }
        }

        static MethodInfo Find(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(Component); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= (name.EndsWith("2D") ? 1 : 0) && !x.IsGenericMethod);
            return messages[(type, name)] = m;
        }

        static void Call(Component c, string name, object arg = null)
        {
            var m = Find(c.GetType(), name);
            if (m == null) return;
            try { m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Fail(e.InnerException); }
        }

        // Records an error (Unity logs it and goes on).
        public static void Fail(Exception e)
        {
            if (Errors.Count < 100) Errors.Add(e);
            Debug.LogError(e);
        }

        // Awake then OnEnable, for a component whose object is active in the hierarchy.
        internal static void Wake(Component c)
        {
            if (!c.awoken) { c.awoken = true; Call(c, "Awake"); }
            if (!c.enabledCalled && c.Live) { c.enabledCalled = true; Call(c, "OnEnable"); }
        }

        internal static void SetEnabled(Component c, bool on)
        {
            if (on == c.enabledCalled) return;
            c.enabledCalled = on;
            Call(c, on ? "OnEnable" : "OnDisable");
        }

        // go's activeInHierarchy changed: wake or disable its subtree.
        internal static void Activate(GameObject go, bool on)
        {
            foreach (var c in go.components.ToArray())
            {
                if (c.destroyed) continue;
                if (go.activeInHierarchy != on) return;
                if (on) Wake(c);
                else { StopCoroutines(c); SetEnabled(c, false); }
            }
            foreach (Transform child in go.transform) if (child.gameObject.activeSelf) Activate(child.gameObject, on);
        }

        internal static void Destroy(Object obj)
        {
            if ((object)obj != null && !doomed.Contains(obj)) doomed.Add(obj);
        }

        static void FlushDestroyed()
        {
            while (doomed.Count > 0)
            {
                var o = doomed[0];
                doomed.RemoveAt(0);
                if (o.destroyed) continue;
                if (o is GameObject go)
                {
                    go.transform.parent_?.children.Remove(go.transform);
                    go.transform.parent_ = null;
                    Kill(go);
                }
                else if (o is Component c && !(c is Transform)) { Kill(c); c.gameObject.components.Remove(c); }
                else if (!(o is Component)) o.destroyed = true;
            }
            components.RemoveAll(c => c.destroyed);
        }

        static void Kill(GameObject go)
        {
            foreach (Transform child in go.transform) Kill(child.gameObject);
            foreach (var c in go.components.ToArray()) Kill(c);
            go.destroyed = true;
            objects.Remove(go);
        }

        static void Kill(Component c)
        {
            StopCoroutines(c);
            SetEnabled(c, false);
            if (c.awoken) Call(c, "OnDestroy");
            c.destroyed = true;
        }

        // Coroutines: the first step runs at once, the rest once per frame after Update.
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Resume(c);
            return c;
        }

        static void StopCoroutines(Component owner)
        {
            foreach (var c in coroutines) if (c.owner == (object)owner) c.done = true;
        }

        static bool Ready(Coroutine c) => c.wait switch
        {
            WaitForSeconds _ => Time.time >= c.resumeAt,
            CustomYieldInstruction y => !y.keepWaiting,
            Coroutine child => child.done,
            AsyncOperation op => op.isDone,
            _ => true,
        };

        static void Resume(Coroutine c)
        {
            if (c.done) return;
            bool more = false;
            c.frame = frame;
            try { more = c.owner && c.routine.MoveNext(); }
            catch (Exception e) { Fail(e); }
            if (!more)
            {
                c.done = true;
                var parent = c.waiter;
                if (parent != null && parent.wait == c) Resume(parent);
                return;
            }
            c.wait = c.routine.Current;
            if (c.wait is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
            if (c.wait is Coroutine child && !child.done) child.waiter = c;
        }
    }

    public class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float timeScale { get; set; } = 1;
        public static float fixedDeltaTime { get; set; } = 0.02f;
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal float resumeAt;
        internal bool done;
        internal int frame;
        internal Coroutine waiter;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress => isDone ? 1 : 0;
    }
}
