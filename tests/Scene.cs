using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelviNia.TickSystem;
using StandIn;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelviNia.Audio.Tests
{
    /// <summary>
    /// The scene the tests share, built as the example builds it: a TimeTickSystem and an initialized
    /// AudioSystem with a mixer group and limit for each channel but Master, started by one frame.
    /// Frames are a quarter second, so ticks fall on whole seconds.
    /// </summary>
    public class Scene
    {
        public readonly Dictionary<AudioChannel, AudioMixerGroup> Groups = new Dictionary<AudioChannel, AudioMixerGroup>();
        public readonly AudioClip[] ButtonClips = { Clip("Click", 0.1f), Clip("Tap", 0.1f) };
        public readonly AudioSystem System;
        private readonly StringWriter log = new StringWriter();

        public Scene(int limit = 2, bool useAudioLimiter = true, int startPool = 3, bool prefab = false)
        {
            Engine.Reset();
            Console.SetOut(log);
            new GameObject("TimeTickSystem").AddComponent<TimeTickSystem>();
            GameObject audioSourcePrefab = prefab ? new GameObject("Prefab") : null;
            audioSourcePrefab?.AddComponent<AudioSource>();
            object[][] settings = new[] { AudioChannel.Music, AudioChannel.Sfx, AudioChannel.Ui, AudioChannel.Custom }
                .Select(channel => new object[] { "audioChannel", channel, "audioMixer", Groups[channel] = new AudioMixerGroup(), "maxAudioLimit", limit })
                .ToArray();
            System = Serialized.Set(new GameObject("AudioSystem").AddComponent<AudioSystem>(), "audioMixerSettings", settings,
                "useAudioLimiter", useAudioLimiter, "buttonsSfx", ButtonClips, "startPool", startPool, "audioSourcePrefab", audioSourcePrefab);
            System.Initialize();
            Engine.Step(0.25f);
        }

        public static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false);

        public static void Run(float seconds) => Engine.Run(seconds, 0.25f);

        /// <summary>
        /// Adds the component to a new object at (2, 0, 0) with its fields set before it is enabled.
        /// </summary>
        public static T Add<T>(params object[] fields) where T : Component
        {
            GameObject gameObject = new GameObject(typeof(T).Name);
            gameObject.SetActive(false);
            gameObject.transform.position = new Vector3(2, 0, 0);
            T component = Serialized.Set(gameObject.AddComponent<T>(), fields);
            gameObject.SetActive(true);
            return component;
        }

        public static AudioSource Template()
        {
            AudioSource template = new GameObject("Template").AddComponent<AudioSource>();
            (template.pitch, template.spatialBlend, template.rolloffMode, template.dopplerLevel, template.spread, template.minDistance, template.maxDistance) =
                (1.5f, 0.5f, AudioRolloffMode.Linear, 0.2f, 30, 4, 40);
            return template;
        }

        public static (float, float, AudioRolloffMode, float, float, float, float) SpatialSettings(AudioSource source) =>
            (source.pitch, source.spatialBlend, source.rolloffMode, source.dopplerLevel, source.spread, source.minDistance, source.maxDistance);

        /// <summary>
        /// The pooled sources that are out of the pool, in pool order.
        /// </summary>
        public List<AudioSource> Spawned() => Enumerable.Range(0, System.transform.childCount)
            .Select(i => System.transform.GetChild(i).GetComponent<AudioSource>())
            .Where(source => source.gameObject.activeSelf)
            .ToList();

        /// <summary>
        /// The names of the clips played so far, in order, as the stand-in prints them.
        /// </summary>
        public List<string> Played() => log.ToString().Split('\n').Where(line => line.Contains("] Play ")).Select(line => line.Split(' ')[2]).ToList();
    }
}
