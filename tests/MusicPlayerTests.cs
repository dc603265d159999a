/*
 * Drives MusicPlayer in the shared Scene, whose frames are a quarter second long. Each test sets
 * the player's serialized fields or calls Init and its play methods, then advances time with
 * Scene.Run. Results come from two places: the clip names written to the log when they play
 * (Scene.Played), and the pooled sources that are out of the AudioSystem pool (Scene.Spawned).
 * Every test builds a new Scene first, which resets the engine and the log.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelviNia.AddressableUtilities;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

namespace SelviNia.Audio.Tests
{
    public class MusicPlayerTests
    {
        [Fact]
        public void AutoStartPlaysALoadedStartClipAfterTheDelayThenLoopsWithoutRepeats()
        {
            Scene scene = new Scene();
            // Addressable clips are put in the catalog under their keys before the player is
            // added, so the asset references made from those keys can be resolved.
            Addressables.Catalog["start"] = Scene.Clip("Opening", 1);
            Addressables.Catalog["night"] = Scene.Clip("Night", 1);
            Scene.Add<MusicPlayer>("addressableStartClips", new List<AssetReferenceAudioClip> { new AssetReferenceAudioClip("start") },
                "addressableMusicClips", new List<AssetReferenceAudioClip> { new AssetReferenceAudioClip("night") },
                "musicClips", new List<AudioClip> { Scene.Clip("Day", 1) }, "autoStartMusicLoop", true, "autoStartMusicDelaySeconds", 1f,
                "pauseRange", new Vector2(0.25f, 0.5f));

            // The auto-start delay is one second, so after one second of frames nothing has played
            // yet.
            Scene.Run(1);
            Assert.Empty(scene.Played());
            Scene.Run(20);
            // Each clip lasts 1 s and pauses are 0.25 to 0.5 s, so one cycle takes about 1.25 to
            // 1.5 s and 20 s leaves room for well over eight plays.
            List<string> played = scene.Played();
            Assert.Equal("Opening", played[0]);
            Assert.True(played.Count > 8);
            // The pairs start at the second entry, which leaves the opening clip out: among the
            // loop clips Day and Night, no clip follows itself.
            Assert.All(played.Skip(1).Zip(played.Skip(2)), pair => Assert.NotEqual(pair.First, pair.Second));
        }

        [Fact]
        public void ALoopOverOneClipRepeatsIt()
        {
            Scene scene = new Scene();
            MusicPlayer player = Scene.Add<MusicPlayer>("startClips", new List<AudioClip> { Scene.Clip("Opening", 0.5f) });
            // The 0.5 passed second ends up as the source volume checked below. With 0.5 s clips
            // and a fixed 0.25 s pause, a cycle is about 0.75 s, so 6 s gives several plays on one
            // source.
            player.Init(new List<AudioClip> { Scene.Clip("Day", 0.5f) }, 0.5f, true, 0.25f, new Vector2(0.25f, 0.25f));

            Scene.Run(6);
            Assert.Equal(0.5f, Assert.Single(scene.Spawned()).volume);
            Assert.Equal("Opening", scene.Played()[0]);
            // With a single loop clip, Day must repeat back to back, unlike the two-clip loop in
            // the first test.
            Assert.True(scene.Played().Skip(1).Count(name => name == "Day") > 2);

            scene = new Scene();
            // With no start clips, the loop begins directly with Day.
            Scene.Add<MusicPlayer>().Init(new List<AudioClip> { Scene.Clip("Day", 0.5f) }, 1, true, 0.25f, new Vector2(0.25f, 0.25f));
            Scene.Run(2);
            Assert.Contains("Day", scene.Played());
        }

        [Fact]
        public void PlayMusicAfterDelayPlaysOnOneFlatMusicSourceThatIsNotRestartedWhilePlaying()
        {
            Scene scene = new Scene();
            MusicPlayer player = Scene.Add<MusicPlayer>();
            AudioClip day = Scene.Clip("Day", 1), night = Scene.Clip("Night", 1);
            // The task is kept so the test can check below that it completes once the delayed clip
            // has ended.
            Task played = player.PlayMusicAfterDelay(day, 0.5f, 0.4f);

            // After 0.25 s the 0.5 s delay has not passed; after 0.75 s in total, Day is on one
            // flat source routed to the Music group at volume 0.4.
            Scene.Run(0.25f);
            Assert.Empty(scene.Spawned());
            Scene.Run(0.5f);
            AudioSource source = Assert.Single(scene.Spawned());
            Assert.Equal((day, 0.4f, 0f, scene.Groups[AudioChannel.Music]), (source.clip, source.volume, source.spatialBlend, source.outputAudioMixerGroup));
            // While Day is still playing, the one-shot call returns 1 and the source keeps Day, so
            // the playing music is not replaced.
            Assert.Equal(1, player.PlayOneShotMusic(night));
            Assert.Same(day, source.clip);

            // Day lasts 1 s, so two more seconds are enough for it to end and for the task to
            // complete. The next one-shot then reuses the single music source for Night.
            Scene.Run(2);
            Assert.True(played.IsCompletedSuccessfully);
            player.PlayOneShotMusic(night);
            Assert.Equal((night, true), (Assert.Single(scene.Spawned()).clip, source.isPlaying));
        }

        [Fact]
        public void DestroyingThePlayerReleasesItsClipsAndCancelsEveryWait()
        {
            Scene scene = new Scene();
            Addressables.Catalog["night"] = Scene.Clip("Night", 1);
            AssetReferenceAudioClip night = new AssetReferenceAudioClip("night");
            MusicPlayer player = Scene.Add<MusicPlayer>("addressableMusicClips", new List<AssetReferenceAudioClip> { night },
                "startClips", new List<AudioClip> { Scene.Clip("Opening", 1) }, "autoStartMusicLoop", true, "autoStartMusicDelaySeconds", 0.5f,
                "pauseRange", new Vector2(0.5f, 0.5f));

            // After 1.5 s the Opening clip has played and the addressable Night clip is loaded.
            // Destroying the player unloads it, and in the following 5 s no pending wait plays
            // anything else.
            Scene.Run(1.5f);
            Assert.NotNull(night.Asset);
            Object.Destroy(player.gameObject);
            Assert.Null(night.Asset);
            Scene.Run(5);
            Assert.Equal(new[] { "Opening" }, scene.Played());
        }
    }
}
