/*
 * TriggerAudioSfx checks the channel limiter and the active state, then spawns a pooled one-shot:
 * a 2D source for Ui and Music, a 3D source at this position otherwise. It can then swap the
 * source's mixer group and copy spatial settings from a template AudioSource.
 * TriggerAudioButtonSfx plays a random global button sound, and TriggerToggleAudio plays the same
 * sound as TriggerAudioSfx whatever state is passed.
 */
using MyBox;
using UnityEngine;
using UnityEngine.Audio;

namespace SelviNia.Audio
{
    public class AudioTrigger : MonoBehaviour
    {
        [SerializeField] protected AudioChannel sfxChannel = AudioChannel.Ui;
        /// <summary>
        /// Template whose pitch and 3D settings are copied onto each spawned source; when null,
        /// AudioSystem's defaults stay.
        /// </summary>
        [SerializeField][ConditionalField(nameof(sfxChannel), false, AudioChannel.Custom)] private AudioSource audioSource = null;
        [SerializeField][ConditionalField(nameof(sfxChannel), false, AudioChannel.Custom)] private bool useAudioChannel = false;
        [SerializeField][ConditionalField(nameof(useAudioChannel))] private AudioMixerGroup audioChannel = null;
        [SerializeField] protected AudioClip sfxClip = null;
        [SerializeField] protected float volumeScale = 1;

        [SerializeField] protected bool checkGameObjectActiveState = true;

        public void TriggerToggleAudio(bool state)
        {
           TriggerAudioSfx();
        }

        public void TriggerAudioSfx()
        {
            if(AudioSystem.CanPlayOnShot(sfxChannel) == false)
            {
                return;
            }

            if (checkGameObjectActiveState == true && gameObject.activeInHierarchy == false)
            {
                return;
            }

            AudioSource sfxSource = null;

            // Custom, Sfx and any other channel take the 3D branch.
            if(sfxChannel == AudioChannel.Ui || sfxChannel == AudioChannel.Music)
            {
                sfxSource = AudioSystem.Spawn2DSourceOneShot(sfxClip, volumeScale, sfxChannel);
            }
            else
            {
                sfxSource = AudioSystem.Spawn3DSourceOneShot(transform.position, sfxClip, volumeScale, sfxChannel);
            }


            // Applied after the source was registered with its channel's limiter, so the source
            // still counts toward that channel's limit.
            if (useAudioChannel)
            {
                sfxSource.outputAudioMixerGroup = audioChannel;
                
            }

            // The copied values replace the pitch, rolloff and doppler AudioSystem set, for 2D
            // sources as well.
            if(audioSource != null)
            {
                sfxSource.pitch = audioSource.pitch;
                sfxSource.spatialBlend = audioSource.spatialBlend;
                sfxSource.rolloffMode = audioSource.rolloffMode;
                sfxSource.dopplerLevel = audioSource.dopplerLevel;
                sfxSource.spread = audioSource.spread;
                sfxSource.minDistance = audioSource.minDistance;
                sfxSource.maxDistance = audioSource.maxDistance;
            }
        }

        public void TriggerAudioButtonSfx()
        {
            // Unlike TriggerAudioSfx, this makes no limiter check before spawning.
            if(checkGameObjectActiveState == true && gameObject.activeInHierarchy == false)
            {
                return;
            }

            AudioSystem.Spawn2DSourceOneShot(AudioSystem.GetRandomButtonSFX(), AudioSystem.GetButtonVolume(), AudioChannel.Ui, AudioSystem.GetRandomButtonPitch());
        }
    }
}
