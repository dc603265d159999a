/*
 * Checks the audio trigger components. Each is added to a new object at (2, 0, 0) through
 * Scene.Add, then its trigger method is called or its button click is invoked. Each test then
 * reads the pooled sources out of the AudioSystem pool, in pool order, and compares their clip,
 * volume, pitch, spatial blend, spatial settings, mixer group and position. The per-channel limit
 * passed to Scene decides when AudioSystem.CanPlayOnShot reports a channel as full.
 */
using StandIn;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

namespace SelviNia.Audio.Tests
{
    public class TriggerTests
    {
        /// <summary>
        /// A 1 s clip, created anew for each test instance and shared by the triggers under test.
        /// </summary>
        private readonly AudioClip clip = Scene.Clip("Ping", 1);

        [Fact]
        public void AudioTriggerPlaysAFlatOneShotOnUiAndAPlacedOneOnSfx()
        {
            // With a limit of one per channel, a single Sfx one-shot is enough to fill that
            // channel.
            Scene scene = new Scene(limit: 1);
            Scene.Add<AudioTrigger>("sfxClip", clip).TriggerAudioSfx();
            // Setting sfxChannel to Sfx makes this trigger play at its object's position with full
            // spatial blend, while the default trigger above plays flat on the Ui group.
            Scene.Add<AudioTrigger>("sfxClip", clip, "sfxChannel", AudioChannel.Sfx).TriggerToggleAudio(false);

            AudioSource flat = scene.Spawned()[0], placed = scene.Spawned()[1];
            Assert.Equal((clip, 0f, scene.Groups[AudioChannel.Ui]), (flat.clip, flat.spatialBlend, flat.outputAudioMixerGroup));
            Assert.Equal((clip, 1f, scene.Groups[AudioChannel.Sfx]), (placed.clip, placed.spatialBlend, placed.outputAudioMixerGroup));
            Assert.Equal(new Vector3(2, 0, 0), placed.transform.position);
            // The placed one-shot took the only Sfx slot, so no further Sfx one-shot is allowed.
            Assert.False(AudioSystem.CanPlayOnShot(AudioChannel.Sfx));
        }

        [Fact]
        public void CustomAudioTriggerTakesItsMixerGroupAndTheTemplatesSettings()
        {
            Scene scene = new Scene();
            AudioMixerGroup group = new AudioMixerGroup();
            // With useAudioChannel on, the trigger's own mixer group replaces the channel group,
            // and the pitch, blend, rolloff, doppler, spread and distances are copied from the
            // template source.
            Scene.Add<AudioTrigger>("sfxChannel", AudioChannel.Custom, "audioSource", Scene.Template(), "useAudioChannel", true, "audioChannel", group, "sfxClip", clip).TriggerAudioSfx();

            AudioSource source = Assert.Single(scene.Spawned());
            Assert.Same(group, source.outputAudioMixerGroup);
            // Template builds a new source each call, so the settings are compared as value tuples
            // rather than by reference.
            Assert.Equal(Scene.SpatialSettings(Scene.Template()), Scene.SpatialSettings(source));
        }

        [Fact]
        public void TriggersOnAnInactiveObjectPlayOnlyWhenTheyDoNotCheckIt()
        {
            Scene scene = new Scene();
            AudioTrigger trigger = Scene.Add<AudioTrigger>("sfxClip", clip);
            AdvancedAudioTrigger advanced = Scene.Add<AdvancedAudioTrigger>("audioClip", clip);
            SimpleAudioTrigger simple = Scene.Add<SimpleAudioTrigger>("sfxClip", clip);
            // The triggers stay activeSelf, but deactivating their shared parent makes them
            // inactive in the hierarchy.
            trigger.transform.parent = advanced.transform.parent = simple.transform.parent = new GameObject("Hidden").transform;
            trigger.transform.parent.gameObject.SetActive(false);

            trigger.TriggerAudioSfx();
            trigger.TriggerAudioButtonSfx();
            advanced.TriggerAudio();
            simple.TriggerAudioSfx();
            Assert.Empty(scene.Spawned());

            // Turning off checkGameObjectActiveState lets the same inactive trigger play.
            Serialized.Set(trigger, "checkGameObjectActiveState", false).TriggerAudioSfx();
            Assert.Single(scene.Spawned());
        }

        [Fact]
        public void ButtonSfxOfTheTriggersPlaysAGlobalButtonSoundOnUi()
        {
            // Every channel limit is zero, yet both button sounds still spawn a source.
            Scene scene = new Scene(limit: 0);
            Scene.Add<AudioTrigger>().TriggerAudioButtonSfx();
            Scene.Add<SimpleAudioTrigger>().TriggerAudioButtonSfx();

            Assert.Equal(2, scene.Spawned().Count);
            Assert.All(scene.Spawned(), source => Assert.Contains(source.clip, scene.ButtonClips));
            // Each button sound uses one of the scene's button clips at volume 0.1 on the Ui
            // group.
            Assert.All(scene.Spawned(), source => Assert.Equal((0.1f, scene.Groups[AudioChannel.Ui]), (source.volume, source.outputAudioMixerGroup)));
        }

        [Fact]
        public void AudioTriggerOnActivatePlaysEachTimeTheObjectIsEnabled()
        {
            Scene scene = new Scene();
            // Scene.Add enables the object once, which is the first play; disabling and enabling
            // it again gives the second.
            AudioTriggerOnActivate trigger = Scene.Add<AudioTriggerOnActivate>("sfxClip", clip, "sfxChannel", AudioChannel.Sfx);
            trigger.gameObject.SetActive(false);
            trigger.gameObject.SetActive(true);

            Assert.Equal(2, scene.Spawned().Count);
        }

