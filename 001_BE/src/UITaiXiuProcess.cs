/*
 * Follows one mini game for the client, passing server events to UITaiXiuManager and sending bet
 * and query requests. The money type selects which table is followed. The first enable picks
 * Cash_Ruby, and a later enable requests the current table again. Changing the money type removes
 * the old listener, resolves a new service id, clears the cached info, asks for history and adds a
 * listener for the new type. Live updates for any other money type are dropped. curState ensures
 * each phase's UI setup runs only when the state changes, and bets are sent only while the cached
 * info is in BET.
 */
using UnityEngine;

public class UITaiXiuProcess : BSingleton<UITaiXiuProcess>
{
    /// <summary>
    /// NONE means no table has been followed yet, and OnEnable uses it to detect the first enable.
    /// The value is kept across disable and enable.
    /// </summary>
    private KBEngine.CARDDEF.MONEY moneyType = KBEngine.CARDDEF.MONEY.NONE;

    public KBEngine.CARDDEF.MONEY curMoneyType
    {
        get
        {
            return moneyType;
        }
    }

    /// <summary>
    /// Comes from MiniServices whenever the money type changes, and is sent with each bet. The
    /// listener requests send the game type and money type instead.
    /// </summary>
    private ushort serviceId;

    /// <summary>
    /// The last info received for the followed money type. UpdateServices clears it to null, which
    /// makes isBet false until new info arrives.
    /// </summary>
    private KBEngine.TAIXIU_INFO taixiuinfo;
    /// <summary>
    /// The state last applied to the UI. It is reset to NONE on every table change and on disable,
    /// so the next info message runs its phase setup again.
    /// </summary>
    private KBEngine.CARDDEF.TAIXIU_STATE curState = KBEngine.CARDDEF.TAIXIU_STATE.NONE;

    private KBEngine.GameType curGame = KBEngine.GameType.TAIXIU;
    void Start()
    {
        // Duplicates are detected only in Start, after their OnEnable has already subscribed and
        // sent listener requests.
        if (UnityEngine.Object.FindObjectsOfType(this.GetType()).Length > 1)
            Destroy(this.gameObject);
    }
    private void installEvents()
    {
        KBEngine.Event.registerOut(KBEngine.EventName.UI.TAIXIU.AddTXInfoListenerResp, this, "AddTXInfoListenerResp");
        KBEngine.Event.registerOut(KBEngine.EventName.UI.TAIXIU.OnGetTXInfo, this, "OnGetTXInfo");
        KBEngine.Event.registerOut(KBEngine.EventName.UI.TAIXIU.OnGetTXResult, this, "OnGetTXResult");
        KBEngine.Event.registerOut(KBEngine.EventName.UI.TAIXIU.OnGetTXBetInfo, this, "OnGetTXBetInfo");
        // The history, match detail and match info responses go to methods whose names differ from
        // the event names, starting with On.
        KBEngine.Event.registerOut(KBEngine.EventName.UI.TAIXIU.GetTXHistoryResp, this, "OnGetTXHistory");
        KBEngine.Event.registerOut(KBEngine.EventName.UI.TAIXIU.GetTXMatchDetailResp, this, "OnGetTXMatchDetail");
        KBEngine.Event.registerOut(KBEngine.EventName.UI.TAIXIU.GetTXMatchInfoResp, this, "OnGetTXMatchInfo");

        KBEngine.Event.registerOut(KBEngine.EventName.UI.Base.OnLeaveService, this, "OnLeaveService");
    }
    private void UninstallEvents()
    {
        KBEngine.Event.deregisterOut(KBEngine.EventName.UI.TAIXIU.AddTXInfoListenerResp, this, "AddTXInfoListenerResp");
        KBEngine.Event.deregisterOut(KBEngine.EventName.UI.TAIXIU.OnGetTXInfo, this, "OnGetTXInfo");
        KBEngine.Event.deregisterOut(KBEngine.EventName.UI.TAIXIU.OnGetTXResult, this, "OnGetTXResult");
        KBEngine.Event.deregisterOut(KBEngine.EventName.UI.TAIXIU.OnGetTXBetInfo, this, "OnGetTXBetInfo");
        KBEngine.Event.deregisterOut(KBEngine.EventName.UI.TAIXIU.GetTXHistoryResp, this, "OnGetTXHistory");
        KBEngine.Event.deregisterOut(KBEngine.EventName.UI.TAIXIU.GetTXMatchDetailResp, this, "OnGetTXMatchDetail");
        KBEngine.Event.deregisterOut(KBEngine.EventName.UI.TAIXIU.GetTXMatchInfoResp, this, "OnGetTXMatchInfo");

        KBEngine.Event.deregisterOut(KBEngine.EventName.UI.Base.OnLeaveService, this, "OnLeaveService");
    }
    void OnEnable()
    {
        installEvents();
        // On the first enable SetMoneyType calls UpdateServices itself, so only one of these two
        // branches requests data.
        if (moneyType == KBEngine.CARDDEF.MONEY.NONE)
        {
            SetMoneyType(KBEngine.CARDDEF.MONEY.Cash_Ruby);
        }
        else
        {
            UpdateServices();
        }
    }

