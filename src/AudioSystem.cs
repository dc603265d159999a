/*
 * Keeps a single scene instance that pools AudioSource objects and hands them out through static
 * methods. SpawnSource dequeues a pooled source and grows the pool when it is empty; the Spawn
 * variants reset it and set it up for 2D or 3D playback on a channel's mixer group; DespawnSource
 * resets it and returns it to the queue. One-shot spawns register the source with the
 * AudioMixerSettings entry whose mixer group matches. After Initialize, each TimeTickSystem tick
 * lets every entry despawn sources that have stopped, and those entries also tell CanPlayOnShot
 * whether a channel is under its limit. Fades and crossfades run as coroutines on the instance,
 * which is assigned in Start, so static calls that use it need Start to have run.
 */
using MyBox;
using System.Collections;
using System.Collections.Generic;
using SelviNia.TickSystem;
using SelviNia.Utilities;
using UnityEngine;
using UnityEngine.Audio;

namespace SelviNia.Audio
{
    public class AudioSystem : MonoBehaviour
    {
        /// <summary>
        /// Single instance the static methods route through; assigned in Start and cleared in
        /// OnDestroy. Only GetRandomButtonSFX and the FadeIn, FadeOut and Crossfade helpers check
        /// it for null.
        /// </summary>
        private static AudioSystem audioSystem = null;

        [Header("Settings")]
        [SerializeField] private AudioMixerSettings[] audioMixerSettings = null;
        /// <summary>
        /// When false, CanPlayOnShot returns true for every channel; one-shot sources are still
        /// registered and despawned by the tick update.
        /// </summary>
        [SerializeField] private bool useAudioLimiter = true;
        /// <summary>
        /// OnUpdate is added to this tick stream in Initialize and removed in OnDestroy, so stopped
        /// one-shots are checked at this tick's rate.
        /// </summary>
        [SerializeField][Tooltip("Set the update routine that will be used, needs to be set up on the Tick System itself.")]private TickType tickUpdateType = TickType.PerSecond;

        [Header("Global Sounds")]
        [SerializeField] private AudioClip[] buttonsSfx = null;
        [SerializeField] private float defaultButtonVolume = 0.1f;
        /// <summary>
        /// Offset range around 1: GetRandomButtonPitch adds 1, so the default (-0.1, 0.1) gives
        /// pitches from about 0.9 to 1.1.
        /// </summary>
        [SerializeField] private Vector2 buttonPitchRange = new Vector2(-0.1f, 0.1f);

        [Header("Pooling")]
        [SerializeField] private GameObject audioSourcePrefab = null;
        /// <summary>
        /// Number of sources created in Start; when the queue runs dry, SpawnSource adds five more,
        /// so the pool only grows.
        /// </summary>
        [SerializeField] private int startPool = 15;
        private Queue<AudioSource> audioPool = new Queue<AudioSource>();
        /// <summary>
        /// Sources currently fading in; IEFadeOut waits until a source leaves this list before
        /// fading it out.
        /// </summary>
        private List<AudioSource> cantDespawnSources = new List<AudioSource>();

        private void Start()
        {
            audioSystem = this;
            CreateInitialPool();
        }

        private void OnDestroy()
        {
            audioSystem = null;

            if (TimeTickSystem.Instance)
            {
                // Guarded because the tick system instance may already be gone when this object is
                // destroyed.
                TimeTickSystem.Instance.Remove(tickUpdateType, OnUpdate);
            }
            
            StopAllCoroutines();
        }

        /// <summary>
        /// Must be called once TimeTickSystem.Instance exists for the limiters to ever despawn
        /// one-shot sources; Start does not call it.
        /// </summary>
        public void Initialize()
        {
            TimeTickSystem.Instance.Add(tickUpdateType, OnUpdate);
        }

        private void OnUpdate()
        {
            for (int i = 0; i < audioMixerSettings.Length; i++)
            {
                audioMixerSettings[i].OnUpdate();
            }
        }

        public static AudioSource SpawnSource()
        {
            // An empty pool grows by five first, so the dequeue below always has an item.
            if(audioSystem.audioPool.Count == 0)
            {
                audioSystem.ResizePool(5);
            }

            AudioSource newSource = audioSystem.audioPool.Dequeue();
            // Activating the object does not start playback for sources built by AddPoolItem,
            // which turns playOnAwake off.
            newSource.gameObject.SetActive(true);
            return newSource;
        }