        [Fact]
        public void SimpleAudioTriggerPlaysOnEnableOnlyWhenSetAndOnDemand()
        {
            Scene scene = new Scene();
            // Without onEnable, adding the trigger plays nothing until it is called.
            SimpleAudioTrigger trigger = Scene.Add<SimpleAudioTrigger>("sfxClip", clip);
            Assert.Empty(scene.Spawned());

            // This one plays as it is enabled; together with the call on the first trigger, that
            // makes two sources, both at the trigger position.
            Scene.Add<SimpleAudioTrigger>("sfxClip", clip, "onEnable", true);
            trigger.TriggerAudioSfx();
            Assert.Equal(2, scene.Spawned().Count);
            Assert.All(scene.Spawned(), source => Assert.Equal((clip, new Vector3(2, 0, 0)), (source.clip, source.transform.position)));
        }

        [Fact]
        public void AdvancedAudioTriggerAppliesItsSettingsToAOneShot()
        {
            Scene scene = new Scene(limit: 1);
            // The fields match the Template values, including distance (4, 40), which becomes the
            // minimum and maximum distance.
            Scene.Add<AdvancedAudioTrigger>("audioClip", clip, "pitch", 1.5f, "spatialBlend", 0.5f, "rolloffMode", AudioRolloffMode.Linear,
                "dopplerLevel", 0.2f, "spread", 30f, "distance", new Vector2Int(4, 40)).TriggerAudio();

            AudioSource source = Assert.Single(scene.Spawned());
            Assert.Equal(Scene.SpatialSettings(Scene.Template()), Scene.SpatialSettings(source));
            Assert.Equal((clip, new Vector3(2, 0, 0)), (source.clip, source.transform.position));
            // With a limit of one, the default channel of the advanced trigger has filled Sfx.
            Assert.False(AudioSystem.CanPlayOnShot(AudioChannel.Sfx));

            Scene.Add<AdvancedAudioTrigger>("audioClip", clip, "audioChannel", AudioChannel.Music).TriggerAudio();
            // Played on the Music channel, the one-shot is flat even though no blend was set.
            Assert.Equal(0f, scene.Spawned()[1].spatialBlend);
        }

        [Fact]
        public void AButtonClickPlaysTheDefaultButtonSoundOnUi()
        {
            Scene scene = new Scene();
            Scene.Add<AudioTriggerButton>().GetComponent<Button>().onClick.Invoke();

            AudioSource source = Assert.Single(scene.Spawned());
            Assert.Contains(source.clip, scene.ButtonClips);
            Assert.Same(scene.Groups[AudioChannel.Ui], source.outputAudioMixerGroup);
            // The default button sound is pitched somewhere between 0.9 and 1.1.
            Assert.InRange(source.pitch, 0.9f, 1.1f);
        }

        [Fact]
        public void AButtonWithItsOwnClipPlaysItOnSfxAndWithNeitherPlaysNothing()
        {
            Scene scene = new Scene();
            // With the default sound off and no clip of its own, the click plays nothing.
            Scene.Add<AudioTriggerButton>("playDefaultButtonSfx", false).GetComponent<Button>().onClick.Invoke();
            Assert.Empty(scene.Spawned());

            Scene.Add<AudioTriggerButton>("playDefaultButtonSfx", false, "uiSfx", clip, "volumeScale", 0.5f, "randomPitch", true,
                "pitchRange", new Vector2(1.5f, 2)).GetComponent<Button>().onClick.Invoke();
            AudioSource source = Assert.Single(scene.Spawned());
            // The button's own clip plays flat on the Sfx group at the given volume scale, with
            // the random pitch kept within pitchRange.
            Assert.Equal((clip, 0.5f, 0f, scene.Groups[AudioChannel.Sfx]), (source.clip, source.volume, source.spatialBlend, source.outputAudioMixerGroup));
            Assert.InRange(source.pitch, 1.5f, 2);
        }

        [Fact]
        public void BuildingAudioPlaysOneShotsAtTheBuildingWithItsTemplates()
        {
            Scene scene = new Scene();
            BuildingAudio building = Scene.Add<BuildingAudio>("uiAudioSource", Scene.Template(), "sfxAudioSource", Scene.Template());
            // The Ui call is given volume 0.5 and pitch 0.8, which override the template pitch
            // while its 4 and 40 distances stay.
            building.PlayOneShotUi(clip, 0.5f, 0.8f);
            building.PlayOneShotSfx(clip);

            AudioSource ui = scene.Spawned()[0], sfx = scene.Spawned()[1];
            Assert.Equal(Scene.SpatialSettings(Scene.Template()), Scene.SpatialSettings(sfx));
            Assert.Equal((0.8f, 4f, 40f, 0.5f), (ui.pitch, ui.minDistance, ui.maxDistance, ui.volume));
            Assert.Equal((scene.Groups[AudioChannel.Ui], scene.Groups[AudioChannel.Sfx]), (ui.outputAudioMixerGroup, sfx.outputAudioMixerGroup));
            // The Ui one-shot plays at the building's position, (2, 0, 0).
            Assert.Equal(new Vector3(2, 0, 0), ui.transform.position);
        }
    }
}