    void OnDisable()
    {
        UninstallEvents();
        // Clearing the state means the first info after enabling again repeats the full phase
        // setup.
        curState = KBEngine.CARDDEF.TAIXIU_STATE.NONE;
        RemoveServiceInfoListenerReq((int)moneyType);
    }

    public void SetMoneyType(KBEngine.CARDDEF.MONEY moneyType)
    {
        // Setting the same type again does nothing. Call UpdateServices to force a refresh.
        if (this.moneyType == moneyType)
        {
            return;
        }

        // The old listener is removed while this.moneyType still holds the old value. On the first
        // call this removes a listener for NONE.
        RemoveServiceInfoListenerReq((int)this.moneyType); //hủy nhận thông tin bàn cũ
        this.moneyType = moneyType;
        serviceId = GameData.MiniServices.GetServiceId(moneyType);
        UpdateServices();
    }
    public void UpdateServices()
    {
        // With the info cleared, bets are refused until the new table's info arrives.
        taixiuinfo = null;
        GetTXHistory();
        curState = KBEngine.CARDDEF.TAIXIU_STATE.NONE;
        AddServiceInfoListener((int)moneyType);
    }

    private bool isBet(ushort serviceID)
    {
        // A bet is allowed only when info exists and its state is BET. The argument is not
        // consulted.
        if (taixiuinfo == null)
        {
            return false;
        }
        return taixiuinfo.state == KBEngine.CARDDEF.TAIXIU_STATE.BET;
    }

