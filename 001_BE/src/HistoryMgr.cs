/*
 * Shows one type of history at a time as a paged list, fetched from the server one page per
 * request. Awake hides any rows and page buttons already assigned. Start loads ten "HistoryItem"
 * rows only when none were assigned. Picking a type or a page stores it in curType and _page, then
 * GetHistory shows the wait panel and fires a request event. The reply reaches OnGetHistory only
 * while this object is enabled. It resets the page buttons when the page count changes, lights the
 * current page, fills one row per entry and closes the wait panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class HistoryMgr : BSingleton<HistoryMgr>
{
    public enum Htype
    {
        PlayGold=0,
        PlayCash=1,
        TopupGold=2,
        TopupCash=3,
        PayCash=4,
        None=32
    }
    public Transform contentParrent;
    public List<HistoryTabButton> buttons;
    public List<HistoryListItemView> lstViews = new List<HistoryListItemView>();
    public List<PageNumberItem> lstPage = new List<PageNumberItem>();
    private int _page = -1; // default
    private int nPage;
    /// <summary>
    /// Starting at None lets the first GetCashHistory call for any other type pass the equality
    /// check and fetch.
    /// </summary>
    private Htype curType = Htype.None;
    protected override void Awake()
    {
        base.Awake();
        foreach (HistoryListItemView v in lstViews)
        {
            v.SetActive(false);
        }
        for (int i = 0; i < lstPage.Count; i++)
        {
            lstPage[i].gameObject.SetActive(false);
        }
    }
    void Start()
    {
        if (lstViews.Count == 0)
        {
            // Each row is added in whatever order its load callback runs, so the list order need
            // not match the number in the row's name.
            for (int i = 0; i < 10; i++)
            {
                // A fresh copy per pass keeps each callback's name from reading the shared loop
                // variable after the loop has moved on.
                int index = i;
                SingletonMonoBehaviour<LoadAssets>.Instance.LoadInstantiateResouce("HistoryItem", (obj) =>
                {
                    if (obj != null)
                    {
                        obj.name = "HistoryItem" + index.ToString();
                        obj.transform.SetParent(this.contentParrent);
                        obj.transform.localScale = Vector3.one;
                        obj.SetActive(false);
                        lstViews.Add(obj.GetComponent<HistoryListItemView>());
                    }

                }, null);
            }
        }
    }
    public void OpenTab(PopupTabManager.SubTabEnum tab)
    {
        //open tab
        foreach (HistoryTabButton tabButton in buttons)
        {
            if (tabButton.subTab == tab && tabButton.gameObject.activeSelf)
            {
                // Setting isOn to true when it is already true changes nothing, so the click
                // handler is called directly to reopen the tab.
                if (tabButton.getButton().isOn)
                {
                    tabButton.OnClick(true);
                }
                else
                {
                    tabButton.getButton().isOn = true;
                }
            }
        }
    }
    /// <summary>
    /// Shows the first nPage buttons, numbered from 1, and hides the rest; for example, nPage 3
    /// with five buttons shows pages 1 to 3 and hides two. Removing the handler before adding it
    /// keeps exactly one OpenPage handler per button across repeated calls.
    /// </summary>
    void UnitPage()
    {
        for (int i = 0; i < lstPage.Count; i++)
        {
            if (i < nPage)
            {
                lstPage[i].gameObject.SetActive(true);
                lstPage[i].SetActived(false);
                lstPage[i].OnClick -= OpenPage;
                lstPage[i].OnClick += OpenPage;
                lstPage[i].SetPage(i + 1);
            }
            else
            {
                lstPage[i].gameObject.SetActive(false);
            }
        }
    }
    void ShowPage()
    {
        Utils.Logger.LogDebug(_page, nPage);
        // Pages beyond lstPage.Count have no button to light, as in UnitPage.
        for (int i = 0; i < nPage && i < lstPage.Count; i++)
        {
            // Pages are 1-based and buttons 0-based, so _page 2 lights lstPage[1].
            lstPage[i].SetActived((_page - 1 == i));
        }
    }
    public void GetCashHistory(Htype Type)
    {
        // Choosing the shown type again fetches nothing; a new type always restarts at page 1.
        if (curType == Type)
            return;
        curType = Type;
        _page = 1;
        GetHistory();
    }
    public void OpenPage(int page)
    {
        if (_page == page)
            return;
        _page = page;
        GetHistory();
    }
    public void NextPage()
    {
        if (_page < nPage)
        {
            _page++;
            GetHistory();
        }
    }
    public void PrePage()
    {
        if (_page > 1)
        {
            _page--;
            GetHistory();
        }
    }
    // Update is called once per frame
    void Update()
    {

    }

    void OnEnable()
    {
        // The handler is found by its method name, so renaming OnGetHistory stops replies from
        // arriving.
        KBEngine.Event.registerOut(KBEngine.EventName.UI.History.OnGetHistory, this, "OnGetHistory");
    }

    void OnDisable()
    {
        KBEngine.Event.deregisterOut(KBEngine.EventName.UI.History.OnGetHistory, this, "OnGetHistory");
    }

    void GetHistory()
    {
        // Closed again at the end of OnGetHistory.
        UIManager.ShowWaitPanel(5000, null);
        KBEngine.Event.fireIn(KBEngine.EventName.Avatar.GetHistory, (byte)curType, (short)_page);
    }
    public void OnGetHistory(byte htype, List<KBEngine.HISTORY_DATA> lstDatas, int index, int maxPage)
    {
        int count = lstDatas.Count;
        Utils.Logger.Info("UI OnGetHistory htype: " + htype + ", count: " + count + ", index:" + index + ", maxPage:" + maxPage, true);
        // Buttons are rebuilt only when the server's page count differs from the last one seen.
        if (nPage != maxPage)
        {
            nPage = maxPage;
            UnitPage();
        }
        // The page the server reports replaces the requested one, so the highlight follows the
        // reply.
        _page = index;
        ShowPage();
        for (int i = 0; i < lstViews.Count; i++)
        {
            // Entries beyond the row count are not shown, and rows beyond the entry count are
            // hidden.
            if (i < count)
            {
                lstViews[i].SetActive(true);
                lstViews[i].SetData(lstDatas[i], curType);
            }
            else
            {
                lstViews[i].SetActive(false);
            }
        }
        UIManager.CloseWaitPanel();
    }


}
