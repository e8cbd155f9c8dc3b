/*
 * Finds which asset bundle holds a requested asset by scanning the AssetbundleData rows in the
 * inherited dataMap. A row matches when three things hold: its assetName equals the last path
 * segment of the request, its assetPath contains the whole request ignoring case, and, if
 * extensions are given, its file extension appears in them. Among matches, bundles whose names
 * start with the active scene's name win.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.SceneManagement;

namespace GameData
{
    public class AssetbundleData : GameData<AssetbundleData>
    {
        public static string fileName = "AssetbundleData";

        void hineMe()
        {
            Dictionary<int, AssetbundleData> newData = new Dictionary<int, AssetbundleData>();
        }

        public string assetbundleName { get; set; }
        public string assetName { get; set; }
        public string assetPath { get; set; }


        public static string GetAssetBundleName(string assetName, string exts, out string realassetName)
        {
            realassetName = string.Empty;
            if (string.IsNullOrEmpty(assetName))
                return string.Empty;

            string sceneName = SceneManager.GetActiveScene().name.ToLower();

            realassetName = assetName;
            if (assetName.Contains("/"))
            {
                string[] segments = assetName.Split('/');
                realassetName = segments[segments.Length - 1];
            }

            string result = string.Empty;

            // The last matching row is kept. A bundle whose name starts with the lowercased active
            // scene name returns at once, so request "ui/btn" in scene "shop" prefers bundle
            // "shop_ui" over "common".
            foreach (AssetbundleData data in GameData<AssetbundleData>.dataMap.Values)
            {
                if (realassetName != data.assetName)
                    continue;
                if (!data.assetPath.ToLower().Contains(assetName.ToLower()))
                    continue;
                if (!string.IsNullOrEmpty(exts))
                {
                    // exts is searched as plain text, so "png,jpg" accepts extension "png". A path
                    // without an extension gives an empty string, which Contains accepts.
                    string ext = Path.GetExtension(data.assetPath).Replace(".", string.Empty);
                    if (!exts.ToLower().Contains(ext.ToLower()))
                        continue;
                }

                result = data.assetbundleName;

                if (data.assetbundleName.StartsWith(sceneName))
                    return result;
            }


            return result;
        }

        public static string GetAssetBundleName(string assetName, out string realassetName)
        {
            return GetAssetBundleName(assetName, string.Empty, out realassetName);
        }

        public static void Print()
        {
            foreach (AssetbundleData data in GameData<AssetbundleData>.dataMap.Values)
            {
                Utils.Logger.LogDebug("AssetbundleData", data.assetbundleName, data.assetName, data.assetPath);
            }
        }
    }
}
