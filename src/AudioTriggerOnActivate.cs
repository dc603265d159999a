/*
 * Plays the inherited trigger's sound each time this component is enabled.
 */
using UnityEngine;

namespace SelviNia.Audio
{
    public class AudioTriggerOnActivate : AudioTrigger
    {
        private void OnEnable()
        {
            TriggerAudioSfx();
        }
    }
}
