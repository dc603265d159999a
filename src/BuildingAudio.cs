/*
 * Plays one-shot clips at this object's position on the Ui or Sfx channel, taking spatial and
 * pitch settings from one of two template AudioSources. A call is dropped when the channel limiter
 * refuses it or when the template or the clip is missing.
 */
using UnityEngine;

namespace SelviNia.Audio
{
    public class BuildingAudio : MonoBehaviour
    {
        [SerializeField] private AudioSource uiAudioSource = null;
        [SerializeField] private AudioSource sfxAudioSource = null;

        public void PlayOneShotUi(AudioClip clip, float volumeScale = 1, float pitch = 1)
        {
            if (AudioSystem.CanPlayOnShot(AudioChannel.Ui) == false)
            {
                return;
            }

            if (uiAudioSource != null && clip != null)
            {
                // Ui clips are spawned as 3D sources here, so they are heard from this object's
                // position.
                AudioSource audioSource = AudioSystem.Spawn3DSourceOneShot(transform.position, clip, volumeScale, AudioChannel.Ui, pitch);

                CopyAudioSettings(audioSource, uiAudioSource);


                // CopyAudioSettings overwrote the passed pitch with the template's, so a pitch
                // other than 1 is reapplied. Example: a template at 1.2 plays at 1.2 with pitch 1
                // and at 0.8 with pitch 0.8.
                if (pitch != 1)
                    audioSource.pitch = pitch;
            }
        }

        public void PlayOneShotSfx(AudioClip clip, float volumeScale = 1)
        {
            if (AudioSystem.CanPlayOnShot(AudioChannel.Sfx) == false)
            {
                return;
            }

            if (sfxAudioSource != null && clip != null)
            {
                AudioSource audioSource = AudioSystem.Spawn3DSourceOneShot(transform.position, clip, volumeScale, AudioChannel.Sfx);
                CopyAudioSettings(audioSource, sfxAudioSource);
            }
        }

        /// <summary>
        /// Overwrites the values AudioSystem gave the spawned source, including its linear rolloff
        /// and zero doppler.
        /// </summary>
        private void CopyAudioSettings(AudioSource spawnedAudioSource, AudioSource settingsAudioSource)
        {
            spawnedAudioSource.spatialBlend = settingsAudioSource.spatialBlend;
            spawnedAudioSource.rolloffMode = settingsAudioSource.rolloffMode;
            spawnedAudioSource.spread = settingsAudioSource.spread;
            spawnedAudioSource.minDistance = settingsAudioSource.minDistance;
            spawnedAudioSource.maxDistance = settingsAudioSource.maxDistance;
            spawnedAudioSource.dopplerLevel = settingsAudioSource.dopplerLevel;
            spawnedAudioSource.pitch = settingsAudioSource.pitch;
        }
    }
}
