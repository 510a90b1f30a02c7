// Stand-in for the Unity engine: player loop (stand-in-only Host), Time, coroutines and yield instructions, AsyncOperation, UnityEngine.SceneManagement.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Stand-in only: drives the engine. Frame order: Time advance, pending scene load, pending Start,
    /// FixedUpdate steps (FixedUpdate, Physics.Simulate, WaitForFixedUpdate coroutines), Update, coroutines,
    /// onUpdate, LateUpdate, WaitForEndOfFrame coroutines, onFrameEnd, deferred Destroy.
    /// </summary>
    public static class Host
    {
        /// <summary>Unscaled seconds per Frame().</summary>
        public static float frameTime = 0.02f;

        public static event Action onReset;
        public static event Action onUpdate;
        public static event Action onFrameEnd;

        static double fixedAccumulator;

        public static void Frame()
        {
            Time.Advance(frameTime);
            SceneManager.ProcessQueue();
            RunStarts();
            fixedAccumulator += Time.deltaTime;
            float step = Time.fixedDeltaTime;
            // Nothing limits how many fixed steps one frame may run here, whereas Unity caps the
            // catch-up through Time.maximumDeltaTime.
            while (step > 0 && fixedAccumulator >= step - 1e-6)
            {
                fixedAccumulator -= step;
                Time.fixedTimeD += step;
                Time.inFixed = true;
                try
                {
                    RunStarts();
                    CallAll("FixedUpdate");
                    Physics.Simulate(step);
                    Coroutine.RunPhase(Coroutine.FixedPhase);
                }
                finally
                {
                    Time.inFixed = false;
                }
            }
            RunStarts();
            CallAll("Update");
            Coroutine.RunPhase(Coroutine.UpdatePhase);
            onUpdate?.Invoke();
            CallAll("LateUpdate");
            Coroutine.RunPhase(Coroutine.EndOfFramePhase);
            onFrameEnd?.Invoke();
            Engine.ProcessDestroys();
        }

        /// <summary>Frames until that much unscaled time has passed.</summary>
        public static void Run(float seconds)
        {
            for (double t = 0; t < seconds - 1e-6; t += frameTime) Frame();
        }

        /// <summary>Frames until done() or maxSeconds of unscaled time; returns done().</summary>
        public static bool RunUntil(Func<bool> done, float maxSeconds)
        {
            for (double t = 0; !done() && t < maxSeconds - 1e-6; t += frameTime) Frame();
            return done();
        }

        /// <summary>
        /// Destroys every object (DontDestroyOnLoad and prefabs too, with OnDisable/OnDestroy), keeps the scene
        /// registry, resets Time, Screen, QualitySettings and Application's records, saves PlayerPrefs as on quit,
        /// then raises onReset.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject go in Engine.objects.ToArray())
                if (!go.destroyed && go.transform.parentT == null) Engine.DestroyNow(go);
            foreach (GameObject go in Engine.objects) go.destroyed = true;
            foreach (Component c in Engine.components) c.destroyed = true;
            Engine.objects.Clear();
            Engine.components.Clear();
            Engine.behaviours.Clear();
            Engine.pendingStarts.Clear();
            Engine.deferred.Clear();
            Engine.pendingDestroy.Clear();
            Engine.building = false;
            Coroutine.Clear();
            SceneManager.ResetState();
            Time.ResetState();
            fixedAccumulator = 0;
            frameTime = 0.02f;
            Application.openedUrls.Clear();
            Debug.exceptions.Clear();
            Application.quitRequested = false;
            Screen.ResetState();
            QualitySettings.ResetState();
            PlayerPrefs.Flush();
            onReset?.Invoke();
        }

        /// <summary>Marks a tree as an asset: not in the loop, not found, survives scene loads. Instantiate gives live copies.</summary>
        public static void MakePrefab(GameObject go)
        {
            go.isAsset = true;
            foreach (Transform child in go.transform.children) MakePrefab(child.gameObject);
        }

        /// <summary>Registers a scene by name (build index -1) and loads it now.</summary>
        public static void BuildScene(string name, Action build)
        {
            SceneManager.Register(name, -1, build);
            SceneManager.LoadNow(name, LoadSceneMode.Single);
        }

        /// <summary>Components on live (not destroyed, not asset) objects, in creation order.</summary>
        internal static IEnumerable<T> Live<T>() where T : Component
        {
            foreach (Component c in Engine.components.ToArray())
                if (!c.destroyed && !c.go.isAsset && c is T t) yield return t;
        }

        /// <summary>Calls the named method (no parameter, or one that takes arg) on every script of go, disabled ones too.</summary>
        internal static void SendToObject(GameObject go, string method, object arg)
        {
            if (Object.Dead(go)) return;
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                MethodInfo m = Engine.FindMethod(mb.GetType(), method, arg?.GetType());
                if (m != null) Engine.Invoke(m, mb, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
        }

        static void RunStarts()
        {
            List<MonoBehaviour> list = Engine.pendingStarts;
            for (int i = 0; i < list.Count; i++)
            {
                MonoBehaviour mb = list[i];
                if (mb.started || mb.destroyed || !mb.enableCalled || mb.go.isAsset) continue;
                mb.started = true;
                if (Engine.Call(mb, "Start") is IEnumerator routine) mb.StartCoroutine(routine);
            }
            list.Clear();
        }

        static void CallAll(string method)
        {
            foreach (MonoBehaviour mb in Engine.behaviours.ToArray())
            {
                if (!mb.started || !mb.enableCalled || mb.destroyed || mb.go.isAsset) continue;
                MethodInfo m = Engine.FindMethod(mb.GetType(), method, null);
                if (m != null) Engine.Invoke(m, mb, null);
            }
        }
    }

    public static class Time
    {
        internal static double frameTimeD, fixedTimeD, unscaledTimeD;
        internal static bool inFixed;
        static float delta, unscaledDelta, scale = 1f;

        internal static double timeD { get { return inFixed ? fixedTimeD : frameTimeD; } }

        /// <summary>Scaled time; inside the fixed step it is the fixed time, as in Unity.</summary>
        public static float time { get { return (float)timeD; } }
        public static float deltaTime { get { return inFixed ? fixedDeltaTime : delta; } }
        public static float unscaledDeltaTime { get { return unscaledDelta; } }
        public static float unscaledTime { get { return (float)unscaledTimeD; } }
        /// <summary>
        /// This follows the simulated unscaled clock, so it moves only when a frame advances;
        /// Unity's realtimeSinceStartup is wall-clock time that also changes within a frame.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)unscaledTimeD; } }
        public static float fixedTime { get { return (float)fixedTimeD; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }

        public static float timeScale
        {
            get { return scale; }
            set { scale = Math.Max(0f, value); }
        }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDelta = dt;
            delta = dt * scale;
            unscaledTimeD += dt;
            frameTimeD += delta;
        }

        internal static void ResetState()
        {
            frameTimeD = fixedTimeD = unscaledTimeD = 0;
            inFixed = false;
            delta = unscaledDelta = 0;
            scale = 1f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>Checked each frame after Update, from the frame after it was yielded.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly double until;
        public WaitForSecondsRealtime(float time) { until = Time.unscaledTimeD + time; }
        /// <summary>
        /// The wait is measured on the simulated unscaled clock, which advances only per frame;
        /// Unity measures WaitForSecondsRealtime in real time.
        /// </summary>
        public override bool keepWaiting { get { return Time.unscaledTimeD < until - 1e-6; } }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        /// <summary>
        /// Progress jumps straight from 0 to 1 here; Unity reports values in between, and the
        /// allowSceneActivation and completed members are absent.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
    }

    /// <summary>
    /// A running coroutine: nested IEnumerators run on a stack inside it. Started coroutines run at once up to
    /// their first yield; they stop when their object is deactivated or destroyed (Invoke only on destroy).
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal const int FixedPhase = 0, UpdatePhase = 1, EndOfFramePhase = 2;
        static readonly List<Coroutine> running = new List<Coroutine>();

        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        MonoBehaviour owner;
        object wait;
        int waitFrame;
        double waitUntil;
        bool isInvoke;
        internal bool done;

        Coroutine() { }

        internal static Coroutine Start(MonoBehaviour mb, IEnumerator routine)
        {
            // A null routine logs an error and returns null here; Unity's StartCoroutine throws a
            // NullReferenceException instead.
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: routine is null");
                return null;
            }
            if (mb.destroyed || !mb.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            return Begin(mb, routine, false);
        }

        internal static void StartInvoke(MonoBehaviour mb, string method, float time)
        {
            Begin(mb, InvokeLater(mb, method, time), true);
        }

        static IEnumerator InvokeLater(MonoBehaviour mb, string method, float time)
        {
            yield return new WaitForSeconds(time);
            MethodInfo m = Engine.FindMethod(mb.GetType(), method, null);
            if (m == null) Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + method + " couldn't be called.");
            else Engine.Invoke(m, mb, null);
        }

        static Coroutine Begin(MonoBehaviour mb, IEnumerator routine, bool invoke)
        {
            var co = new Coroutine { owner = mb, isInvoke = invoke };
            co.stack.Push(routine);
            running.Add(co);
            co.Step();
            return co;
        }

        void Step()
        {
            while (!done && stack.Count > 0)
            {
                IEnumerator e = stack.Peek();
                bool more;
                try
                {
                    more = e.MoveNext();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    break;
                }
                if (done) break;
                if (!more)
                {
                    stack.Pop();
                    continue;
                }
                object y = e.Current;
                if (y is IEnumerator inner && !(y is CustomYieldInstruction))
                {
                    stack.Push(inner);
                    continue;
                }
                wait = y;
                waitFrame = Time.frameCount;
                if (y is WaitForSeconds ws) waitUntil = Time.timeD + ws.seconds;
                return;
            }
            done = true;
        }

        bool Ready(int phase)
        {
            if (wait is WaitForFixedUpdate) return phase == FixedPhase;
            if (wait is WaitForEndOfFrame) return phase == EndOfFramePhase;
            if (phase != UpdatePhase) return false;
            if (wait is WaitForSeconds) return Time.frameCount > waitFrame && Time.frameTimeD >= waitUntil - 1e-6;
            if (wait is CustomYieldInstruction c) return Time.frameCount > waitFrame && !c.keepWaiting;
            if (wait is Coroutine co) return co.done;
            if (wait is AsyncOperation op) return op.isDone;
            return Time.frameCount > waitFrame;
        }

        internal static void RunPhase(int phase)
        {
            foreach (Coroutine co in running.ToArray())
            {
                if (co.done) continue;
                if (Object.Dead(co.owner))
                {
                    co.done = true;
                    continue;
                }
                if (co.Ready(phase)) co.Step();
            }
            running.RemoveAll(c => c.done);
        }

        internal static void StopFor(MonoBehaviour mb, bool includeInvokes)
        {
            foreach (Coroutine co in running)
                if (ReferenceEquals(co.owner, mb) && (includeInvokes || !co.isInvoke)) co.done = true;
        }

        internal static void Clear()
        {
            foreach (Coroutine co in running) co.done = true;
            running.Clear();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    internal sealed class SceneData
    {
        internal string name = "";
        internal int buildIndex = -1;
        internal bool loaded = true;

        internal static readonly SceneData DontDestroy = new SceneData { name = "DontDestroyOnLoad" };
        internal static SceneData active = new SceneData();
        internal static SceneData building;

        internal static SceneData ForNewObject() { return building ?? active; }
    }

    /// <summary>
    /// Unity's Scene also has a handle, a path and == comparison, none of which this stub defines.
    /// </summary>
    public struct Scene
    {
        internal SceneData data;

        public string name { get { return data?.name; } }
        public int buildIndex { get { return data == null ? -1 : data.buildIndex; } }
        public bool isLoaded { get { return data != null && data.loaded; } }
        public bool IsValid() { return data != null; }

        public GameObject[] GetRootGameObjects()
        {
            SceneData d = data;
            return Engine.objects.Where(g => !g.destroyed && !g.isAsset && g.transform.parentT == null && g.sceneData == d).ToArray();
        }
    }

    /// <summary>
    /// Scenes are builder callbacks registered by the host. A load (queued; done at the start of the next frame)
    /// destroys every object except DontDestroyOnLoad and prefab-asset objects, then runs the builder; objects it
    /// creates get Awake/OnEnable after it returns, in creation order.
    /// </summary>
    public static class SceneManager
    {
        sealed class Entry
        {
            public string name;
            public int buildIndex;
            public Action build;
        }

        static readonly List<Entry> registry = new List<Entry>();
        static readonly Queue<KeyValuePair<Entry, KeyValuePair<LoadSceneMode, AsyncOperation>>> queue = new Queue<KeyValuePair<Entry, KeyValuePair<LoadSceneMode, AsyncOperation>>>();

        /// <summary>Stand-in only: a scene by name and build index (-1: by name only).</summary>
        public static void Register(string name, int buildIndex, Action build)
        {
            registry.RemoveAll(e => e.name == name || (buildIndex >= 0 && e.buildIndex == buildIndex));
            registry.Add(new Entry { name = name, buildIndex = buildIndex, build = build });
        }

        /// <summary>
        /// Only loading and GetActiveScene exist here; Unity's sceneLoaded and activeSceneChanged
        /// events, SetActiveScene and scene unloading have no counterpart.
        /// </summary>
        public static Scene GetActiveScene() { return new Scene { data = SceneData.active }; }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { Enqueue(Find(sceneName, -1), mode); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) { Enqueue(Find(null, sceneBuildIndex), mode); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { return Enqueue(Find(sceneName, -1), mode); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) { return Enqueue(Find(null, sceneBuildIndex), mode); }

        static Entry Find(string name, int index)
        {
            Entry e = name != null ? registry.FirstOrDefault(x => x.name == name) : registry.FirstOrDefault(x => x.buildIndex == index && index >= 0);
            if (e == null) Debug.LogError("Scene '" + (name ?? index.ToString()) + "' couldn't be loaded because it has not been added to the build settings");
            return e;
        }

        static AsyncOperation Enqueue(Entry e, LoadSceneMode mode)
        {
            if (e == null) return null;
            var op = new AsyncOperation();
            queue.Enqueue(new KeyValuePair<Entry, KeyValuePair<LoadSceneMode, AsyncOperation>>(e, new KeyValuePair<LoadSceneMode, AsyncOperation>(mode, op)));
            return op;
        }

        internal static void ProcessQueue()
        {
            while (queue.Count > 0)
            {
                var item = queue.Dequeue();
                Load(item.Key, item.Value.Key);
                item.Value.Value.isDone = true;
            }
        }

        internal static void LoadNow(string name, LoadSceneMode mode)
        {
            Entry e = Find(name, -1);
            if (e != null) Load(e, mode);
        }

        static void Load(Entry e, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in Engine.objects.ToArray())
                    if (!go.destroyed && !go.isAsset && go.transform.parentT == null && go.sceneData != SceneData.DontDestroy) Engine.DestroyNow(go);
                Engine.Compact();
                SceneData.active.loaded = false;
            }
            var scene = new SceneData { name = e.name, buildIndex = e.buildIndex };
            if (mode == LoadSceneMode.Single) SceneData.active = scene;
            SceneData.building = scene;
            Engine.building = true;
            try
            {
                e.build?.Invoke();
            }
            finally
            {
                SceneData.building = null;
                Engine.building = false;
            }
            MonoBehaviour[] created = Engine.deferred.ToArray();
            Engine.deferred.Clear();
            foreach (MonoBehaviour mb in created) mb.deferred = false;
            foreach (MonoBehaviour mb in created)
                if (!mb.destroyed && !mb.go.isAsset && mb.go.activeInHierarchy) Engine.AwakeAndEnable(mb);
            // What the scene's Awake calls destroyed (a duplicate singleton) is gone before any Start.
            Engine.ProcessDestroys();
        }

        internal static void ResetState()
        {
            queue.Clear();
            SceneData.active = new SceneData();
            SceneData.building = null;
        }
    }
}
