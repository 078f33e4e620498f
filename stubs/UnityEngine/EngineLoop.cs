// Stand-in for Unity's player loop (UnityEngine): the host's frame loop with lifecycle messages, coroutines, Invoke and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Always true in this stub, so a coroutine that yields one resumes on the next frame; in
        /// Unity, isDone turns true only once the operation finishes.
        /// </summary>
        public virtual bool isDone => true;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal object waitingOn;
        internal double resumeAt;
        internal int lastFrame;
    }

    /// <summary>The host's frame loop (not a Unity type). Step runs one frame: Start, FixedUpdate steps, Update,
    /// coroutines, Invoke timers, LateUpdate, then end-of-frame Destroy and scene loads.</summary>
    public static class EngineLoop
    {
        static readonly Dictionary<Type, List<Component>> registry = new Dictionary<Type, List<Component>>();
        static readonly List<MonoBehaviour> fixedUpdates = new List<MonoBehaviour>(), updates = new List<MonoBehaviour>(), lateUpdates = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<(Object target, double at)> destroyQueue = new List<(Object, double)>();
        static readonly Dictionary<(Type, string), (MethodInfo, int)> messages = new Dictionary<(Type, string), (MethodInfo, int)>();
        static double now, fixedTime;
        static int frame;
        internal static bool anyDestroyed;
        internal static string pendingScene;

        public static bool QuitRequested { get; internal set; }

        /// <summary>Raised after each FixedUpdate pass (the 2D physics hooks its step here).</summary>
        public static event Action FixedStepDone;

        /// <summary>Raised at the start of each frame's Update phase.</summary>
        public static event Action BeforeUpdate;

        sealed class Invocation
        {
            public MonoBehaviour target;
            public MethodInfo method;
            public double at;
            public float repeat;
            public bool cancelled;
        }

        public static void Step(float deltaTime = 1f / 60f)
        {
            frame++;
            now += deltaTime;
            Time.time = (float)now;
            Time.deltaTime = deltaTime;
            RunStarts();
            while (fixedTime + Time.fixedDeltaTime <= now + 1e-7)
            {
                // During these fixed steps Time.time keeps the frame's time in this stub, while
                // Unity returns Time.fixedTime inside FixedUpdate.
                fixedTime += Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Pass(fixedUpdates, "FixedUpdate");
                FixedStepDone?.Invoke();
            }
            Time.deltaTime = deltaTime;
            RunStarts();
            BeforeUpdate?.Invoke();
            Pass(updates, "Update");
            RunCoroutines();
            RunInvokes();
            Pass(lateUpdates, "LateUpdate");
            EndOfFrame();
        }

        /// <summary>Steps in real time at Application.targetFrameRate (60 if not set) until Application.Quit.</summary>
        public static void Run()
        {
            Loop(() => false, double.MaxValue);
            foreach (MonoBehaviour b in LiveComponents<MonoBehaviour>())
                if (b.awoken)
                    Send(b, "OnApplicationQuit");
            DestroyAll(false);
        }

        /// <summary>Steps in real time until done() is true (returns true), the timeout passes or Quit is called.</summary>
        public static bool RunUntil(Func<bool> done, float timeoutSeconds) => Loop(done, timeoutSeconds);

        static bool Loop(Func<bool> done, double timeout)
        {
            var clock = Stopwatch.StartNew();
            double last = 0;
            while (!QuitRequested)
            {
                if (done())
                    return true;
                double frameTime = 1.0 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
                double t = clock.Elapsed.TotalSeconds;
                if (t > timeout)
                    return false;
                if (t - last < frameTime)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(frameTime - (t - last)));
                    continue;
                }
                Step((float)Math.Min(t - last, 1.0 / 3.0));
                last = t;
            }
            return done();
        }

        /// <summary>Destroys every object and clears timers and queues; time back to 0 (for tests).</summary>
        public static void Reset()
        {
            DestroyAll(false);
            foreach (List<Component> list in registry.Values)
                list.Clear();
            fixedUpdates.Clear();
            updates.Clear();
            lateUpdates.Clear();
            pendingStart.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            pendingScene = null;
            now = fixedTime = 0;
            frame = 0;
            Time.time = Time.deltaTime = 0f;
            QuitRequested = false;
        }

        static void DestroyAll(bool keepDontDestroyOnLoad)
        {
            foreach (Transform t in LiveComponents<Transform>())
                if (t.parentTransform == null && !(keepDontDestroyOnLoad && t.gameObject.dontDestroyOnLoad))
                    t.gameObject.DestroyNow();
            Compact();
        }

        /// <summary>Live (registered, not destroyed) components of a type or interface, active or not, as a snapshot.</summary>
        internal static List<T> LiveComponents<T>() where T : class
        {
            var result = new List<T>();
            foreach (var pair in registry)
                if (typeof(T).IsAssignableFrom(pair.Key))
                    foreach (Component c in pair.Value)
                        if (!c.destroyed)
                            result.Add(c as T);
            return result;
        }

        internal static void Register(Component c)
        {
            if (!registry.TryGetValue(c.GetType(), out List<Component> list))
                registry[c.GetType()] = list = new List<Component>();
            list.Add(c);
            if (c is MonoBehaviour mb)
            {
                if (FindMessage(c.GetType(), "FixedUpdate").Item1 != null)
                    fixedUpdates.Add(mb);
                if (FindMessage(c.GetType(), "Update").Item1 != null)
                    updates.Add(mb);
                if (FindMessage(c.GetType(), "LateUpdate").Item1 != null)
                    lateUpdates.Add(mb);
            }
        }

        /// <summary>Unity message lookup: the most derived method of that name (any access), cached per type.</summary>
        static (MethodInfo, int) FindMessage(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out var found))
                return found;
            for (Type t = type; found.Item1 == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1 && (found.Item1 == null || m.GetParameters().Length < found.Item2))
                        found = (m, m.GetParameters().Length);
            return messages[(type, name)] = found;
        }

        /// <summary>Calls a Unity message if the object's type has it; exceptions are logged, as Unity does.</summary>
        internal static void Send(Object target, string message, object arg = null)
        {
            var (method, parameters) = FindMessage(target.GetType(), message);
            if (method == null)
                return;
            try
            {
                object result = method.Invoke(target, parameters == 0 ? null : new[] { arg });
                if (result is IEnumerator routine && target is MonoBehaviour mb)
                    mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void QueueStart(MonoBehaviour b)
        {
            if (!b.started)
                pendingStart.Add(b);
        }

        static void RunStarts()
        {
            while (pendingStart.Count > 0)
            {
                MonoBehaviour[] batch = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (MonoBehaviour b in batch)
                    if (!b.started && !b.destroyed && !b.doomed && b.enabledState)
                    {
                        b.started = true;
                        Send(b, "Start");
                    }
            }
        }

        static void Pass(List<MonoBehaviour> list, string message)
        {
            int count = list.Count;
            for (int i = 0; i < count; i++)
            {
                MonoBehaviour b = list[i];
                if (b.started && b.enabledState && !b.destroyed && !b.doomed)
                    Send(b, message);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines)
                if (c.owner == (object)owner)
                    c.done = true;
        }

        /// <summary>Runs the coroutine until it waits: null or an unknown value waits a frame, WaitForSeconds scaled
        /// time, a Coroutine its end, an AsyncOperation isDone; a yielded IEnumerator runs nested at once.</summary>
        static void Advance(Coroutine c)
        {
            c.lastFrame = frame;
            c.waitingOn = null;
            while (!c.done && c.stack.Count > 0)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.done = true;
                    return;
                }
                if (c.done)
                    return;
                if (!more)
                {
                    c.stack.Pop();
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                if (y is WaitForSeconds wait)
                    c.resumeAt = now + wait.seconds;
                c.waitingOn = y;
                return;
            }
            c.done = true;
        }

        static void RunCoroutines()
        {
            int count = coroutines.Count;
            for (int i = 0; i < count; i++)
            {
                Coroutine c = coroutines[i];
                if (c.done || c.lastFrame == frame)
                    continue;
                if (c.owner.destroyed)
                    c.done = true;
                else if (c.waitingOn is WaitForSeconds ? now + 1e-7 >= c.resumeAt
                    : c.waitingOn is Coroutine other ? other.done
                    : !(c.waitingOn is AsyncOperation op) || op.isDone)
                    Advance(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void AddInvoke(MonoBehaviour target, string methodName, float time, float repeatRate)
        {
            MethodInfo method = null;
            for (Type t = target.GetType(); method == null && t != null; t = t.BaseType)
                method = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            if (method == null)
            {
                Debug.LogError("Trying to Invoke method: " + target.GetType().Name + "." + methodName + " couldn't be called.");
                return;
            }
            invokes.Add(new Invocation { target = target, method = method, at = now + time, repeat = repeatRate > 0f ? repeatRate : -1f });
        }

        internal static void CancelInvoke(MonoBehaviour target, string methodName)
        {
            foreach (Invocation inv in invokes)
                if (inv.target == (object)target && (methodName == null || inv.method.Name == methodName))
                    inv.cancelled = true;
        }

        static void RunInvokes()
        {
            int count = invokes.Count;
            for (int i = 0; i < count; i++)
            {
                Invocation inv = invokes[i];
                if (inv.cancelled || inv.target.destroyed)
                {
                    inv.cancelled = true;
                    continue;
                }
                if (now + 1e-7 < inv.at)
                    continue;
                if (inv.repeat > 0f)
                    inv.at += inv.repeat;
                else
                    inv.cancelled = true;
                try
                {
                    inv.method.Invoke(inv.target, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
            }
            invokes.RemoveAll(inv => inv.cancelled);
        }

        internal static void QueueDestroy(Object target, float delay)
        {
            destroyQueue.Add((target, now + Math.Max(0f, delay)));
            // What is to be destroyed at this frame's end gets no more Start, Update or FixedUpdate calls, as in Unity.
            if (delay <= 0f)
                foreach (Component c in (target as GameObject)?.GetComponentsInChildren<Component>(true) ?? new[] { target as Component })
                    if (!ReferenceEquals(c, null))
                        c.doomed = true;
        }

        internal static void DestroyNow(Object target)
        {
            switch (target)
            {
                case GameObject go:
                    go.DestroyNow();
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not allowed.");
                    break;
                case Component c:
                    c.TearDown();
                    c.gameObject.components.Remove(c);
                    break;
                default:
                    if (!target.destroyed && target is ScriptableObject)
                    {
                        Send(target, "OnDisable");
                        Send(target, "OnDestroy");
                    }
                    target.destroyed = true;
                    break;
            }
        }

        static void EndOfFrame()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                var due = destroyQueue.FindAll(d => d.at <= now + 1e-7);
                if (due.Count == 0)
                    break;
                destroyQueue.RemoveAll(d => d.at <= now + 1e-7);
                foreach (var d in due)
                    DestroyNow(d.target);
            }
            if (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                DestroyAll(true);
                SceneManager.RaiseLoad(scene);
            }
            Compact();
        }

        static void Compact()
        {
            if (!anyDestroyed)
                return;
            anyDestroyed = false;
            foreach (List<Component> list in registry.Values)
                list.RemoveAll(c => c.destroyed);
            fixedUpdates.RemoveAll(b => b.destroyed);
            updates.RemoveAll(b => b.destroyed);
            lateUpdates.RemoveAll(b => b.destroyed);
        }
    }
}