        public static AudioSource Spawn3DSource(Vector3 position, AudioClip audioClip, bool play = true)
        {
            AudioSource newSource = SpawnSource();
            // Uses volume 1 and the Sfx channel's mixer group. Unlike the OneShot variants, this
            // source is not registered with a limiter, so the caller must return it with
            // DespawnSource.
            audioSystem.SetAudioSourceBaseValues(newSource, audioClip, 1, AudioChannel.Sfx, true);
            newSource.transform.position = position;

            audioSystem.PlayAudioSource(newSource, play);

            return newSource;
        }

        public static AudioSource Spawn3DSource(Vector3 position, AudioClip audioClip, float volume, bool play = true)
        {
            AudioSource newSource = SpawnSource();
            audioSystem.SetAudioSourceBaseValues(newSource, audioClip, volume, AudioChannel.Sfx, true);
            newSource.transform.position = position;

            audioSystem.PlayAudioSource(newSource, play);


            return newSource;
        }

        public static AudioSource Spawn3DSource(Vector3 position, AudioClip audioClip, float volume, AudioChannel audioChannel, bool play = true)
        {
            AudioSource newSource = SpawnSource();
            audioSystem.SetAudioSourceBaseValues(newSource, audioClip, volume, audioChannel, true);
            newSource.transform.position = position;

            audioSystem.PlayAudioSource(newSource, play);
   

            return newSource;
        }

        public static AudioSource Spawn2DSource(AudioClip audioClip, float volume, bool play = true)
        {
            AudioSource newSource = SpawnSource();
            // This variant always routes to the Ui channel's mixer group.
            audioSystem.SetAudioSourceBaseValues(newSource, audioClip, volume, AudioChannel.Ui, false);

            audioSystem.PlayAudioSource(newSource, play);

            return newSource;
        }

        public static AudioSource Spawn2DSource(AudioClip audioClip, float volume, AudioChannel audioChannel, bool play = true)
        {
            AudioSource newSource = SpawnSource();
            audioSystem.SetAudioSourceBaseValues(newSource, audioClip, volume, audioChannel, false);

            audioSystem.PlayAudioSource(newSource, play);

            return newSource;
        }

        /// <summary>
        /// Registers the source with its channel's limiter, which despawns it once it stops
        /// playing; callers should not despawn it again. A source spawned with play false is not
        /// registered: call StartDespawnTimer once it plays.
        /// </summary>
        public static AudioSource Spawn3DSourceOneShot(Vector3 position, AudioClip audioClip, float volume, AudioChannel audioChannel, bool play = true)
        {
            AudioSource newSource = SpawnSource();
            audioSystem.SetAudioSourceBaseValues(newSource, audioClip, volume, audioChannel, true);
            newSource.transform.position = position;

            audioSystem.PlayAudioSource(newSource, play);

            if (play)
            {
                StartDespawnTimer(newSource);
            }

            return newSource;
        }

        public static AudioSource Spawn3DSourceOneShot(Vector3 position, AudioClip audioClip, float volume, AudioChannel audioChannel, float pitch, bool play = true)
        {
            AudioSource newSource = SpawnSource();
            audioSystem.SetAudioSourceBaseValues(newSource, audioClip, volume, audioChannel, true);
            newSource.transform.position = position;
            // Set after the base values because they reset pitch to 1.
            newSource.pitch = pitch;

            audioSystem.PlayAudioSource(newSource, play);

            if (play)
            {
                StartDespawnTimer(newSource);
            }

            return newSource;
        }

        public static AudioSource Spawn2DSourceOneShot(AudioClip audioClip, float volume, AudioChannel audioChannel, bool play = true)
        {
            AudioSource newSource = SpawnSource();
            audioSystem.SetAudioSourceBaseValues(newSource, audioClip, volume, audioChannel, false);

            audioSystem.PlayAudioSource(newSource, play);

            if (play)
            {
                StartDespawnTimer(newSource);
            }

            return newSource;
        }

        public static AudioSource Spawn2DSourceOneShot(AudioClip audioClip, float volume, AudioChannel audioChannel, float pitch, bool play = true)
        {
            AudioSource newSource = SpawnSource();
            audioSystem.SetAudioSourceBaseValues(newSource, audioClip, volume, audioChannel, false);
            newSource.pitch = pitch;

            audioSystem.PlayAudioSource(newSource, play);

            if (play)
            {
                StartDespawnTimer(newSource);
            }

            return newSource;
        }

        public static void DespawnSource(AudioSource audioSource)
        {
            if(audioSource != null)
            {
                // Reparented under the system so the pooled object stays with the pool even if a
                // caller had attached it elsewhere.
                audioSource.transform.parent = audioSystem.transform;
                // Does not touch limiter lists; RemoveFromDespawnTimer is the call that drops a
                // registered source from its channel's count.
                audioSystem.ResetAudioSource(audioSource);
                audioSource.gameObject.SetActive(false);
                audioSystem.audioPool.Enqueue(audioSource);
            }
        }

