// The Unity stand-in's own host API (not a Unity API): the frame loop, the main-thread queue, scene/prefab tables and settings.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class UnityHost
    {
        // ---- settings the host sets ----
        public static Action<string> SceneBuilder;
        public static Func<string, GameObject> PrefabProvider;
        public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
        public static string PersistentDataPath = Path.Combine(AppContext.BaseDirectory, "PersistentData");
        public static string Version = "1.0";
        public static bool QuitRequested { get; internal set; }
        public static readonly List<Exception> Exceptions = new List<Exception>();
        public static Action<LogType, string> LogSink = (type, message) =>
        {
            if (type == LogType.Log) Console.WriteLine(message);
            else Console.Error.WriteLine(type + ": " + message);
        };

        // ---- state ----
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        class InvokeEntry { public MonoBehaviour owner; public string method; public float at, rate; }
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<(Object obj, float at)> destroys = new List<(Object, float)>();
        static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
        static readonly ConcurrentQueue<Action> mainQueue = new ConcurrentQueue<Action>();
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static Stopwatch clock = Stopwatch.StartNew();
        static double virtualSeconds, lastReal;
        internal static bool inStep;
        internal static string pendingScene;

        internal static double RealSeconds => clock.Elapsed.TotalSeconds + virtualSeconds;

        /// <summary>Queues an action to run on the frame loop's thread at the start of the next Step (thread-safe).</summary>
        public static void Post(Action action) { if (action != null) mainQueue.Enqueue(action); }

        /// <summary>Counts Resets: background work started before one drops its late answer, as a closed app gets none.</summary>
        public static int Epoch { get; private set; }

        /// <summary>Runs one frame with the real clock's elapsed time since the previous frame.</summary>
        public static void Step() => Frame(null);

        /// <summary>Runs one frame that lasts the given seconds (the clock is moved on by them), for fast-forwarding.</summary>
        public static void Step(float seconds) => Frame(seconds);

        static void Frame(float? seconds)
        {
            if (seconds.HasValue) virtualSeconds += seconds.Value;
            double now = RealSeconds;
            float dt = (float)(now - lastReal);
            lastReal = now;
            // Unity caps deltaTime at Time.maximumDeltaTime. This stub passes the whole elapsed
            // time through, so a long gap between Steps or a large Step(seconds) becomes one frame
            // with a large deltaTime.
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.frameCount++;
            inStep = true;
            try
            {
                int n = mainQueue.Count;
                while (n-- > 0 && mainQueue.TryDequeue(out var a)) Guard(a);
                foreach (var op in operations.ToArray()) op.Tick();
                var live = behaviours.Where(b => !b.destroyed).ToArray();
                foreach (var b in live) if (b.live && !b.started && !b.destroyed) b.RunStart();
                foreach (var b in live) if (b.live && b.started && !b.destroyed) b.Send("Update");
                RunCoroutines(false);
                RunInvokes();
                foreach (var b in live) if (b.live && b.started && !b.destroyed) b.Send("LateUpdate");
                RunCoroutines(true);
                foreach (var d in destroys.ToArray())
                    if (d.at <= Time.time) { destroys.Remove(d); Object.DestroyNow(d.obj); }
                behaviours.RemoveAll(b => b.destroyed);
            }
            finally { inStep = false; }
            if (pendingScene != null) { var s = pendingScene; pendingScene = null; SceneManager.Load(s); }
        }

        static void Guard(Action a)
        {
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>Sends OnApplicationFocus(!paused) and OnApplicationPause(paused) to every live behaviour.</summary>
        public static void Pause(bool paused)
        {
            foreach (var b in behaviours.Where(b => b.live).ToArray()) b.Send("OnApplicationFocus", !paused);
            foreach (var b in behaviours.Where(b => b.live).ToArray()) b.Send("OnApplicationPause", paused);
        }

        /// <summary>Sends OnApplicationQuit to every live behaviour, then destroys every object.</summary>
        public static void Quit()
        {
            foreach (var b in behaviours.Where(b => b.live).ToArray()) b.Send("OnApplicationQuit");
            DestroyAll();
        }

        /// <summary>Destroys every object and clears queues, timers, cached prefabs, in-memory PlayerPrefs and the active scene.</summary>
        public static void Reset()
        {
            DestroyAll();
            Epoch++;
            objects.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); destroys.Clear(); operations.Clear();
            while (mainQueue.TryDequeue(out _)) { }
            prefabs.Clear();
            lock (Exceptions) Exceptions.Clear();
            clock = Stopwatch.StartNew(); virtualSeconds = 0; lastReal = 0;
            Time.time = Time.deltaTime = 0f;
            Time.timeScale = 1f; Time.frameCount = 0;
            QuitRequested = false;
            pendingScene = null;
            PlayerPrefs.Forget();
            Resources.Forget();
            SceneManager.active = new Scene("");
        }

        static void DestroyAll()
        {
            foreach (var go in objects.ToArray())
                if ((object)go.transform.parentField == null) Object.DestroyNow(go);
        }

        // ---- objects ----
        internal static IEnumerable<GameObject> SceneObjects() =>
            objects.ToArray().Where(g => !g.destroyed && !g.transform.root.gameObject.isAsset);

        internal static void ScheduleDestroy(Object obj, float at)
        {
            if (!destroys.Any(d => ReferenceEquals(d.obj, obj))) destroys.Add((obj, at));
        }

        internal static GameObject Prefab(string name)
        {
            if (prefabs.TryGetValue(name, out var go) && go) return go;
            go = PrefabProvider?.Invoke(name);
            if (go == null) return null;
            go.isAsset = go.transform.root.gameObject.isAsset = true;
            return prefabs[name] = go;
        }

        internal static void AddOperation(AsyncOperation op) => operations.Add(op);
        internal static void RemoveOperation(AsyncOperation op) => operations.Remove(op);

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner?.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, routine = routine };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in coroutines.ToArray())
                if (ReferenceEquals(co.owner, owner) && (routine == null || ReferenceEquals(co.routine, routine))) { co.Stop(); coroutines.Remove(co); }
        }

        // Moves a coroutine on until it yields something to wait for, or ends.
        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                if (co.stack.Count == 0) { co.done = true; break; }
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.done = true; break; }
                if (co.done) break;
                if (!more) { co.stack.Pop(); continue; }
                object y = top.Current;
                co.waitOn = y;
                co.yieldFrame = Time.frameCount;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { co.stack.Push(nested); co.waitOn = null; continue; }
                if (y is Coroutine c && c.done) continue;
                if (y is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
                return;
            }
            coroutines.Remove(co);
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            var y = co.waitOn;
            if (y is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            switch (y)
            {
                case WaitForSeconds _: return Time.time >= co.resumeAt;
                case Coroutine c: return c.done;
                case CustomYieldInstruction cy: return !cy.keepWaiting;
                case AsyncOperation op: return op.isDone;
                default: return Time.frameCount > co.yieldFrame;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done) { coroutines.Remove(co); continue; }
                if (!co.owner) { co.Stop(); coroutines.Remove(co); continue; }
                if (Ready(co, endOfFrame)) Advance(co);
            }
        }

        // ---- Invoke / InvokeRepeating (scaled time) ----
        internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float rate) =>
            invokes.Add(new InvokeEntry { owner = owner, method = method, at = Time.time + delay, rate = rate });

        internal static void CancelInvokes(MonoBehaviour owner, string method) =>
            invokes.RemoveAll(e => ReferenceEquals(e.owner, owner) && (method == null || e.method == method));

        static void RunInvokes()
        {
            foreach (var e in invokes.ToArray())
            {
                if (!invokes.Contains(e) || e.at > Time.time) continue;
                if (!e.owner) { invokes.Remove(e); continue; }
                if (e.rate > 0f) e.at = Math.Max(e.at + e.rate, Time.time); else invokes.Remove(e);
                if (MonoBehaviour.FindMethod(e.owner.GetType(), e.method) == null)
                    Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
                else e.owner.Send(e.method);
            }
        }
    }
}
