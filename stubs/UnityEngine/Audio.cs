// Stand-in for Unity's audio (UnityEngine AudioSource/AudioClip, UnityEngine.Audio mixers): stores settings, plays nothing.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public enum AudioSourceCurveType { CustomRolloff }

    public enum AudioType { UNKNOWN = 0, OGGVORBIS = 14 }

    public class AudioClip : Object
    {
        /// <summary>Seconds; settable so tests can give placeholder clips a duration.</summary>
        public float length { get; set; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public float spatialBlend;
        public float dopplerLevel = 1f;
        public float maxDistance = 500f;
        public AudioRolloffMode rolloffMode;
        public AudioMixerGroup outputAudioMixerGroup;
        private AnimationCurve customRolloff;

        public bool isPlaying { get; private set; }

        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve)
        {
            customRolloff = curve;
        }

        public void Play()
        {
            // Stays true until Stop, while in Unity isPlaying turns false once a non-looping clip
            // ends.
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> values = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            // Any name is stored and gives true, while Unity gives false for a parameter the mixer
            // does not expose.
            values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return values.TryGetValue(name, out value);
        }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer = new AudioMixer();
    }
}
