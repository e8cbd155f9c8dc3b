/*
 * Drives the tabbed popup. OpenDefault selects a tab by switching on its toggle, whose position in
 * toggles matches the TabEnum value, and OpenTab shows that tab's object and passes a sub tab to
 * the store or history page. A requested sub tab waits in SubTab until OpenSubTab uses it, and
 * ClosePopup clears both fields before returning to the previous page.
 */
using RendaLia;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class PopupTabManager : BSingleton<PopupTabManager>
{
    public enum TabEnum
    {
        History,
        Private,
        Store,
        Inbox,
        Avatar,
        None
    }
    /// <summary>
    /// History values start at 0 and store values at 10, with None at 99, so the two groups never
    /// share a number.
    /// </summary>
    public enum SubTabEnum
    {
        //History
        History_PlayGold = 0,
        History_PlayCash = 1,
        History_TopupGold = 2,
        History_TopupCash = 3,
        History_PayCash = 4,

        //Store
        Store_NapRuby = 10,
        Store_NapBac = 11,
        Store_Daily = 12,
        Store_MuaThe = 13,
        Store_Cashout = 14,
        Store_FreeGift = 15,

        None = 99
    }

    [SerializeField]
    private GameObject avatarTabObject;
    [SerializeField]
    private GameObject historyTabObject;
    [SerializeField]
    private GameObject privateTabObject;
    [SerializeField]
    private GameObject storeTabObject;
    [SerializeField]
    private GameObject inboxTabObject;
    [SerializeField]
    private GameObject changePassObject;
    [SerializeField]
    private GameObject exitButton;
    [SerializeField]
    private Toggle[] toggles;

    TabEnum currentTab = TabEnum.None;
    SubTabEnum SubTab = SubTabEnum.None;

    public void OpenDefault(int tabEnum)
    {
        // The int overload always opens without a sub tab.
        SubTab = SubTabEnum.None;
        OpenDefault((TabEnum)tabEnum, SubTabEnum.None);
    }

    public void ClosePopup()
    {
        if (!gameObject.activeSelf)
            return;
        Action onClose = () =>
        {
            SubTab = SubTabEnum.None;
            currentTab = TabEnum.None;
            UIManager.Instance.ShowPreviousPage();
        };
        onClose();

    }

    public void OpenDefault(TabEnum tabEnum, SubTabEnum subTab = SubTabEnum.None)
    {
        SubTab = subTab;
        // While the avatar tab is showing, any OpenDefault call closes the popup instead of
        // switching tabs.
        if (currentTab == TabEnum.Avatar)
        {
            ClosePopup();
            return;
        }
        foreach (var v in toggles)
            v.isOn = false;
        // Tabs with no toggle go straight to OpenTab; with four toggles, Avatar (4) takes this
        // path. SubTab was already set above, so passing None here still keeps the requested sub
        // tab.
        if ((int)tabEnum < toggles.Length)
        {
            toggles[(int)tabEnum].isOn = true;
            currentTab = tabEnum;
        }
        else
        {
            OpenTab(tabEnum, SubTabEnum.None);
        }
    }




    public void OpenTab(TabEnum tab, SubTabEnum subTab = SubTabEnum.None)
    {
        // Reopening the current tab returns early, so its sub tab does not change.
        if (currentTab == tab)
            return;
        Action onSwitchTab = () =>
        {
            // None keeps whatever OpenDefault stored in SubTab.
            if (subTab != SubTabEnum.None)
                SubTab = subTab;
            currentTab = tab;
            avatarTabObject.SetActive(currentTab == TabEnum.Avatar);
            changePassObject.SetActive(false);
            historyTabObject.SetActive(currentTab == TabEnum.History);
            privateTabObject.SetActive(currentTab == TabEnum.Private);
            storeTabObject.SetActive(currentTab == TabEnum.Store);
            inboxTabObject.SetActive(currentTab == TabEnum.Inbox);
            OpenSubTab();
        };
        onSwitchTab();
    }

    public void OpenSubTab()
    {
        switch (currentTab)
        {
            case TabEnum.Store:
                // Without a request, the store opens on Store_NapRuby and history opens on
                // History_PlayCash.
                if (SubTab == SubTabEnum.None)
                    SubTab = SubTabEnum.Store_NapRuby;
                BSingleton<MarketTab>.Instance.OpenTab(SubTab);
                break;
            case TabEnum.History:
                if (SubTab == SubTabEnum.None)
                    SubTab = SubTabEnum.History_PlayCash;

                BSingleton<HistoryMgr>.Instance.OpenTab(SubTab);
                break;
            default:
                break;
        }
        // Reset so the next open falls back to the default sub tab.
        SubTab = SubTabEnum.None;
    }

    public void InitCardData(string partnerName, string Serial, string Code)
    {
        StartCoroutine(WaitForInitCardData(partnerName, Serial, Code));
    }

    IEnumerator WaitForInitCardData(string partnerName, string Serial, string Code)
    {
        // Polls once a second until the market has finished loading, then opens its VNCard page
        // and fills in the card details.
        while (BSingleton<MarketTab>.Instance.isLoading)
        {
            yield return new WaitForSeconds(1f);
        }
        BSingleton<MarketTab>.Instance.OpenTab("VNCard", false, () =>
            {
                BSingleton<VNCard>.Instance.FillData(partnerName, Serial, Code);
            });
    }
}
