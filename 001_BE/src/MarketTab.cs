using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The store tab of the account popup: its buttons (MarketButtonItem) pick a page, and each page
/// is a prefab loaded once by name into tabContent and then shown or hidden.
/// </summary>
public class MarketTab : BSingleton<MarketTab>
{
    /// <summary>Where the store pages are placed.</summary>
    [SerializeField]
    Transform tabContent;

    /// <summary>Seconds a page may take to report it is ready before the store stops waiting.</summary>
    const float OpenTimeout = 3f;

    Dictionary<string, GameObject> tabs = new Dictionary<string, GameObject>();
    string currentTab = null;
    /// <summary>The page last asked for: it is shown once loaded, even if it reported ready while loading.</summary>
    string wantedTab = null;
    string pendingTab = null;
    Action pendingOpened = null;

    /// <summary>True from OpenTab until the page is shown and has reported it is ready.</summary>
    public bool isLoading { get; private set; }

    /// <summary>
    /// Selects the store button of a sub-tab (the first allowed button when none matches); the
    /// button then opens its page. Buttons hide themselves only in their Start, so the store gate
    /// is asked here too.
    /// </summary>
    public void OpenTab(PopupTabManager.SubTabEnum subTab)
    {
        MarketButtonItem[] buttons = GetComponentsInChildren<MarketButtonItem>(true);
        MarketButtonItem pick = Array.Find(buttons, b => b.subTab == subTab && MarketMgr.Ins.isAllow(b.prefabName));
        if (pick == null)
        {
            pick = Array.Find(buttons, b => MarketMgr.Ins.isAllow(b.prefabName));
        }
        if (pick == null)
        {
            return;
        }
        if (pick.toggleButton != null && !pick.toggleButton.isOn)
        {
            pick.toggleButton.isOn = true;
        }
        else
        {
            pick.OnClick(true);
        }
    }

    /// <summary>
    /// Shows the page named prefab (only a page the store gate allows), loading it the first time.
    /// If it is already shown it is shown again only when the currency changed, so it reloads its
    /// packages. onOpened runs once the page reports it is ready (OnOpenTabFinish) or after
    /// OpenTimeout.
    /// </summary>
    public void OpenTab(string prefab, bool moneyChanged, Action onOpened)
    {
        if (!MarketMgr.Ins.isAllow(prefab))
        {
            Utils.Logger.LogInfo("MarketTab: not allowed", prefab);
            return;
        }
        if (currentTab == prefab && tabs.ContainsKey(prefab) && tabs[prefab].activeSelf && !moneyChanged)
        {
            if (onOpened != null)
            {
                onOpened();
            }
            return;
        }
        isLoading = true;
        wantedTab = prefab;
        pendingTab = prefab;
        pendingOpened = onOpened;
        // The others are hidden first: the page asked for enables after their OnDisable cleared MarketMgr's callbacks.
        foreach (KeyValuePair<string, GameObject> tab in tabs)
        {
            if (tab.Key != prefab && tab.Value)
            {
                tab.Value.SetActive(false);
            }
        }
        GameObject page;
        if (tabs.TryGetValue(prefab, out page) && page)
        {
            ShowPage(prefab, page);
            return;
        }
        SingletonMonoBehaviour<LoadAssets>.Instance.LoadInstantiateResouce(prefab, (GameObject go) =>
        {
            if (!go)
            {
                Utils.Logger.LogError("MarketTab: no page", prefab);
                if (wantedTab == prefab && pendingTab == prefab)
                {
                    EndLoading(false);
                }
                return;
            }
            // A fresh copy is already enabled: it stays so only when it is the page asked for.
            go.SetActive(wantedTab == prefab);
            if (tabContent != null)
            {
                go.transform.SetParent(tabContent);
            }
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            tabs[prefab] = go;
            if (wantedTab == prefab)
            {
                ShowPage(prefab, go);
            }
        });
    }

    void ShowPage(string prefab, GameObject page)
    {
        // Re-enabling makes a shown page rebuild for the current currency.
        if (currentTab == prefab)
        {
            page.SetActive(false);
        }
        currentTab = prefab;
        page.SetActive(true);
        if (pendingTab == prefab)
        {
            if (isActiveAndEnabled)
            {
                StartCoroutine(WaitOpenTimeout(prefab));
            }
            else
            {
                EndLoading(true);
            }
        }
    }

    IEnumerator WaitOpenTimeout(string prefab)
    {
        yield return new WaitForSeconds(OpenTimeout);
        if (pendingTab == prefab)
        {
            EndLoading(true);
        }
    }

    /// <summary>Called by a page when its data is in place.</summary>
    public void OnOpenTabFinish(string prefab)
    {
        if (pendingTab == prefab)
        {
            EndLoading(true);
        }
    }

    void EndLoading(bool opened)
    {
        Action done = pendingOpened;
        pendingTab = null;
        pendingOpened = null;
        isLoading = false;
        if (opened && done != null)
        {
            done();
        }
    }
}
