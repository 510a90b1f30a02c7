// Stand-in for the Unity engine: audio (AudioSource playing clips for their length, AudioClip, AudioMixer exposed parameters).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        // Settable here; seconds.
        public float length { get; set; } = 1f;
    }

    // Plays are recorded; a clip plays for its length in unscaled time, sped up by pitch.
    public class AudioSource : Behaviour
    {
        [field: SerializeField] public AudioClip clip { get; set; }
        [field: SerializeField] public float pitch { get; set; } = 1f;
        [field: SerializeField] public bool loop { get; set; }

        [NonSerialized] private float position;
        [NonSerialized] private bool playing;
        [NonSerialized] private bool paused;

        // Stand-in only: how many times Play started a clip, and which clips, in order.
        [NonSerialized] public int playCount;
        [NonSerialized] public List<AudioClip> playedClips = new List<AudioClip>();

        static AudioSource()
        {
            Host.onUpdate += UpdateAll;
        }

        public bool isPlaying { get { return playing && !paused; } }

        public float time
        {
            get { return position; }
            set { position = Math.Max(0f, value); }
        }

        // A playing source restarts; a stopped one starts at time (0 unless set).
        public void Play()
        {
            if (clip == null) return;
            if (playing || position >= clip.length) position = 0f;
            playing = true;
            paused = false;
            playCount++;
            playedClips.Add(clip);
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            position = 0f;
        }

        public void Pause()
        {
            if (playing) paused = true;
        }

        public void UnPause()
        {
            paused = false;
        }

        private void Advance(float dt)
        {
            if (!isPlaying || clip == null) return;
            position += dt * pitch;
            if (position < clip.length) return;
            if (loop && clip.length > 0f) position %= clip.length;
            else Stop();
        }

        private static void UpdateAll()
        {
            foreach (AudioSource a in Host.Live<AudioSource>())
                if (a != null && a.isActiveAndEnabled) a.Advance(Time.unscaledDeltaTime);
        }
    }
}

namespace UnityEngine.Audio
{
    // Exposed parameters keep the values set on them.
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> values = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return values.TryGetValue(name, out value);
        }
    }
}