    #region
    public void AddTXInfoListenerResp(ushort gameid, KBEngine.CARDDEF.MONEY unit, KBEngine.TAIXIU_INFO info,
        KBEngine.TAIXIU_RESULT result, long low_team, long hi_team)
    {
        // This log reads info.matchID and info.bet[0] before any check, so info must be non-null
        // with at least one bet entry.
        Utils.Logger.LogDebug("UITaiXiuProcess AddTXInfoListenerResp : ", gameid, unit, info.matchID, info.state, info.duration, info.bet[0], low_team, hi_team);

        if (unit != curMoneyType)
        {
            return;
        }

        if (gameid != (ushort)KBEngine.GameType.TAIXIU)
            return;

        // Clears the UI, then replays the info and the bet totals through the same handlers used
        // for live updates.
        UITaiXiuManager.Instance.resetTX();
        OnGetTXInfo(unit, info);
        OnGetTXBetInfo(unit, low_team, hi_team);
    }
    public void OnGetTXInfo(KBEngine.CARDDEF.MONEY unit, KBEngine.TAIXIU_INFO info)
    {
        // This log reads bet[1], so the bet array needs at least two entries.
        Utils.Logger.LogInfo("UITaiXiuProcess.OnGetTXInfo", unit, curMoneyType, info.matchID, info.state, info.duration, info.bet[0], info.bet[1]);
        if (unit != curMoneyType)
        {
            return;
        }

        // The info is stored before the manager check, so isBet stays current even when there is
        // no manager.
        taixiuinfo = info;

        if (UITaiXiuManager.Instance == null)
        {
            return;
        }

        // The setup inside each case runs only when the state changes. For example, the first BET
        // after WAIT resets the UI and starts countDownBetting(info.duration), while a second BET
        // only calls UpdateTX.
        switch (info.state)
        {
            case KBEngine.CARDDEF.TAIXIU_STATE.WAIT: //End and Wait
                {
                    if (curState != KBEngine.CARDDEF.TAIXIU_STATE.WAIT)
                    {
                        UITaiXiuManager.Instance.resetTX();
                        UITaiXiuManager.Instance.countDownScore(info.duration);
                        UITaiXiuManager.Instance.countDownBetting_Status(GameData.LanguageData.GetContent(123));
                    }
                    break;
                }
            case KBEngine.CARDDEF.TAIXIU_STATE.BET: //Betting
                {
                    if (curState != KBEngine.CARDDEF.TAIXIU_STATE.BET)
                    {
                        UITaiXiuManager.Instance.resetTX();
                        UITaiXiuManager.Instance.countDownBetting(info.duration);
                        UITaiXiuManager.Instance.countDownBetting_Status(GameData.LanguageData.GetContent(121));
                    }
                    UITaiXiuManager.Instance.UpdateTX(info);
                    break;
                }
            case KBEngine.CARDDEF.TAIXIU_STATE.SCORE: //Result
                {
                    if (curState != KBEngine.CARDDEF.TAIXIU_STATE.SCORE)
                    {
                        UITaiXiuManager.Instance.ShowDiceFromResult();
                        UITaiXiuManager.Instance.countDownBetting_Status(GameData.LanguageData.GetContent(122));

                        // Schedules the switch back to the score countdown once the result has
                        // been shown for info.duration.
                        UpdateScoreResult(unit, info);
                    }
                    break;
                }
            default:
                break;
        }
        // The table is open exactly while the state is BET, and this is applied on every message,
        // not just on changes.
        UITaiXiuManager.Instance.SetOpenTable(info.state == KBEngine.CARDDEF.TAIXIU_STATE.BET);
        curState = info.state;
    }

    public void OnGetTXResult(KBEngine.CARDDEF.MONEY unit, KBEngine.TAIXIU_INFO info, KBEngine.TAIXIU_RESULT result)
    {
        Utils.Logger.LogInfo("UITaiXiuProcess.OnGetTXResult : ", unit, curMoneyType, info.matchID, info.state, info.duration, info.bet[0]);
        if (unit != curMoneyType)
        {
            return;
        }
        // The state is recorded here, so a later OnGetTXInfo carrying the same SCORE state does
        // not repeat the dice and status setup.
        curState = info.state;
        UITaiXiuManager.Instance.SetOpenTable(info.state == KBEngine.CARDDEF.TAIXIU_STATE.BET);
        UITaiXiuManager.Instance.ThrowDiceFromResult(info.matchID, result.dices);

        UpdateScoreResult(unit, info);
    }

    void UpdateScoreResult(KBEngine.CARDDEF.MONEY unit, KBEngine.TAIXIU_INFO info)
    {
        // The delay is info.duration * 1000, so a duration of 5 gives 5000. The timer is not
        // cancelled on disable, which is why the callback checks the manager first.
        Utils.TimerHeap.AddTimer(info.duration * 1000, 0, () =>
        {
            if (UITaiXiuManager.Instance != null)
            {
                UITaiXiuManager.Instance.countDownScore(20);
                UITaiXiuManager.Instance.countDownBetting_Status(GameData.LanguageData.GetContent(123));
            }
        });
    }


    public void OnGetTXBetInfo(KBEngine.CARDDEF.MONEY unit, long low_team, long hi_team)
    {
        if (unit != curMoneyType)
        {
            return;
        }
        UITaiXiuManager.Instance.OnGetTXBetInfo(low_team, hi_team);
    }
    #endregion
    public void OnLeaveService(ushort serviceId, int money, byte unit, ushort errorCode)
    {
        // Winnings are shown only when errorCode is 0 and money is above zero.
        if (errorCode == 0 && money > 0)
        {
            UITaiXiuManager.Instance.SetMoneyWin(money, unit);
        }
    }

