/*
 * Checks AudioSystem's static API and TimeTickSystem: pooling of spawned sources, per-channel
 * one-shot limits and despawn timing, button sounds, fades and crossfades of source and mixer
 * volume, and the per-second tick. Each test builds a new Scene and advances game time with
 * Scene.Run. It then checks the sources' fields, often several at once as one tuple.
 */
using System;
using SelviNia.TickSystem;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

namespace SelviNia.Audio.Tests
{
    public class AudioSystemTests
    {
        [Fact]
        public void ThePoolStartsWithCopiesOfThePrefabAndGrowsByFiveWhenEmpty()
        {
            Scene scene = new Scene(startPool: 2, prefab: true);
            Assert.Equal(2, scene.System.transform.childCount);
            Assert.Empty(scene.Spawned());

            // Pooled sources are copies of the prefab, named by Instantiate with (Clone) appended.
            Assert.Equal("Prefab(Clone)", AudioSystem.SpawnSource().gameObject.name);
            AudioSystem.SpawnSource();
            AudioSystem.SpawnSource();
            // The two pooled sources serve the first two spawns. The third finds the pool empty,
            // and growing it by five gives 2 + 5 = 7 children.
            Assert.Equal(7, scene.System.transform.childCount);
        }

        [Fact]
        public void Spawn3DSourceSetsAndPlaysAPlacedSource()
        {
            Scene scene = new Scene();
            AudioClip clip = Scene.Clip("Boom", 1);
            AudioSource source = AudioSystem.Spawn3DSource(new Vector3(1, 2, 3), clip, 0.5f, AudioChannel.Ui);

            Assert.Equal((clip, 0.5f, scene.Groups[AudioChannel.Ui]), (source.clip, source.volume, source.outputAudioMixerGroup));
            // A 3D source is expected to have full spatial blend, linear rolloff and no Doppler
            // shift.
            Assert.Equal((1f, AudioRolloffMode.Linear, 0f), (source.spatialBlend, source.rolloffMode, source.dopplerLevel));
            Assert.Equal(new Vector3(1, 2, 3), source.transform.position);
            Assert.True(source.isPlaying);
        }

        [Fact]
        public void Spawn2DSourceGivesAFlatSourceOnUiAndPlaysOnlyWhenAsked()
        {
            Scene scene = new Scene();
            AudioSource source = AudioSystem.Spawn2DSource(Scene.Clip("Beep", 1), 1, false);

            Assert.Equal((0f, AudioRolloffMode.Logarithmic), (source.spatialBlend, source.rolloffMode));
            Assert.Same(scene.Groups[AudioChannel.Ui], source.outputAudioMixerGroup);
            // With false the source is set up but not played, so isPlaying stays false.
            Assert.False(source.isPlaying);
        }

        [Fact]
        public void DespawnSourceResetsHidesAndReturnsTheSourceToThePool()
        {
            Scene scene = new Scene(startPool: 1);
            AudioSource source = AudioSystem.Spawn2DSourceOneShot(Scene.Clip("Beep", 1), 1, AudioChannel.Sfx, 2);
            source.transform.parent = new GameObject("Holder").transform;
            AudioSystem.DespawnSource(source);

            Assert.Equal((false, null, 1f), (source.gameObject.activeSelf, source.clip, source.pitch));
            Assert.Same(scene.System.transform, source.transform.parent);
            // With a pool of one, getting the same source back shows it returned to the pool
            // rather than a new one being made.
            Assert.Same(source, AudioSystem.SpawnSource());
        }

        [Fact]
        public void OneShotsFillTheirChannelAndAreDespawnedOnlyPastTheExtraTicks()
        {
            new Scene(limit: 2);
            AudioSource shortShot = AudioSystem.Spawn2DSourceOneShot(Scene.Clip("Short", 0.5f), 1, AudioChannel.Ui);
            AudioSystem.Spawn3DSourceOneShot(new Vector3(), Scene.Clip("Long", 9), 1, AudioChannel.Ui);
            // The limit of two holds per channel: two Ui one-shots fill Ui while Sfx stays open.
            Assert.False(AudioSystem.CanPlayOnShot(AudioChannel.Ui));
            Assert.True(AudioSystem.CanPlayOnShot(AudioChannel.Sfx));

            Scene.Run(0.75f);
            // The 0.5 s clip is still active at 0.75 s and gone by 1.75 s, so its despawn comes
            // some time after the clip ends.
            Assert.True(shortShot.gameObject.activeSelf);
            Scene.Run(1);
            Assert.False(shortShot.gameObject.activeSelf);
            Assert.True(AudioSystem.CanPlayOnShot(AudioChannel.Ui));

            AudioSource later = AudioSystem.Spawn2DSourceOneShot(Scene.Clip("Later", 0.5f), 1, AudioChannel.Sfx, false);
            Scene.Run(3);
            // A one-shot spawned with false here is expected to stay active after 3 s.
            Assert.True(later.gameObject.activeSelf);
        }

        [Fact]
        public void RemoveFromDespawnTimerStopsTrackingTheSource()
        {
            new Scene(limit: 1);
            AudioSource source = AudioSystem.Spawn2DSourceOneShot(Scene.Clip("Beep", 0.25f), 1, AudioChannel.Sfx);
            AudioSystem.RemoveFromDespawnTimer(source);

            // Removing frees the source's slot at once, even with a limit of one, and the source
            // stays active after its clip ends.
            Assert.True(AudioSystem.CanPlayOnShot(AudioChannel.Sfx));
            Scene.Run(3);
            Assert.True(source.gameObject.activeSelf);
        }

