// Stand-in for Unity's Addressables package: not its code, only the members that the own code calls.
// Keys and assets come from Addressables.Catalog, which the scene's host fills; a load completes on
// the next frame.
using System;
using System.Collections.Generic;
using StandIn;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public class AsyncOperationHandle<TObject>
    {
        public TObject Result { get; private set; }
        public event Action<AsyncOperationHandle<TObject>> Completed;

        internal void Complete(TObject result)
        {
            Result = result;
            Completed?.Invoke(this);
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        /// <summary>
        /// Stand-in only: the assets by key, as the host's content catalog holds them.
        /// </summary>
        public static readonly Dictionary<string, Object> Catalog = new Dictionary<string, Object>();
    }

    public class AssetReferenceT<TObject> where TObject : Object
    {
        private readonly string key;

        public AssetReferenceT(string guid)
        {
            key = guid;
        }

        /// <summary>
        /// The loaded asset, null until a load completes and after ReleaseAsset.
        /// </summary>
        public Object Asset { get; private set; }

        public AsyncOperationHandle<TObject> LoadAssetAsync()
        {
            AsyncOperationHandle<TObject> handle = new AsyncOperationHandle<TObject>();
            Engine.NextFrame(() =>
            {
                Addressables.Catalog.TryGetValue(key, out Object asset);
                Asset = asset;
                handle.Complete(asset as TObject);
            });
            return handle;
        }

        public void ReleaseAsset() => Asset = null;
    }
}
