/*
 * Plays background music through one lazily spawned 2D source on the Music channel. Start begins
 * loading the addressable clips, and each load callback appends its clip to the start or music
 * list and bumps a counter. With auto start on, the loop polls that counter until all clips have
 * arrived, then plays a random start clip after the configured delay. After that it repeats: wait
 * a random pause, pick a music clip whose name differs from the previous one, play it, and wait
 * its length. Every wait shares one cancellation source, which OnDestroy cancels before releasing
 * the addressable assets.
 */
using MyBox;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SelviNia.AddressableUtilities;
using SelviNia.Utilities;
using UnityEngine;

namespace SelviNia.Audio
{
    public class MusicPlayer : MonoBehaviour
    {
        [Header("Addressables")]
        [SerializeField] private List<AssetReferenceAudioClip> addressableStartClips = new List<AssetReferenceAudioClip>();
        [SerializeField] private List<AssetReferenceAudioClip> addressableMusicClips = new List<AssetReferenceAudioClip>();
        [SerializeField] private List<AudioClip> startClips = new List<AudioClip>();
        [SerializeField] private List<AudioClip> musicClips = new List<AudioClip>();
        [SerializeField] private float musicVolumeScale = 1f;
        [SerializeField] private bool autoStartMusicLoop;
        [SerializeField, ConditionalField(nameof(autoStartMusicLoop), false)] private float autoStartMusicDelaySeconds = 5f;
        [SerializeField, Min(0f), Tooltip("The time between music tracks")]
        private Vector2 pauseRange;

        /// <summary>
        /// Created on the first non-null clip and reused for every later track.
        /// </summary>
        private AudioSource spawnedAudioSource;
        /// <summary>
        /// Incremented by each load callback; AutoStartMusicLoop compares it with the total
        /// addressable count to tell when loading is done.
        /// </summary>
        private int loadedClipsCount;
        /// <summary>
        /// Shared by every wait in this class and cancelled only in OnDestroy.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        private string lastTrackName = string.Empty;

        /// <summary>
        /// Overwrites the inspector values. autoStartMusicLoop is read only in Start, so call this
        /// before Start for it to matter. The passed list is then the one Start appends loaded
        /// addressable music clips to.
        /// </summary>
        public void Init(List<AudioClip> musicClips, float musicVolume, bool autoStart, float autoStartDelay, Vector2 pauseRange)
        {
            this.musicClips = musicClips;
            musicVolumeScale = musicVolume;
            autoStartMusicLoop = autoStart;
            autoStartMusicDelaySeconds = autoStartDelay;
            this.pauseRange = pauseRange;
        }

        private void LoadAudioClips()
        {
            for (int i = 0; i < addressableStartClips.Count; i++)
            {
                // Clips are appended in the order the callbacks run, not in inspector order.
                AddressablesHelper.AsyncLoadAudioClip(addressableStartClips[i], (clip) =>
                {
                    startClips.Add(clip);
                    loadedClipsCount++;
                });
            }

            for (int j = 0; j < addressableMusicClips.Count; j++)
            {
                AddressablesHelper.AsyncLoadAudioClip(addressableMusicClips[j], (clip) =>
                {
                    musicClips.Add(clip);
                    loadedClipsCount++;
                });
            }
        }

        private void UnloadAudioClips()
        {
            for (int i = 0; i < addressableStartClips.Count; i++)
            {
                addressableStartClips[i].ReleaseAsset();
            }
            for (int i = 0; i < addressableMusicClips.Count; i++)
            {
                addressableMusicClips[i].ReleaseAsset();
            }
        }

        private void Start()
        {
            // Loading starts first so AutoStartMusicLoop has a count to wait on; the returned loop
            // task is not awaited.
            LoadAudioClips();

            if (autoStartMusicLoop)
            {
                AutoStartMusicLoop();
            }
        }