        [Fact]
        public void TheLimiterRefusesAChannelWithNoSettingsAndPassesEverythingWhenOff()
        {
            new Scene();
            // Master is expected to be refused here. With the limiter off, even a limit of 0 lets
            // every channel play.
            Assert.False(AudioSystem.CanPlayOnShot(AudioChannel.Master));

            new Scene(limit: 0, useAudioLimiter: false);
            Assert.True(AudioSystem.CanPlayOnShot(AudioChannel.Master));
            Assert.True(AudioSystem.CanPlayOnShot(AudioChannel.Sfx));
        }

        [Fact]
        public void ButtonSoundsComeFromTheGlobalSettingsWithAPitchAroundOne()
        {
            Scene scene = new Scene();
            Assert.Contains(AudioSystem.GetRandomButtonSFX(), scene.ButtonClips);
            Assert.Equal(0.1f, AudioSystem.GetButtonVolume());
            // The random pitch stays within 0.1 of 1.
            Assert.InRange(AudioSystem.GetRandomButtonPitch(), 0.9f, 1.1f);
        }

        [Fact]
        public void FadeInRisesToTheSourceVolumeAndIgnoresAZeroTime()
        {
            new Scene();
            AudioSource source = AudioSystem.Spawn2DSource(Scene.Clip("Song", 9), 0.8f, AudioChannel.Music);
            AudioSystem.FadeIn(source, 0);
            // A zero time puts the source's volume at 0.8 at once. A 1 s fade-in starts lower and
            // reaches 0.8 after a second of game time.
            Assert.Equal(0.8f, source.volume);

            AudioSystem.FadeIn(source, 1);
            Assert.True(source.volume < 0.8f);
            Scene.Run(1);
            Assert.Equal(0.8f, source.volume);
        }

        [Fact]
        public void FadeOutWaitsForARunningFadeInThenDespawns()
        {
            new Scene();
            AudioSource source = AudioSystem.Spawn2DSource(Scene.Clip("Song", 9), 1, AudioChannel.Music);
            AudioSystem.FadeIn(source, 1);
            AudioSystem.FadeOut(source, 0.5f, true);

            Scene.Run(0.75f);
            Assert.Equal((1f, true), (source.volume, source.gameObject.activeSelf));
            // 1.5 s in all covers the 1 s fade-in and the 0.5 s fade-out. Passing true despawns
            // the source at the end.
            Scene.Run(0.75f);
            Assert.Equal((0f, false), (source.volume, source.gameObject.activeSelf));

            AudioSource other = AudioSystem.Spawn2DSource(Scene.Clip("Other", 9), 1, AudioChannel.Music);
            AudioSystem.FadeOut(other, 0, false);
            Scene.Run(0.25f);
            // A zero-time fade-out silences the source at once, and with false it stays active.
            Assert.Equal((0f, true), (other.volume, other.gameObject.activeSelf));
        }

        [Fact]
        public void CrossfadeDespawnsTheOldSourceAndRaisesTheNewOne()
        {
            new Scene();
            AudioSource oldSource = AudioSystem.Spawn2DSource(Scene.Clip("Old", 9), 1, AudioChannel.Music);
            AudioSource newSource = AudioSystem.Spawn2DSource(Scene.Clip("New", 9), 0.6f, AudioChannel.Music);
            AudioSystem.Crossfade(oldSource, newSource, 1);

            Scene.Run(1);
            Assert.False(oldSource.gameObject.activeSelf);
            Assert.Equal((true, 0.6f), (newSource.gameObject.activeSelf, newSource.volume));

            AudioSource nextSource = AudioSystem.Spawn2DSource(Scene.Clip("Next", 9), 0.7f, AudioChannel.Music);
            // A zero-time crossfade puts the new source at its own volume within a quarter second.
            AudioSystem.Crossfade(newSource, nextSource, 0);
            Scene.Run(0.25f);
            Assert.Equal(0.7f, nextSource.volume);
        }

        [Fact]
        public void FadeAudioMixerVolumeEndsAtTheTargetInDecibels()
        {
            new Scene();
            AudioMixer mixer = new AudioMixer();
            mixer.SetFloat("MusicVolume", 0);
            AudioSystem.FadeAudioMixerVolume(mixer, "MusicVolume", 1, 0.1f);

            Scene.Run(1);
            mixer.GetFloat("MusicVolume", out float decibels);
            // Linear 0.1 over 1 s ends at 20 * log10(0.1) = -20 dB, checked to three decimal
            // places.
            Assert.Equal(-20, decibels, 3);

            AudioSystem.FadeAudioMixerVolume(mixer, "MusicVolume", 0, 1);
            Scene.Run(0.25f);
            mixer.GetFloat("MusicVolume", out decibels);
            // A zero duration jumps straight to linear 1, which is 20 * log10(1) = 0 dB.
            Assert.Equal(0, decibels, 3);
        }

        [Fact]
        public void TheTickSystemCallsAnActionOncePerSecondUntilItIsRemoved()
        {
            new Scene();
            int calls = 0;
            Action action = () => calls++;
            TimeTickSystem.Instance.Add(TickType.PerSecond, action);

            Scene.Run(3);
            // Each whole second of game time calls the action once. After Remove, the next two
            // seconds add no calls.
            Assert.Equal(3, calls);
            TimeTickSystem.Instance.Remove(TickType.PerSecond, action);
            Scene.Run(2);
            Assert.Equal(3, calls);
        }
    }
}
