/*
 * Keeps a list of UIPanel components and switches between named pages, each a set of panels to
 * show plus panels to leave alone. Start collects the panels and shows the default page, unless a
 * scene other than "Start" is active before ClientApp is initialised. Panels not yet in the list
 * are loaded as prefabs through LoadAssets, stretched over the canvas for their module type and
 * added to the list. The wait panel is shown while they load. currentPage and previousPage record
 * history for going back, and Update raises onScreenResize when the screen size changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class UIManager : SingletonMonoBehaviour<UIManager> {

    /// <summary>
    /// ShowPage shows the panels in panels and leaves ignoring_panels as they are. A soundtrack of
    /// "-" keeps the current music, and timeScale is applied only when setTimeScale is set.
    /// </summary>
    [Serializable]
    public class Page {
        public string name;
        public bool default_page;
        public List<UIPanel> panels = new List<UIPanel>();
        public List<UIPanel> ignoring_panels = new List<UIPanel>();
        public string soundtrack = "-";

        public bool setTimeScale = true;
        public float timeScale = 1f;
    }
    public delegate void Action();
    public static Action onScreenResize = () => { };
    public static Action<string> onFinishedPage = (a) => {};

    string currentPage;
    string previousPage;

    public List<Transform> UImodules = new List<Transform>();
    public List<UIPanel> panels = new List<UIPanel>();
    public enum UIModuleType { Main, MiniGame, Popup, Effect };
    /// <summary>
    /// Matches the lower-cased enum name as a substring, so Popup matches a module named
    /// "PopupCanvas". With no match it falls back to the first module, so UImodules must not be
    /// empty.
    /// </summary>
    public Transform GetCanvas(UIModuleType mtype)
    {
        var text = mtype.ToString().ToLower();
        foreach (var item in UImodules)
        {
            Utils.Logger.LogDebug(item.name.ToLower(), text);
            if (item.name.ToLower().Contains(text))
                return item;
        }
        return UImodules[0];
    }

    public GameObject FindPanel(string panelName)
    {
        // The match ignores case, unlike ShowPanel, ClosePanel and ShowPage, which compare names
        // exactly.
        UIPanel panel = panels.Find((x) => { return x.name.ToLower() == panelName.ToLower(); });
        if(panel != null)
            return panel.gameObject;
        else return null;
    }
    public void LoadPanel(string prefabName, UIModuleType mtype, Action<bool, UIPanel> onFinished)
    {
        var panel = panels.Find((x) => { return x.name.ToLower() == prefabName.ToLower(); });
        // A panel already in the list is handed back at once without loading, and any wait panel
        // is closed.
        if ( panel != null)
        {
            if (onFinished != null)
                onFinished(true, panel);
            CloseWaitPanel();
        }
        else
        {
            // Deferred so the wait panel can be shown first; ShowWaitPanel runs this after showing
            // it.
            System.Action loadAction = () =>
            {
                SingletonMonoBehaviour<LoadAssets>.Instance.LoadInstantiateResouce(prefabName, loadedObj =>
                {
                    if (loadedObj != null)
                    {
                        loadedObj.transform.SetParent(GetCanvas(mtype));
                        var rect = loadedObj.GetComponent<RectTransform>();
                        // Anchors from 0 to 1 with zero offsets stretch the panel to fill its
                        // canvas.
                        rect.anchorMax = Vector2.one;
                        rect.anchorMin = Vector2.zero;
                        rect.offsetMax = Vector2.zero;
                        rect.offsetMin = Vector2.zero;
                        loadedObj.transform.localScale = Vector3.one;

                        UIPanel onjPanel = loadedObj.GetComponent<UIPanel>();
                        if (onjPanel == null)
                            onjPanel = loadedObj.AddComponent<UIPanel>();
                        // Renaming to prefabName lets the name lookups here find the loaded panel
                        // on later calls.
                        onjPanel.name = prefabName;
                        panels.Add(onjPanel);
                        // Moving it to the last sibling draws it above the canvas's other
                        // children.
                        loadedObj.transform.SetAsLastSibling();
                        if (onFinished != null)
                            onFinished(true, onjPanel);
                    }
                    else
                    {
                        if (onFinished != null)
                            onFinished(false, null);
                    }
                    // Loading the wait panel itself leaves it to the load it was shown for.
                    if (prefabName != "WaitPanel")
                        CloseWaitPanel();
                }, null);
            };
            // The wait panel loads directly, because ShowWaitPanel would otherwise call LoadPanel
            // for it again.
            if (prefabName != "WaitPanel")
                ShowWaitPanel(0, loadAction);
            else
                loadAction();
        }
    }

    public void ClosePrefab(string prefabName)
    {
        ClosePanel(prefabName);
    }

    void Start()
    {
        ArraysConvertation();

        ShowPageDefault();
    }

    void ShowPageDefault()
    {

        var scnName = SceneManager.GetActiveScene().name;

        // Outside "Start", an uninitialised ClientApp sends the player back to that scene and no
        // page is shown.
        if (scnName != "Start")
        {
            if (ClientApp.Ins == null || !ClientApp.Ins.isInit)
            {
                SceneManager.LoadSceneAsync("Start");
                return;
            }
        }

        var defPage = GetDefaultPage();
        if (defPage != null)
            ShowPage(defPage, true);
    }
    public override void Awake()
    {
        base.Awake();
        // Records the starting size so Update reacts only to a later change.
        screenSize = new Vector2(Screen.width, Screen.height);
    }

    Vector2 screenSize;

    void Update()
    {
        if (screenSize != new Vector2(Screen.width, Screen.height))
        {
            screenSize = new Vector2(Screen.width, Screen.height);
            onScreenResize();
        }
    }

    public void ArraysConvertation()
    {
        // The list is rebuilt from scratch. A panel under both this object and a module is found
        // twice, so Distinct removes the duplicates. Sorting by name happens only in the editor.
        panels = new List<UIPanel>();
        panels.AddRange(GetComponentsInChildren<UIPanel>(true));
        foreach (var item in UImodules)
            if (item != null && item.GetComponentsInChildren<UIPanel>(true) != null)
                panels.AddRange(item.GetComponentsInChildren<UIPanel>(true));

        if (Application.isEditor)
            panels.Sort(delegate (UIPanel a, UIPanel b) { return string.Compare(a.name, b.name); });

        panels = panels.Distinct().ToList();

    }

    public void ShowPanel(string panelName, Action<bool> onfinish = null)
    {
        // Every panel with the name is shown, while ClosePanel hides only the first one it finds.
        foreach (var item in panels)
            if (item.name == panelName)
                item.SetVisible(true, false, onfinish);
    }
    public void ClosePanel(string panelName, Action<bool> onfinish = null)
    {
        foreach (var item in panels)
            if (item.name == panelName)
            {
                item.SetVisible(false, false, onfinish);
                break;
            }
    }

    public void ShowPage(Page page, bool immediate = false, Action<bool> onfinish = null)
    {
        // While UIPanel.uiAnimation is above zero, the request is dropped and onfinish is never
        // called.
        if (UIPanel.uiAnimation > 0)
            return;
        // Asking for the page already current reports success without changing anything.
        if (currentPage == page.name)
        {
            if (onfinish != null)
                onfinish(true);
            return;
        }
        if (pages == null)
            return;
        previousPage = currentPage;
        currentPage = page.name;

        // Panels outside the page are hidden unless ignored by it or frozen. onfinish goes to
        // every SetVisible call, so it may run once per panel.
        foreach (var item in panels)
        {
            if (item == null)
                continue;
            if (page.panels.Contains(item))
                item.SetVisible(true, immediate, onfinish);
            else if (!page.ignoring_panels.Contains(item) && !item.freez)
                item.SetVisible(false, immediate, onfinish);
        }
        // Raised right after the SetVisible calls are made.
        onFinishedPage(page.name);
        if (page.soundtrack != "-" && page.soundtrack != SingletonMonoBehaviour<AudioManager>.Instance.currentTrack)
            SingletonMonoBehaviour<AudioManager>.Instance.PlayMusic(page.soundtrack);

        if (page.setTimeScale)
            Time.timeScale = page.timeScale;
    }
    public void ShowPage(string page_name)
    {
        ShowPage(page_name, false, null);
    }
    public void ShowPage(string page_name, Action<bool> onfinish = null)
    {
        ShowPage(page_name, false, onfinish);
    }

    public List<Page> pages = new List<Page>();
    /// <summary>
    /// Hides the page's panels immediately and makes previousPage current again, but only if at
    /// least one of its panels is in the list.
    /// </summary>
    public void CloseMiniPage(string page_name)
    {
        var page = pages.Find(x => x.name == page_name);
        if (page != null)
        {
            foreach (var item in panels)
            {
                if (page.panels.Contains(item))
                {
                    item.SetVisible(false, true, null);
                    currentPage = previousPage;
                }
            }
        }
        else
        {
            Debug.LogError("Can't find " + page_name);
        }
    }

    IEnumerator ShowPageDelay(string page_name)
    {
        yield return new WaitForSeconds(0.5f);
        ShowPage(page_name);
    }

    public void ShowPage(string page_name, bool immediate, Action<bool> onfinish = null)
    {
        var page = pages.Find(x => x.name == page_name);
        // An unknown name falls back to "MainMenuPage"; the error is logged only when that is
        // missing too.
        page = page == null ? pages.Find(x => x.name == "MainMenuPage") : page;

        if (page != null)
            ShowPage(page, immediate, onfinish);
        else
            Debug.LogError("Can't find " + page_name);
    }

    /// <summary>
    /// ShowPage does not hide a frozen panel.
    /// </summary>
    public void FreezPanel(string panel_name, bool value = true)
    {
        var panel = panels.Find(x => x.name == panel_name);
        if (panel != null)
            panel.freez = value;
    }

    public void SetPanelVisible(string panel_name, bool visible, bool immediate = false, Action<bool> onfinish = null)
    {
        UIPanel panel = panels.Find(x => x.name == panel_name);
        if (panel)
            panel.SetVisible(visible, immediate, onfinish);
        else
            Utils.Logger.LogDebug("SetPanelVisible ", "Can't find panel_name: ", panel_name, visible, immediate);
    }

    public void HideAll()
    {
        foreach (var item in panels)
            item.SetVisible(false, false, null);
    }

    /// <summary>
    /// With no history it shows the default page instead.
    /// </summary>
    public void ShowPreviousPage()
    {
        if (previousPage != null)
            ShowPage(previousPage);
        else
            ShowPage(GetDefaultPage());
    }

    public string GetCurrentPage()
    {
        return currentPage;
    }

    public Page GetDefaultPage()
    {
        return pages.Find(x => x.default_page == true);
    }

    public void ApplicationQuit(){
        Application.Quit();
    }

    /// <summary>
    /// Loads the wait panel first if it is not in the list. finish runs only after the panel is
    /// found or loaded, and a timeOut above zero starts a timer that closes it again.
    /// </summary>
    public static void ShowWaitPanel(uint timeOut = 0, System.Action finish = null)
    {
        System.Action actShow = () =>
        {
            SingletonMonoBehaviour<UIManager>.Instance.ShowPanel("WaitPanel");
            if (timeOut > 0)
                Utils.TimerHeap.AddTimer(timeOut, 0, () =>
               {
                   SingletonMonoBehaviour<UIManager>.Instance.ClosePanel("WaitPanel");
               });
            if (finish != null)
                finish();
        };
        var onjPanel = SingletonMonoBehaviour<UIManager>.Instance.FindPanel("WaitPanel");
        if (onjPanel == null)
            SingletonMonoBehaviour<UIManager>.Instance.LoadPanel("WaitPanel", UIManager.UIModuleType.Popup, (loaded, panel) =>
            {
                if (loaded)
                    actShow();
            });
        else
            actShow();
    }

    public static void CloseWaitPanel()
    {
        SingletonMonoBehaviour<UIManager>.Instance.ClosePanel("WaitPanel");
    }
}
