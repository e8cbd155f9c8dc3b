using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Loads scenes, prefabs and sprites for the game. With LocalConfig.useAssetBunlde off (as shipped)
/// everything comes from Resources and nothing needs downloading.
/// Progress callbacks get (stage, fraction): stage 0 while a scene loads, 1 once it has loaded.
/// </summary>
public class LoadAssets : SingletonMonoBehaviour<LoadAssets>
{
    public IEnumerator DoInit(Action onFinished)
    {
        if (LocalConfig.Ins.useAssetBunlde)
            Utils.Logger.LogWarning("LoadAssets", "asset bundles are not available; loading from Resources");
        yield return null;
        if (onFinished != null)
            onFinished();
    }

    /// <summary>Fetches the named bundles ahead of use; from Resources there is nothing to fetch.</summary>
    public void PreDownload(string[] assetNames, Action<bool> onFinished, Action<int, float> progress)
    {
        if (!LocalConfig.Ins.useAssetBunlde)
        {
            Finish(onFinished, true, progress);
            return;
        }
        StartCoroutine(Fetch(assetNames, onFinished, progress));
    }

    /// <summary>
    /// Fetches the bundle of a game before it is opened (from Resources it is always there): progress follows the
    /// transfer, then every tile hears UI.UIUpdate.DownloadDone with the bundle's name.
    /// </summary>
    public void DownloadAsset(string assetName, Action<bool> onFinished, Action<int, float> progress)
    {
        if (!LocalConfig.Ins.useAssetBunlde)
        {
            Finish(onFinished, true, progress);
            return;
        }
        StartCoroutine(Download(assetName, onFinished, progress));
    }

    IEnumerator Download(string assetName, Action<bool> onFinished, Action<int, float> progress)
    {
        string realName;
        string bundle = GameData.AssetbundleData.GetAssetBundleName(assetName, out realName);
        if (string.IsNullOrEmpty(bundle))
        {
            Utils.Logger.LogError("DownloadAsset", assetName, "has no asset bundle");
            if (onFinished != null)
                onFinished(false);
            yield break;
        }
        yield return Fetch(new[] { bundle }, onFinished, progress);
    }

    /// <summary>
    /// Fetches each bundle in turn from the resource server's folder for the platform, marks it cached and fires
    /// UI.UIUpdate.DownloadDone; calls back false at the first failed fetch.
    /// </summary>
    IEnumerator Fetch(string[] bundles, Action<bool> onFinished, Action<int, float> progress)
    {
        foreach (string bundle in bundles)
        {
            WWW www = new WWW(string.Format("{0}{1}/{2}", SystemConfig.Ins.ResourceUrl, AssetBundles.Utility.GetPlatformName(), bundle));
            while (!www.isDone)
            {
                if (progress != null)
                    progress(0, www.progress);
                yield return null;
            }
            if (!string.IsNullOrEmpty(www.error))
            {
                Utils.Logger.LogError("DownloadAsset", bundle, www.error);
                if (onFinished != null)
                    onFinished(false);
                yield break;
            }
            AssetBundles.AssetBundleManager.LoadAssetBundle(bundle);
            KBEngine.Event.fireOut(KBEngine.EventName.UI.UIUpdate.DownloadDone, bundle);
        }
        if (onFinished != null)
            onFinished(true);
    }

    public IEnumerator LoadSceneAsyn(string sceneName, bool additive, Action<bool> onFinished, Action<int, float> progress)
    {
        // Every caller loads a single scene (additive is always false).
        AsyncOperation operation = SceneManager.LoadSceneAsync(sceneName);
        if (operation == null)
        {
            Utils.Logger.LogError("LoadSceneAsyn", sceneName, "cannot be loaded");
            if (onFinished != null)
                onFinished(false);
            yield break;
        }
        while (!operation.isDone)
        {
            if (progress != null)
                progress(0, operation.progress);
            yield return null;
        }
        Finish(onFinished, true, progress);
    }

    public void LoadSprite(string spriteName, Action<Sprite> onFinished, Action<int, float> progress = null)
    {
        Sprite sprite = string.IsNullOrEmpty(spriteName) ? null : Resources.Load<Sprite>(spriteName);
        Finish(onFinished, sprite, progress);
    }

    public void LoadResouce<T>(string assetName, Action<T> onFinished, Action<int, float> progress = null) where T : UnityEngine.Object
    {
        T asset = Resources.Load<T>(assetName);
        if (asset == null)
            Utils.Logger.LogError("LoadResouce", assetName, "not found");
        Finish(onFinished, asset, progress);
    }

    /// <summary>Reports the last stage done, then hands the result on.</summary>
    static void Finish<T>(Action<T> onFinished, T result, Action<int, float> progress)
    {
        if (progress != null)
            progress(1, 1f);
        if (onFinished != null)
            onFinished(result);
    }

    /// <summary>Loads the prefab and hands back a new copy of it, or null when there is none.</summary>
    public void LoadInstantiateResouce(string prefabName, Action<GameObject> onFinished, Action<int, float> progress = null)
    {
        LoadResouce<GameObject>(prefabName, prefab =>
        {
            GameObject copy = prefab != null ? Instantiate(prefab) : null;
            if (onFinished != null)
                onFinished(copy);
        }, progress);
    }
}
