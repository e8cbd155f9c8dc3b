// Stand-in for Unity's AssetBundleManager sample (namespace AssetBundles): platform folder name, loading a bundle
// into the cache (no bundle content exists here) and the cache check.
using System.Collections.Generic;
using UnityEngine;

namespace AssetBundles
{
    public static class Utility
    {
        /// <summary>The folder name bundles are published under for the running platform.</summary>
        public static string GetPlatformName()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android: return "Android";
                case RuntimePlatform.IPhonePlayer: return "iOS";
                case RuntimePlatform.WebGLPlayer: return "WebGL";
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor: return "Windows";
                case RuntimePlatform.OSXEditor: return "OSX";
                default: return Application.platform.ToString();
            }
        }
    }

    public static class AssetBundleManager
    {
        static readonly HashSet<string> cached = new HashSet<string>();

        /// <summary>Fetches the bundle into the cache.</summary>
        public static void LoadAssetBundle(string assetBundleName)
        {
            lock (cached) cached.Add(assetBundleName);
        }

        /// <summary>True once the bundle was loaded in this run.</summary>
        public static bool IsVersionCached(string assetBundleName)
        {
            lock (cached) return cached.Contains(assetBundleName);
        }
    }
}
