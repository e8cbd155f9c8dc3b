// Stand-in for Unity's AssetBundleManager sample (namespace AssetBundles): platform folder name and the cache check.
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
        /// <summary>No bundle is ever downloaded here, so none is cached.</summary>
        public static bool IsVersionCached(string assetBundleName) => false;
    }
}