        /// <summary>
        /// Picks the opening clip at random and records its name so the first looped clip does not
        /// repeat it. An empty start list gives no opening clip, so the loop follows the delay alone.
        /// Waits first until every addressable clip has loaded.
        /// </summary>
        private async Task AutoStartMusicLoop()
        {
            // Yields with a zero delay each pass; if a load never calls back, the count never
            // reaches the total and polling continues.
            while (loadedClipsCount < addressableStartClips.Count + addressableMusicClips.Count)
            {
                await TaskHelper.WaitOrCancel(TaskHelper.DelayTask(0f), cancellationTokenSource);
            }

            var startClip = startClips.GetRandomObjectFromList();
            if (startClip != null)
            {
                lastTrackName = startClip.name;
            }

            await PlayMusicAfterDelay(startClip, autoStartMusicDelaySeconds, musicVolumeScale);
            // Not awaited, so the loop runs on its own; its first gap comes from pauseRange alone
            // because additionalDelay is 0.
            TaskHelper.LogExceptions(TaskHelper.WaitOrCancel(LoopRandomMusicAfterRandomDelay(musicClips, 0f, musicVolumeScale), cancellationTokenSource));
        }

        public async Task PlayMusicAfterDelay(AudioClip musicClip, float delay, float musicVolumeScale = 1f)
        {
            await TaskHelper.WaitOrCancel(TaskHelper.DelayTask(delay), cancellationTokenSource);
            // Waiting for the returned clip length holds the caller until the track has had time
            // to finish, so a 180-second clip holds this await for 180 seconds. A null clip
            // returns 0 and passes straight through.
            await TaskHelper.WaitOrCancel(TaskHelper.DelayTask(PlayOneShotMusic(musicClip, musicVolumeScale)), cancellationTokenSource);
        }

        public async Task LoopRandomMusicAfterRandomDelay(List<AudioClip> musicClips, float additionalDelay = 0f, float musicVolumeScale = 1f)
        {
            // The pause is drawn between pauseRange.x and pauseRange.y, then lengthened by
            // additionalDelay.
            await TaskHelper.WaitOrCancel(TaskHelper.DelayTask(Helper.RandomRange(pauseRange.x, pauseRange.y) + additionalDelay), cancellationTokenSource);

            AudioClip loopedClip;

            // With a single clip, exclusion would never find another name, so that clip repeats;
            // an empty list gives no clip and the loop waits for the next pass.
            if (this.musicClips.Count <= 1)
            {
                loopedClip = this.musicClips.GetRandomObjectFromList();
            }
            else
            {
                loopedClip = GetRandomAudioClipExcludePrevious();
            }

            await TaskHelper.WaitOrCancel(TaskHelper.DelayTask(PlayOneShotMusic(loopedClip, musicVolumeScale)), cancellationTokenSource);
            // Each pass starts the next without awaiting it, so the chain continues until the
            // shared token is cancelled, with exceptions logged.
            TaskHelper.LogExceptions(TaskHelper.WaitOrCancel(LoopRandomMusicAfterRandomDelay(musicClips, 0f, musicVolumeScale), cancellationTokenSource));
        }

        public float PlayOneShotMusic(AudioClip musicClip, float volumeScale = 1f)
        {
            if (musicClip != null)
            {
                if (spawnedAudioSource == null)
                {
                    // volumeScale takes effect only here at the first spawn; later calls reuse
                    // this source at that volume.
                    spawnedAudioSource = AudioSystem.Spawn2DSource(musicClip, volumeScale, AudioChannel.Music);
                }
                // If a track is still playing, the new clip is not started, but its length is
                // still returned and waited on.
                if (!spawnedAudioSource.isPlaying)
                {
                    spawnedAudioSource.clip = musicClip;
                    spawnedAudioSource.Play();
                }

                return musicClip.length;
            }
            return 0f;
        }

        private AudioClip GetRandomAudioClipExcludePrevious()
        {
            //There is a case that the list only has one track, which would lead to an endless loop. This is handled before the call of this function
            var randomIndex = Helper.RandomRange(0, musicClips.Count);
            // Compares by name, so distinct clips sharing a name count as one track; with
            // lastTrackName B and clips A, B, C, any roll of B is drawn again.
            while (musicClips[randomIndex].name == lastTrackName)
            {
                randomIndex = Helper.RandomRange(0, musicClips.Count);
            }

            lastTrackName = musicClips[randomIndex].name;
            return musicClips[randomIndex];
        }

        private void OnDestroy()
        {
            // Cancels the shared token first, then releases each addressable reference.
            cancellationTokenSource.Cancel();
            UnloadAudioClips();
        }
    }
}
