// Stand-in for the Unity engine: animation (Animator with parameters and timed states, Avatar skeleton, legacy Animation with clip events).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public struct SkeletonBone
    {
        public string name;
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 scale;
    }

    public struct HumanDescription
    {
        public SkeletonBone[] skeleton;
    }

    public class Avatar : Object
    {
        // Settable here so a host can describe the rest pose.
        public HumanDescription humanDescription { get; set; }
    }

    public class AnimationClip : Object
    {
        // Settable here; seconds.
        public float length { get; set; } = 1f;
        // In time order.
        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
    }

    // A call, by method name, to the scripts of the object that plays the clip, at time seconds into it.
    public class AnimationEvent
    {
        public float time;
        public string functionName;
    }

    public struct AnimatorStateInfo
    {
        private readonly string stateName;

        internal AnimatorStateInfo(string stateName, float normalizedTime, float length)
        {
            this.stateName = stateName;
            this.normalizedTime = normalizedTime;
            this.length = length;
        }

        public float normalizedTime { get; }
        public float length { get; }

        // Accepts the short name or a "Layer.State" path.
        public bool IsName(string name)
        {
            return name == stateName || (name != null && name.EndsWith("." + stateName));
        }
    }

    // States are named by the caller: CrossFade/Play go to the named state, a trigger goes to a
    // state named after it. Every state except "default" returns to "default" after clipLength
    // seconds (scaled by speed). Changes apply at the next animator update, as in Unity.
    public class Animator : Behaviour
    {
        private class LayerState
        {
            public string name = "default";
            public float time;
            public string pending;
        }

        public const string DefaultState = "default";

        [NonSerialized] private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        [NonSerialized] private readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        [NonSerialized] private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        [NonSerialized] private readonly Dictionary<int, LayerState> layers = new Dictionary<int, LayerState>();
        [NonSerialized] private string pendingTrigger;

        [field: SerializeField] public float speed { get; set; } = 1f;
        [field: SerializeField] public bool applyRootMotion { get; set; }
        [field: SerializeField] public Avatar avatar { get; set; }
        // Stand-in only: seconds each non-default state lasts.
        [field: SerializeField] public float clipLength { get; set; } = 1f;
        // Root motion velocity; settable here (no clips move anything by themselves).
        [field: NonSerialized] public Vector3 velocity { get; set; }

        static Animator()
        {
            Host.onUpdate += UpdateAll;
        }

        private LayerState Layer(int layer)
        {
            if (layer < 0) layer = 0;
            if (!layers.TryGetValue(layer, out LayerState s)) layers[layer] = s = new LayerState();
            return s;
        }

        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { return floats.TryGetValue(name, out float v) ? v : 0f; }
        public void SetInteger(string name, int value) { ints[name] = value; }
        public int GetInteger(string name) { return ints.TryGetValue(name, out int v) ? v : 0; }
        public void SetBool(string name, bool value) { bools[name] = value; }
        public bool GetBool(string name) { return bools.TryGetValue(name, out bool v) && v; }

        public void SetTrigger(string name)
        {
            bools[name] = true;
            pendingTrigger = name;
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1)
        {
            Layer(layer).pending = stateName;
        }

        public void Play(string stateName, int layer = -1)
        {
            Layer(layer).pending = stateName;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            LayerState s = Layer(layerIndex);
            float len = clipLength > 0f ? clipLength : 1f;
            return new AnimatorStateInfo(s.name, s.time / len, len);
        }

        // Back to the default state on every layer; pending changes and triggers are dropped.
        public void Rebind()
        {
            if (pendingTrigger != null) bools[pendingTrigger] = false;
            pendingTrigger = null;
            layers.Clear();
        }

        private void Step(float dt)
        {
            if (pendingTrigger != null)
            {
                Layer(0).pending = pendingTrigger;
                bools[pendingTrigger] = false;
                pendingTrigger = null;
            }
            foreach (LayerState s in layers.Values)
            {
                if (s.pending != null)
                {
                    s.name = s.pending;
                    s.pending = null;
                    s.time = 0f;
                    continue;
                }
                s.time += dt;
                if (s.name != DefaultState && s.time >= clipLength)
                {
                    s.name = DefaultState;
                    s.time = 0f;
                }
            }
            // Unity hands root motion to OnAnimatorMove on the object's scripts.
            foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
            {
                if (mb == null || !mb.isActiveAndEnabled) continue;
                MethodInfo m = mb.GetType().GetMethod("OnAnimatorMove", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (m != null) m.Invoke(mb, null);
            }
        }

        private static void UpdateAll()
        {
            foreach (Animator a in Host.Live<Animator>())
                if (a != null && a.isActiveAndEnabled) a.Step(Time.deltaTime * a.speed);
        }
    }

    // Legacy Animation component: Play runs its clip (1 s when it has none) in scaled time and sends
    // the clip's events as play reaches them.
    public class Animation : Behaviour
    {
        [field: SerializeField] public AnimationClip clip { get; set; }
        [NonSerialized] private float remaining;
        [NonSerialized] private float elapsed;
        [NonSerialized] private int nextEvent;

        // Stand-in only: how many times Play was called.
        [NonSerialized] public int playCount;

        public bool isPlaying { get { return remaining > 0f; } }

        static Animation()
        {
            Host.onUpdate += UpdateAll;
        }

        public bool Play()
        {
            playCount++;
            remaining = clip != null ? clip.length : 1f;
            elapsed = 0f;
            nextEvent = 0;
            return true;
        }

        private static void UpdateAll()
        {
            foreach (Animation a in Host.Live<Animation>())
            {
                if (a == null || !a.isActiveAndEnabled || a.remaining <= 0f) continue;
                a.remaining = Math.Max(0f, a.remaining - Time.deltaTime);
                a.elapsed += Time.deltaTime;
                while (a.clip != null && a.nextEvent < a.clip.events.Length && a.clip.events[a.nextEvent].time <= a.elapsed + 1e-4f)
                    Host.SendToObject(a.gameObject, a.clip.events[a.nextEvent++].functionName, null);
            }
        }
    }
}
