/*
 * Fills a popup with the details of one match: its result, dice, totals, and two paged lists of
 * entries shown in lstTai and lstXiu, for either Cash_Ruby or Gold_Xu_Bac. Requests go through
 * UITaiXiuProcess: GetTXMatchInfo asks for the summary and GetTXMatchDetail for one page of
 * entries. UpdateMatchInfo and UpdateData take the results and draw them. _matchId, moneyType and
 * _curPage hold the request state. GetDetail sets them, OnEnable sends the requests, and paging or
 * currency changes resend GetHistory. OnDisable clears _matchId, so a match must be set again
 * before the next opening shows anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using KBEngine;
using UnityEngine;
using UnityEngine.UI;
using Utils;



public class ChiTietPhienMgr : SingletonMonoBehaviour<ChiTietPhienMgr>
{
    [SerializeField] private ChietTietPhienListUIView[] lstTai;
    [SerializeField] private ChietTietPhienListUIView[] lstXiu;

    [SerializeField] private Text txtPhien;

    [SerializeField] private Text txtTime;

    [SerializeField] private Text txtScore;

    [SerializeField] private Text TongHoanTai;

    [SerializeField] private Text TongDatTai;

    [SerializeField] private Text TongHoanXiu;

    [SerializeField] private Text TongDatXiu;

    [SerializeField] private Button btnRubby;
    [SerializeField] private Button btnXu;
    [SerializeField] private Image imgdice1;
    [SerializeField] private Image imgdice2;
    [SerializeField] private Image imgdice3;
    [SerializeField] private List<Sprite> mats;

    [SerializeField] private Transform taiTransform;
    [SerializeField] private Transform xiuTransform;

    private long _matchId = 0;


    public List<PageNumberItem> pages;
    public Button pagePre, pageNext;
    private int _curPage = 1;
    private CARDDEF.MONEY _moneyType;
    /// <summary>
    /// Setting the currency recolours the two currency buttons: the selected one gets a white
    /// background with black text, the other a black background with white text. Setting it does
    /// not request data by itself.
    /// </summary>
    private CARDDEF.MONEY moneyType
    {
        get { return _moneyType; }
        set
        {
            _moneyType = value;
            if (_moneyType == CARDDEF.MONEY.Gold_Xu_Bac)
            {
                btnXu.gameObject.GetComponent<Image>().color = Color.white;
                btnXu.transform.Find("Text").GetComponent<Text>().color = Color.black;
                btnRubby.gameObject.GetComponent<Image>().color = Color.black;
                btnRubby.transform.Find("Text").GetComponent<Text>().color = Color.white;
            }
            else
            {
                btnXu.gameObject.GetComponent<Image>().color = Color.black;
                btnXu.transform.Find("Text").GetComponent<Text>().color = Color.white;
                btnRubby.gameObject.GetComponent<Image>().color = Color.white;
                btnRubby.transform.Find("Text").GetComponent<Text>().color = Color.black;
            }
        }
    }

    /// <summary>
    /// Last summary received; UpdateTotal does nothing until it is set.
    /// </summary>
    private TaiXiuMatchInfo info;

    // Start is called before the first frame update 
    void Start()
    {
        // Both result markers start hidden until UpdateMatchInfo picks one.
        taiTransform.gameObject.SetActive(false);

        xiuTransform.gameObject.SetActive(false);
    }

    public void OpenRubyHistory()
    {
        moneyType = CARDDEF.MONEY.Cash_Ruby;
        _curPage = 1;
        GetHistory();
    }

    public void OpenGoldHistory()
    {
        moneyType = CARDDEF.MONEY.Gold_Xu_Bac;
        _curPage = 1;
        GetHistory();
    }

    /// <summary>
    /// Moves to the neighbouring match that UITaiXiuManager.GetMatchId returns for the isNext
    /// direction. The page is reset to 1 even when no match is open or the call returns 0 or less,
    /// and in those cases nothing else changes.
    /// </summary>
    public void OpenPhien(bool isNext)
    {
        _curPage = 1;
        if (_matchId > 0)
        {
            var matchID = BSingleton<UITaiXiuManager>.Instance.GetMatchId(_matchId, isNext);
            if (matchID > 0)
            {
                _matchId = matchID;
                OpenDetail();
            }
        }
    }

    /// <summary>
    /// Each activation requests data for _matchId. A _matchId of 0 sends nothing.
    /// </summary>
    void OnEnable()
    {
        OpenDetail();
    }

    void OnDisable()
    {
        _matchId = 0;
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Dice values index mats from 1, so a roll of 1 shows mats[0] and a 6 shows mats[5]. mats
    /// needs an entry for every face value that can arrive.
    /// </summary>
    public void UpdateMatchInfo(long matchId, TaiXiuMatchInfo _info)
    {
        BSingleton<UITaiXiuManager>.Instance.DisableEffectTaixiu();
        info = _info;
        txtPhien.text = info.matchID.ToString();
        txtTime.text = RendaLia.MIUtils.GetTime((int)info.matchTime, "dd/MM/yy HH:mm:ss");
        txtScore.text = info.score.ToString();
        if (info.isTai)
        {
            taiTransform.gameObject.SetActive(true);
            xiuTransform.gameObject.SetActive(false);
        }
        else
        {
            xiuTransform.gameObject.SetActive(true);
            taiTransform.gameObject.SetActive(false);
        }
        imgdice1.sprite = mats[info.dice1 - 1];
        imgdice2.sprite = mats[info.dice2 - 1];
        imgdice3.sprite = mats[info.dice3 - 1];
        UpdateTotal();
    }

    /// <summary>
    /// Uses the Cash fields of info for Cash_Ruby and the Gold fields for any other currency. Each
    /// value goes through its string form into a long before it is formatted.
    /// </summary>
    private void UpdateTotal()
    {
        if (info == null) return;
        if (moneyType == CARDDEF.MONEY.Cash_Ruby)
        {
            TongDatTai.text = Utilities.formatMoney(long.Parse(info.totalHiCashBet.ToString()));
            TongHoanTai.text = Utilities.formatMoney(long.Parse(info.totalHiCashRet.ToString()));
            TongDatXiu.text = Utilities.formatMoney(long.Parse(info.totalLowCashBet.ToString()));
            TongHoanXiu.text = Utilities.formatMoney(long.Parse(info.totalLowCashRet.ToString()));
        }
        else
        {
            TongDatTai.text = Utilities.formatMoney(long.Parse(info.totalHiGoldBet.ToString()));
            TongHoanTai.text = Utilities.formatMoney(long.Parse(info.totalHiGoldRet.ToString()));
            TongDatXiu.text = Utilities.formatMoney(long.Parse(info.totalLowGoldBet.ToString()));
            TongHoanXiu.text = Utilities.formatMoney(long.Parse(info.totalLowGoldRet.ToString()));
        }
    }

    /// <summary>
    /// Page count last laid out by UnitPage; it is 0 until the first UpdateData.
    /// </summary>
    private int nPage = 0;

    /// <summary>
    /// The page buttons are rebuilt only when maxPage changes. Every row view is hidden, then given
    /// an entry by index: with 8 views and 5 entries, views 0-4 get data and views 5-7 stay hidden.
    /// </summary>
    public void UpdateData(List<TaiXiuMatchDetail> lstLow, List<TaiXiuMatchDetail> lstHi, int page, int maxPage)
    {
        if (nPage != maxPage)
        {
            nPage = maxPage;
            UnitPage();
        }
        _curPage = page;
        ShowPage();
        for (var i = 0; i < lstTai.Length; i++)
        {
            lstTai[i].SetActive(false);
            if (i < lstHi.Count)
            {
                lstTai[i].UpdatePhien(lstHi[i]);
            }
        }
        for (var i = 0; i < lstXiu.Length; i++)
        {
            lstXiu[i].SetActive(false);
            if (i < lstLow.Count)
            {
                lstXiu[i].UpdatePhien(lstLow[i]);
            }
        }
        UpdateTotal();
    }

    /// <summary>
    /// Returns the popup to the LeanPool, but only while it is active.
    /// </summary>
    public void ClosePopup()
    {
        if (gameObject.activeSelf)
        {
            Lean.LeanPool.Despawn(gameObject);
        }
    }

    /// <summary>
    /// Takes the currency from UITaiXiuProcess.curMoneyType and starts at page 1. Requests go out
    /// at once only while the popup is active; otherwise OnEnable sends them.
    /// </summary>
    public void GetDetail(long matchID)
    {
        Utils.Logger.LogDebug("ChiTietPhienMgr.GetDetail", matchID);
        _curPage = 1;
        _matchId = matchID;
        moneyType = BSingleton<UITaiXiuProcess>.Instance.curMoneyType;
        if (gameObject.activeSelf)
        {
            OpenDetail();
        }
    }

    private void OpenDetail()
    {
        if (_matchId == 0) return;
        BSingleton<UITaiXiuProcess>.Instance.GetTXMatchInfo(_matchId);
        GetHistory();
    }

    /// <summary>
    /// Shows the first nPage page buttons, numbered from 1, and hides the rest. OpenPage is removed
    /// before it is added, so repeated layouts keep one handler per button. The previous and next
    /// buttons appear only when there is more than one page.
    /// </summary>
    private void UnitPage()
    {
        for (int i = 0; i < pages.Count; i++)
        {
            if (i < nPage)
            {
                pages[i].gameObject.SetActive(true);
                pages[i].SetActived(false);
                pages[i].OnClick -= OpenPage;
                pages[i].OnClick += OpenPage;
                pages[i].SetPage(i + 1);
            }
            else
            {
                pages[i].gameObject.SetActive(false);
            }
        }
        pagePre.gameObject.SetActive(nPage > 1);
        pageNext.gameObject.SetActive(nPage > 1);
    }

    /// <summary>
    /// Highlights only pages[_curPage - 1]; for example, page 3 highlights pages[2].
    /// </summary>
    private void ShowPage()
    {
        for (int i = 0; i < nPage; i++)
        {
            if ((_curPage - 1) != i)
            {
                pages[i].SetActived(false);
                continue;
            }
            pages[i].SetActived(true);
        }
    }

    public void OpenPage(int page)
    {
        _curPage = page;
        GetHistory();
    }

    /// <summary>
    /// Stays within 1..nPage. At the last page nothing is requested, and PrePage does the same at
    /// page 1.
    /// </summary>
    public void NextPage()
    {
        if (_curPage < nPage)
        {
            _curPage++;
            GetHistory();
        }
    }

    public void PrePage()
    {
        if (_curPage > 1)
        {
            _curPage--;
            GetHistory();
        }
    }

    /// <summary>
    /// Every page change and currency switch ends here, requesting one page for the current match,
    /// currency and page.
    /// </summary>
    public void GetHistory()
    {
        BSingleton<UITaiXiuProcess>.Instance.GetTXMatchDetail(_matchId, moneyType, _curPage);
    }
}