        /// <summary>
        /// Only reports whether a slot is free. The caller must still spawn through a OneShot
        /// variant for the new source to be counted.
        /// </summary>
        public static bool CanPlayOnShot(AudioChannel audioChannel)
        {
            if (audioSystem.useAudioLimiter == false)
                return true;

            AudioMixerSettings audioMixerSettings = audioSystem.GetAudioMixerSettings(audioChannel);

            if (audioMixerSettings != null)
            {
                return audioMixerSettings.CanPlayOneShot();
            }

            return false;
        }

        private AudioMixerSettings GetAudioMixerSettings(AudioChannel audioChannel)
        {
            for (int i = 0; i < audioMixerSettings.Length; i++)
            {
                if (audioMixerSettings[i].audioChannel == audioChannel)
                    return audioMixerSettings[i];
            }

            return null;
        }

        /// <summary>
        /// Matches by the source's current output group, so a source whose group was changed after
        /// spawning is looked up under the new group.
        /// </summary>
        private AudioMixerSettings GetAudioMixerSettings(AudioMixerGroup audioMixerGroup)
        {
            for (int i = 0; i < audioMixerSettings.Length; i++)
            {
                if (audioMixerSettings[i].audioMixer == audioMixerGroup)
                    return audioMixerSettings[i];
            }

            return null;
        }

        private void SetAudioSourceBaseValues(AudioSource audioSource, AudioClip audioClip, float volume, AudioChannel audioChannel, bool is3D)
        {
            // Reset first so a reused pooled source drops the clip, pitch, spread, distances and
            // rolloff left by its previous caller. Volume and spatialBlend are not reset there, so
            // they are set here instead.
            ResetAudioSource(audioSource);
            audioSource.clip = audioClip;
            audioSource.volume = volume;
            audioSource.outputAudioMixerGroup = GetAudioMixer(audioChannel);
            audioSource.spatialBlend = 0;

            // 3D sources get linear rolloff, no doppler and full spatial blend; 2D sources keep
            // blend 0 and the reset's logarithmic rolloff.
            if (is3D)
            {
                audioSource.rolloffMode = AudioRolloffMode.Linear;
                audioSource.dopplerLevel = 0.0f;
                audioSource.spatialBlend = 1;
            }
        }

        private void PlayAudioSource(AudioSource audioSource, bool state)
        {
            if (state == true)
            {
                audioSource.Play();
            }
        }
        #region Pooling

        private void CreateInitialPool()
        {
            for (int i = 0; i < startPool; i++)
            {
                AddPoolItem();
            }
        }

        private void ResizePool(int amount)
        {
            for (int i = 0; i < amount; i++)
            {
                AddPoolItem();
            }
        }

        private void AddPoolItem()
        {
            GameObject audioSourceInstance = null;

            if (audioSourcePrefab == null)
            {
                // Without a prefab, a bare object with an AudioSource is built, parented under the
                // system and left inactive until spawned.
                audioSourceInstance = new GameObject("AudioSource_Pooled");
                AudioSource newAudioSourceInstance = audioSourceInstance.AddComponent<AudioSource>();
                newAudioSourceInstance.playOnAwake = false;
                newAudioSourceInstance.loop = false;
                audioSourceInstance.SetActive(false);
                audioSourceInstance.transform.parent = transform;
            }
            else
            {
                // The prefab needs an AudioSource on its root object, since GetComponent below
                // looks only there.
                audioSourceInstance = Instantiate(audioSourcePrefab, transform);
                audioSourceInstance.SetActive(false);
            }

            audioPool.Enqueue(audioSourceInstance.GetComponent<AudioSource>());
        }

        private void ResetAudioSource(AudioSource audioSource)
        {
            audioSource.outputAudioMixerGroup = null;
            audioSource.clip = null;
            audioSource.loop = false;
            audioSource.pitch = 1;
            audioSource.spread = 0;
            audioSource.dopplerLevel = 1;
            audioSource.minDistance = 1;
            audioSource.maxDistance = 500;
            audioSource.rolloffMode = AudioRolloffMode.Logarithmic;
        }
        #endregion

        /// <summary>
        /// Returns null for a channel without a settings entry, which leaves the spawned source on
        /// no mixer group.
        /// </summary>
        public static AudioMixerGroup GetAudioMixer(AudioChannel audioChannel)
        {
            AudioMixerSettings audioMixerSettings = audioSystem.GetAudioMixerSettings(audioChannel);

            if (audioMixerSettings != null)
            {
                return audioMixerSettings.audioMixer;
            }

            return null;
        }

