/*
 * Plays one-shot sounds for this object. TriggerAudioSfx spawns the configured clip as a 3D sound
 * at the object's position on its channel, and TriggerAudioButtonSfx plays a 2D button sound on
 * the Ui channel, taking the clip, volume and pitch from AudioSystem.
 */
using UnityEngine;

namespace SelviNia.Audio
{
    public class SimpleAudioTrigger : MonoBehaviour
    {
        [SerializeField] protected AudioClip sfxClip;
        [SerializeField] protected AudioChannel sfxChannel = AudioChannel.Ui;
        [SerializeField] protected bool onEnable;
        [SerializeField] protected float volume = 1f;
        [SerializeField] protected bool checkGameObjectActiveState = true;

        /// <summary>
        /// Runs on enable only when the onEnable field is set.
        /// </summary>
        private void OnEnable()
        {
            if (onEnable)
            {
                TriggerAudioSfx();
            }
        }

        public void TriggerAudioSfx()
        {
            // Only this 3D path asks AudioSystem.CanPlayOnShot about the channel; the button path
            // skips that check.
            if (!AudioSystem.CanPlayOnShot(sfxChannel))
            {
                return;
            }
            // With checkGameObjectActiveState off, the sound plays even while the object is
            // inactive in the hierarchy.
            if (!checkGameObjectActiveState || gameObject.activeInHierarchy)
            {
                AudioSystem.Spawn3DSourceOneShot(transform.position, sfxClip, volume, sfxChannel);
            }
        }

        public void TriggerAudioButtonSfx()
        {
            if (!checkGameObjectActiveState || gameObject.activeInHierarchy)
            {
                AudioSystem.Spawn2DSourceOneShot(AudioSystem.GetRandomButtonSFX(), AudioSystem.GetButtonVolume(), AudioChannel.Ui, AudioSystem.GetRandomButtonPitch());
            }
        }
    }
}
