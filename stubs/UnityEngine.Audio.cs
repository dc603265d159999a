// Stand-in for Unity's audio (UnityEngine and UnityEngine.Audio): not Unity's code, only the members
// that the scripts call. There is no sound device: playback runs in game time and Play says through
// Debug.Log what it plays.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic,
        Linear,
        Custom
    }

    public class AudioClip : Object
    {
        private AudioClip()
        {
        }

        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1, pitch = 1, spatialBlend, dopplerLevel = 1, spread, minDistance = 1, maxDistance = 500;
        public bool loop, playOnAwake = true;
        public AudioMixerGroup outputAudioMixerGroup;
        public AudioRolloffMode rolloffMode;
        private AudioClip playedClip;
        private float playTime;

        /// <summary>
        /// True from Play until clip.length / pitch of game time has passed (always while looping); false
        /// with no clip and once the object is deactivated.
        /// </summary>
        public bool isPlaying => playedClip != null && clip != null && gameObject.activeInHierarchy && (loop || Time.time - playTime < clip.length / pitch);

        public void Play()
        {
            playedClip = clip;
            playTime = Time.time;
            Debug.Log($"Play {clip?.name} volume {volume} pitch {pitch} spatialBlend {spatialBlend} group {outputAudioMixerGroup?.name} at {transform.position}");
        }

        private void OnDisable()
        {
            if (playedClip != null)
            {
                Debug.Log($"Stop {playedClip.name} on {gameObject.name}");
            }
            playedClip = null;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }

    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> exposedParameters = new Dictionary<string, float>();

        public bool GetFloat(string name, out float value) => exposedParameters.TryGetValue(name, out value);

        public bool SetFloat(string name, float value)
        {
            exposedParameters[name] = value;
            return true;
        }
    }
}
