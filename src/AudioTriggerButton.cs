/*
 * Plays a sound whenever the required Button is clicked. The sound is either AudioSystem's random
 * global button clip, with its default volume and random pitch on the Ui channel, or a clip set
 * here, played on the Sfx channel with an optional random pitch. The click listener is added in
 * Awake and removed in OnDestroy.
 */
using MyBox;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.Audio
{
    [RequireComponent(typeof(Button))]
    public class AudioTriggerButton : MonoBehaviour
    {
        [SerializeField] private bool playDefaultButtonSfx = true;
        [SerializeField] [ConditionalField(nameof(playDefaultButtonSfx), true)] private AudioClip uiSfx = null;
        [SerializeField] [ConditionalField(nameof(playDefaultButtonSfx), true)] protected float volumeScale = 1;
        [SerializeField] [ConditionalField(nameof(playDefaultButtonSfx), true)] private bool randomPitch = false;
        [SerializeField] [ConditionalField(nameof(randomPitch), false)]private Vector2 pitchRange = new Vector2(0.9f, 1.1f);
        private Button button = null;

        private void Awake()
        {
            if(button == null)
            {
                button = GetComponent<Button>();
                button.onClick.AddListener(TriggerAudioOnClick);
            }           
        }

        private void OnDestroy()
        {
            if (button != null)
            {
                button.onClick.RemoveListener(TriggerAudioOnClick);
            }
        }

        private void TriggerAudioOnClick()
        {
            if (playDefaultButtonSfx)
            {
                AudioSystem.Spawn2DSourceOneShot(AudioSystem.GetRandomButtonSFX(), AudioSystem.GetButtonVolume(), AudioChannel.Ui, AudioSystem.GetRandomButtonPitch());

                return;
            }

            // With the default sound off and no clip set, a click plays nothing.
            if (uiSfx != null)
            {
                float pitch = 1;

                // Random.Range on floats includes both ends, so the default range gives pitches
                // from 0.9 to 1.1.
                if(randomPitch)
                    pitch = Random.Range(pitchRange.x, pitchRange.y);

                AudioSystem.Spawn2DSourceOneShot(uiSfx, volumeScale, AudioChannel.Sfx, pitch);
            }                   
        }
    }
}
