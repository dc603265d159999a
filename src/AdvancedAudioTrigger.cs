/*
 * Spawns a pooled one-shot AudioSource through AudioSystem and then overrides its pitch, rolloff,
 * doppler, spread and distances with values set on this component, so no AudioSource has to be
 * preconfigured. TriggerAudio first asks the channel's limiter, then optionally requires this
 * object to be active. Ui and Music become 2D sources, and any other channel becomes a 3D source
 * at this object's position.
 */
using UnityEngine;

namespace SelviNia.Audio
{
    public class AdvancedAudioTrigger : MonoBehaviour
    {
        [Header("This audio trigger can be used to configure and spawn in one shot \naudio sources without the need of having a preconfigured audiosource!")]

        [Header("Base Settings")]
        [SerializeField] private AudioClip audioClip = null;
        [SerializeField][Tooltip("When using UI or Music channel they should be handled as a 2D source. SFX is by default a 3D source with the position of this object")] private AudioChannel audioChannel = AudioChannel.Sfx;
        /// <summary>
        /// Passed as the spawn volume; the source is not rescaled afterwards.
        /// </summary>
        [SerializeField] private float volume = 1;
        /// <summary>
        /// When true, TriggerAudio does nothing while this object is inactive in the hierarchy.
        /// </summary>
        [SerializeField] private bool checkGameObjectActiveState = true;

        [Header("Advanced Settings")]
        [SerializeField][Tooltip("Sets the frequency of the sound. Use this to slow down or speed up the sound.")] private float pitch = 1;
        [SerializeField][Tooltip("Sets how much this audiosource is treated as a 3D source. 3D sources are affected by spatial position and spread.If 3D Pan Level is 0, all spatial attenuation is ignored.")] private float spatialBlend = 1;
        [SerializeField][Tooltip("Which typ eof rolloff curve to use. CUSTOM not supported right now!")] private AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
        [SerializeField][Tooltip("Specifies how much the pitch is changed based on the relative velocity between Audiolistener and Audiosource.")] private float dopplerLevel = 0;
        [SerializeField][Tooltip("Sets the spread of a 3D sound in speaker space.")] private float spread = 1;
        /// <summary>
        /// Integer pair copied into minDistance (x) and maxDistance (y) after spawning; the default
        /// 1 and 500 match the values AudioSystem resets pooled sources to.
        /// </summary>
        [SerializeField][Tooltip("Within the min Distance (first value), the volume will stay at the loudest possible. Outside of this min Distance it begins to attenuate. Max Distance (second value) is the distance a sound stops attanuating at.")] private Vector2Int distance = new Vector2Int(1, 500);

        public void TriggerAudio()
        {
            // Checked before anything spawns: with the limiter on, a channel that is at its limit
            // or has no mixer settings entry drops the sound.
            if (!AudioSystem.CanPlayOnShot(audioChannel))
            {
                return;
            }

            if (checkGameObjectActiveState == true && gameObject.activeInHierarchy == false)
            {
                return;
            }

            AudioSource audioSource = null;

            if (audioChannel == AudioChannel.Ui || audioChannel == AudioChannel.Music)
            {
                audioSource = AudioSystem.Spawn2DSourceOneShot(audioClip, volume, audioChannel);
            }
            else
            {
                audioSource = AudioSystem.Spawn3DSourceOneShot(transform.position, audioClip, volume, audioChannel);
                // Only 3D sources take the spatial blend override; Ui and Music keep the flat
                // blend of their 2D source.
                audioSource.spatialBlend = spatialBlend;
            }

            // These overrides run after the spawn call has already started playback, so they take
            // effect on the playing source. They replace the linear rolloff and zero doppler
            // AudioSystem gives 3D sources, and they apply to 2D sources as well.
            audioSource.pitch = pitch;
            audioSource.rolloffMode = rolloffMode;
            audioSource.dopplerLevel = dopplerLevel;
            audioSource.spread = spread;

            audioSource.minDistance = distance.x;
            audioSource.maxDistance = distance.y;
        }
    }
}
