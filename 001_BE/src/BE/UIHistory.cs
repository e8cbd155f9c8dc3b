/*
 * Pages through the slot play history. GetCashHistory, OpenPage, NextPage and PrePage only set
 * _page and ask slotMgr.SSGetHistory for it. The data returns through ShowHistory, which adopts
 * the server's page index and count, rebuilds the page buttons when the count changes, highlights
 * the current one and fills one row per record.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using KBEngine;
using Utils;
using RendaLia;

namespace BE
{
    public class UIHistory : MonoBehaviour
    {


        /// <summary>
        /// Page count last reported by the server. lstPage must hold at least this many items,
        /// since ShowPage indexes it up to nPage - 1.
        /// </summary>
        int nPage;
        public SlotGameMgr slotMgr;
        public List<UIHistoryItem> lstViews = new List<UIHistoryItem>();
        public List<PageNumberItem> lstPage = new List<PageNumberItem>();

        int _page = 1;
        void Start()
        {
            foreach (var item in lstViews)
            {
                item.SetActive(false);
            }
        }

        public void CloseRank()
        {
            SingletonMonoBehaviour<UIManager>.Instance.ShowPage("DefaultPage");
        }

        void UnitPage()
        {
            for (int i = 0; i < lstPage.Count; i++)
            {
                if (i < nPage)
                {
                    lstPage[i].gameObject.SetActive(true);
                    lstPage[i].SetActived(false);
                    // Removing before adding keeps a single OpenPage handler per button across
                    // repeated rebuilds.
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
            for (int i = 0; i < nPage; i++)
            {
                // Pages are 1-based and buttons 0-based, so page 3 lights button 2.
                lstPage[i].SetActived((_page - 1) == i);
            }
        }

        public void GetCashHistory(int Type)
        {
            // Type is not read; the request always restarts from page 1.
            _page = 1;
            GetHistory();
        }
        public void OpenPage(int page)
        {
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

        public void GetHistory()
        {
            if (slotMgr != null) slotMgr.SSGetHistory(_page);
        }

        public void ShowHistory(List<SlotHistory> lstDatas, int index, int maxPage)
        {
            int dataCount = lstDatas.Count;
            if (nPage != maxPage)
            {
                nPage = maxPage;
                UnitPage();
            }

            _page = index;
            ShowPage();

            for (int i = 0; i < lstViews.Count; i++)
            {
                // Records beyond lstViews.Count are not shown, and rows without a record are
                // hidden.
                if (i < dataCount)
                {
                    lstViews[i].SetActive(true);
                    lstViews[i].SetData(lstDatas[i]);
                }
                else
                {
                    lstViews[i].SetActive(false);
                }
            }

        }
    }
}
