using UnityEngine;
using UnityEngine.AddressableAssets;

namespace SelviNia.AddressableUtilities
{
    /// <summary>
    /// An addressable reference that only takes AudioClips.
    /// </summary>
    [System.Serializable]
    public class AssetReferenceAudioClip : AssetReferenceT<AudioClip>
    {
        public AssetReferenceAudioClip(string guid) : base(guid)
        {
        }
    }
}