        public static AudioClip GetRandomButtonSFX()
        {
            if (audioSystem != null)
            {
                return audioSystem.buttonsSfx.GetRandom();
            }

            return null;
        }

        public static float GetButtonVolume()
        {
            return audioSystem.defaultButtonVolume;
        }

        public static float GetRandomButtonPitch()
        {
            // Example: with the default range, an offset of -0.05 gives pitch 0.95.
            return Helper.RandomRange(audioSystem.buttonPitchRange.x, audioSystem.buttonPitchRange.y) + 1;
        }

        public static void FadeIn(AudioSource audioSource, float fadeInTime)
        {
            if(audioSystem != null && fadeInTime > 0)
            {
                // A fade time of zero or less starts no coroutine and leaves the volume as it is.
                audioSystem.StartCoroutine(audioSystem.IEFadeIn(audioSource, fadeInTime));
            }
        }

        public static void FadeOut(AudioSource audioSource, float fadeOutTime, bool despawn)
        {
            if (audioSystem != null)
            {
                audioSystem.StartCoroutine(audioSystem.IEFadeOut(audioSource, fadeOutTime, despawn));
            }
        }

        public static void Crossfade(AudioSource oldSource, AudioSource newSource, float blendTime)
        {
            if (audioSystem != null)
            {
                 audioSystem.StartCoroutine(audioSystem.IECrossfade(oldSource, newSource, blendTime));
            }
        }

        public static void FadeAudioMixerVolume(AudioMixer audioMixer, string exposedParam, float duration, float targetVolume)
        {
            audioSystem.StartCoroutine(audioSystem.StartAudioMixerFade(audioMixer, exposedParam, duration, targetVolume));
        }        

        public static void StartDespawnTimer(AudioSource audioSource)
        {
            audioSystem.CreateDespawnInstance(audioSource);
        }

        public static void RemoveFromDespawnTimer(AudioSource audioSource)
        {
            audioSystem.GetAudioMixerSettings(audioSource.outputAudioMixerGroup)?.RemoveAudioSource(audioSource);
        }

        private void CreateDespawnInstance(AudioSource audioSource)
        {
            // If no settings entry matches the source's group, the source is not registered and
            // nothing despawns it automatically.
            GetAudioMixerSettings(audioSource.outputAudioMixerGroup)?.AddAudioSource(audioSource);
        }

        private bool CanDespawn(AudioSource audioSource)
        {
            for (int i = 0; i < cantDespawnSources.Count; i++)
            {
                if (cantDespawnSources[i] == audioSource)
                    return false;
            }

            return true;
        }

        private IEnumerator IECrossfade(AudioSource oldSource, AudioSource newSource, float blendTime)
        {
            // The new source's current volume becomes its target; it starts at 0 and both volumes
            // move linearly. Mathf.Lerp clamps t at 1, so the last frame's overshoot lands exactly
            // on the end values.
            float newSourceVolume = newSource.volume;
            newSource.volume = 0;

            float currentTime = 0;
            float oldSourceStartVolume = oldSource.volume;

            while (currentTime < blendTime)
            {
                currentTime += Time.deltaTime;

                oldSource.volume = Mathf.Lerp(oldSourceStartVolume, 0, (currentTime / blendTime));
                newSource.volume = Mathf.Lerp(0, newSourceVolume, (currentTime / blendTime));

                yield return null;
            }

            newSource.volume = newSourceVolume;
            // With a blendTime of zero or less the loop never runs: the new source gets its volume
            // back at once and the old one returns to the pool immediately.
            DespawnSource(oldSource);
        }

        private IEnumerator IEFadeIn(AudioSource source, float fadeInTime)
        {
            // Listed for the whole fade so a FadeOut started meanwhile waits instead of fighting
            // this loop over the volume.
            cantDespawnSources.Add(source);

            float sourceVolume = source.volume;
            source.volume = 0;

            float currentTime = 0;

            while (currentTime < fadeInTime)
            {
                currentTime += Time.deltaTime;

                // Example: with fadeInTime 2 and a starting volume of 0.8, the volume is 0.2 after
                // 0.5 s.
                source.volume = Mathf.Lerp(0, sourceVolume, (currentTime / fadeInTime));

                yield return null;
            }

            cantDespawnSources.Remove(source);
        }

