using System;
using UnityEngine;

namespace SelviNia.AddressableUtilities
{
    public static class AddressablesHelper
    {
        /// <summary>
        /// Hands the clip to onLoaded when the load completes.
        /// </summary>
        public static void AsyncLoadAudioClip(AssetReferenceAudioClip assetReference, Action<AudioClip> onLoaded)
        {
            assetReference.LoadAssetAsync().Completed += (handle) => onLoaded(handle.Result);
        }
    }
}