    /// <summary>
    /// The history, match info and match detail responses are passed on without any money-type
    /// filter.
    /// </summary>
    public void OnGetTXHistory(System.Collections.Generic.List<KBEngine.TaiXiuHistory> lstHistories)
    {
        UITaiXiuManager.Instance.AddResut(lstHistories);
    }

    public void OnGetTXMatchInfo(ushort serviceId, long matchId, KBEngine.TaiXiuMatchInfo info)
    {
        if (info != null)
        {
            Utils.Logger.LogInfo("UITaiXiuProcess.OnGetTXMatchInfo ", serviceId, matchId, info.matchTime);
        }
        UITaiXiuManager.Instance.UpdateMatchInfo(matchId, info);
    }

    public void OnGetTXMatchDetail(ushort serviceId, long matchId, System.Collections.Generic.List<KBEngine.TaiXiuMatchDetail> lstLow, System.Collections.Generic.List<KBEngine.TaiXiuMatchDetail> lstHi,
        int index, int maxPage)
    {
        UITaiXiuManager.Instance.UpdateChiTietPhien(lstLow, lstHi, index, maxPage);
    }

    #region
    public void AddServiceInfoListener(int arg)
    {
        // Sends the game type along with the money type cast to int.
        KBEngine.Event.fireIn(KBEngine.EventName.Avatar.AddServiceInfoListenerReq, (ushort)curGame, arg);
    }

    public void RemoveServiceInfoListenerReq(int arg)
    {
        KBEngine.Event.fireIn(KBEngine.EventName.Avatar.RemoveServiceInfoListenerReq, (ushort)curGame, arg);
    }
    #endregion

    public void DatTai(long money)
    {
        // Gold_Xu_Bac bets go in the gold argument and all other types in the cash argument. The
        // last argument is 1 here and 0 in DatXiu. For example, DatTai(500) on Cash_Ruby becomes
        // DatCua(serviceId, 0, 500, 1).
        if (moneyType == KBEngine.CARDDEF.MONEY.Gold_Xu_Bac)
        {
            DatCua(serviceId, money, 0, 1);
        }
        else
        {
            DatCua(serviceId, 0, money, 1);
        }
    }
    public void DatXiu(long money)
    {
        if (moneyType == KBEngine.CARDDEF.MONEY.Gold_Xu_Bac)
        {
            DatCua(serviceId, money, 0, 0);
        }
        else
        {
            DatCua(serviceId, 0, money, 0);
        }
    }

    void DatCua(ushort serviceID, long goldMoney, long cashMoney, int userAg)
    {
        // Outside the BET state the bet is dropped silently, and no event is fired.
        if (!isBet(serviceID))
        {
            return;
        }

        KBEngine.Event.fireIn(KBEngine.EventName.Avatar.TAIXIU.DatCua, serviceID, goldMoney, cashMoney, userAg);
    }

    public void GetTXHistory()
    {
        KBEngine.Event.fireIn(KBEngine.EventName.Avatar.TAIXIU.GetTXHistory, (byte)curMoneyType);
    }

    public void GetTXMatchInfo(long matchId)
    {
        KBEngine.Event.fireIn(KBEngine.EventName.Avatar.TAIXIU.GetTXMatchInfo, (byte)curMoneyType, matchId);
    }

    public void GetTXMatchDetail(long matchId, KBEngine.CARDDEF.MONEY _moneyType, int page)
    {
        // This overload queries an explicit money type. The one below always uses the table
        // currently followed.
        KBEngine.Event.fireIn(KBEngine.EventName.Avatar.TAIXIU.GetTXMatchDetail, (byte)_moneyType, matchId, page);
    }
    public void GetTXMatchDetail(long matchId, int page)
    {
        KBEngine.Event.fireIn(KBEngine.EventName.Avatar.TAIXIU.GetTXMatchDetail, (byte)curMoneyType, matchId, page);
    }
}