        private IEnumerator IEFadeOut(AudioSource source, float fadeOutTime, bool despawn)
        {
            // Waits frame by frame until no fade-in holds the source, then fades from whatever
            // volume the fade-in reached.
            while(CanDespawn(source) == false)
            {
                yield return null;
            }

            float start = source.volume;
            float currentTime = 0;

            while (currentTime < fadeOutTime)
            {
                currentTime += Time.deltaTime;

                source.volume = Mathf.Lerp(start, 0, (currentTime / fadeOutTime));

                yield return null;
            }

            // Forces exactly 0, which also covers a fadeOutTime of zero or less, where the loop
            // never runs.
            source.volume = 0;

            if (despawn)
            {
                DespawnSource(source);
            }
        }

        /// <summary>
        /// Be sure to expose a mixer group using its name in the editor first!
        /// </summary>
        private IEnumerator StartAudioMixerFade(AudioMixer audioMixer, string exposedParam, float duration, float targetVolume)
        {
            float currentTime = 0;
            float currentVol;
            // Mixer parameters are in decibels. The current value is converted to linear gain (for
            // example, -6 dB gives about 0.5) so the fade is interpolated in linear volume and
            // converted back each frame.
            audioMixer.GetFloat(exposedParam, out currentVol);
            currentVol = Mathf.Pow(10, currentVol / 20);
            // Clamped above 0 so Log10 stays finite: the floor 0.0001 maps to -80 dB and 1 maps to
            // 0 dB.
            float targetValue = Mathf.Clamp(targetVolume, 0.0001f, 1);

            while (currentTime < duration)
            {
                currentTime += Time.deltaTime;
                float newVal = Mathf.Lerp(currentVol, targetValue, currentTime / duration);
                audioMixer.SetFloat(exposedParam, Mathf.Log10(newVal) * 20);

                yield return null;
            }

            // Sets the exact target after the loop, which also covers a duration of zero or less.
            audioMixer.SetFloat(exposedParam, Mathf.Log10(targetValue) * 20);
        }

        /// <summary>
        /// Per-channel limiter: counts the one-shot sources registered for its mixer group and
        /// allows new one-shots while that count is below maxAudioLimit. On each tick it despawns
        /// sources that have been stopped for more than additionalDespawnTicks ticks.
        /// </summary>
        [System.Serializable]
        private class AudioMixerSettings
        {
            public string name = string.Empty;
            public AudioChannel audioChannel;
            public AudioMixerGroup audioMixer = null;
            public int maxAudioLimit = 10;
            /// <summary>
            /// Example: with 1, a source found stopped on one tick reaches count 1 and stays; on
            /// the next tick its count reaches 2 and it is despawned.
            /// </summary>
            public int additionalDespawnTicks = 1;

            private struct CurrentPlayingSources
            {
                public AudioSource audioSource;
                public int despawnTicks;
            }

            /// <summary>
            /// Each source counts against maxAudioLimit until OnUpdate despawns it or
            /// RemoveAudioSource drops it.
            /// </summary>
            private List<CurrentPlayingSources> currentPlayingSources = new List<CurrentPlayingSources>();

            public void AddAudioSource(AudioSource audioSource)
            {
                // Duplicates are not checked, so adding the same source twice counts it twice.
                currentPlayingSources.Add(new CurrentPlayingSources() { audioSource = audioSource, despawnTicks = 0 });
            }

            public void RemoveAudioSource(AudioSource audioSource)
            {
                for (int i = 0; i < currentPlayingSources.Count; i++)
                {
                    // Removes only the first matching entry.
                    if (currentPlayingSources[i].audioSource == audioSource)
                    {
                        currentPlayingSources.RemoveAt(i);
                        return;
                    }
                }
            }

            public bool CanPlayOneShot()
            {
                // Example: with maxAudioLimit 10, the tenth registered source makes this false
                // until an entry is removed.
                if (currentPlayingSources.Count < maxAudioLimit)
                {
                    return true;
                }

                return false;
            }

            public void OnUpdate()
            {
                // Iterates backwards so RemoveAt does not shift entries that are still to be
                // visited.
                for (int i = currentPlayingSources.Count - 1; i >= 0 ; i--)
                {
                    AudioSource audioSource = currentPlayingSources[i].audioSource;

                    if(audioSource.isPlaying == false)
                    {
                        // The count grows only on ticks where the source is not playing; it is not
                        // cleared if playback restarts.
                        int ticks = currentPlayingSources[i].despawnTicks + 1;

                        // List entries are struct copies, so the incremented count must be written
                        // back as a new value.
                        currentPlayingSources[i] = new CurrentPlayingSources() { audioSource = audioSource, despawnTicks = ticks };

                        if(currentPlayingSources[i].despawnTicks > additionalDespawnTicks)
                        {
                            currentPlayingSources.RemoveAt(i);
                            DespawnSource(audioSource);
                        }
                    }
                }
            }
        }
    }
}
