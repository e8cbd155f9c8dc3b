/*
 * An abstract base class for a card-game table view, kept as a BSingleton. When enabled, it reads
 * the room values held in UIGameMgr's temp fields and shows "GamePlayPage". It then calls
 * OnRoomEnter and, one frame later, registers itself with UIGameMgr through the serviceId setter.
 * It also subscribes its SMOn* handlers to KBEngine out-events by method name, and undoes both
 * steps when disabled. Subclasses override the empty virtual callbacks to react to server
 * notifications. The request methods at the end fire KBEngine in-events tagged with the current
 * service id.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class UIGameProcess : BSingleton<UIGameProcess>
{
    /// <summary>
    /// Holds zero until InitRoom stores an id. OnDisable skips unregistering from UIGameMgr while
    /// it is zero.
    /// </summary>
    protected ushort _serviceId;

    protected UIGameProcess() { }

    protected override void Awake()
    {
        base.Awake();
        Utilities.UnitCardSprite();
    }

    //這個對象對應的遊戲資料
    public GameData.RoomServices GameInfo
    {
        // Looks up the data row on every read, with nothing cached, so it follows _serviceId as
        // soon as InitRoom writes it.
        get { return GameData.AsData<GameData.RoomServices>.Get(_serviceId); }
    }
    //這個玩家ID
    public int playerID
    {
        // Reads the global player object on each access. The value does not depend on the room.
        get { return ClientApp.thePlayer.playerId; }
    }
    //單局唯一ID
    public ushort serviceId
    {
        get { return _serviceId; }
        // Assigning through this setter also registers the instance with UIGameMgr. A direct write
        // to _serviceId does not, which is why InitRoom writes the field itself and leaves the
        // setter to Register.
        set
        {
            _serviceId = value;
            BSingleton<UIGameMgr>.Instance.UIGameProcess_Enable(_serviceId, this);
        }
    }

    /// <summary>
    /// The order matters here. The id is stored before OnRoomEnter runs, so overrides already see
    /// the right serviceId and GameInfo; it is registered (replaying the queued events) only once
    /// the seats exist, a frame later, when the scene has started and shown its default page.
    /// </summary>
    public void InitRoom(ushort serviceId, ushort roomNo, int mainHand, List<KBEngine.PLAYER_INFOS> infos)
    {
        _serviceId = serviceId;
        SingletonMonoBehaviour<UIManager>.Instance.ShowPage("GamePlayPage");
        OnRoomEnter(roomNo, mainHand, infos);
        StartCoroutine(Register(serviceId));
    }

    IEnumerator Register(ushort serviceId)
    {
        // yield return null resumes the coroutine on the next frame. The serviceId argument
        // captured when it started is the one registered.
        yield return null;
        this.serviceId = serviceId;
    }

    void OnEnable()
    {
        // The temp* fields of UIGameMgr must be filled before this object is enabled. Every enable
        // runs InitRoom again with whatever values they hold at that moment.
        InitRoom(BSingleton<UIGameMgr>.Instance.tempServiceId, BSingleton<UIGameMgr>.Instance.temproomNo, BSingleton<UIGameMgr>.Instance.tempmainHand, BSingleton<UIGameMgr>.Instance.tempPlayerinfos);
        // Events are subscribed only after InitRoom has stored the id and called OnRoomEnter.
        registerOutEvent();
    }


    /// <summary>
    /// Each handler is named by a string, so every string must match a public method on this
    /// instance. An override that adds game-specific events should call base and mirror its
    /// additions in deregisterOutEvent.
    /// </summary>
    protected virtual void registerOutEvent()
    {
        //公共event
        KBEngine.Event.registerOut(KBEngine.EventName.UI.MatchService.SMOnSummonPair, this, "SMOnSummonPair");
        KBEngine.Event.registerOut(KBEngine.EventName.UI.MatchService.SMOnSummonPairs, this, "SMOnSummonPairs");
        KBEngine.Event.registerOut(KBEngine.EventName.UI.MatchService.SMOnSummonACard, this, "SMOnSummonACard");
        KBEngine.Event.registerOut(KBEngine.EventName.UI.MatchService.SMOnDiscard, this, "SMOnDiscard");
        KBEngine.Event.registerOut(KBEngine.EventName.UI.MatchService.SMOnDrawAFDCard, this, "SMOnDrawAFDCard");
        KBEngine.Event.registerOut(KBEngine.EventName.UI.MatchService.SMOnDrawAFUCard, this, "SMOnDrawAFUCard");
        KBEngine.Event.registerOut(KBEngine.EventName.UI.MatchService.SMOnDrawFDCards, this, "SMOnDrawFDCards");
        KBEngine.Event.registerOut(KBEngine.EventName.UI.MatchService.SMOnDrawFUCards, this, "SMOnDrawFUCards");
        KBEngine.Event.registerOut(KBEngine.EventName.UI.MatchService.SMOnFlipHand, this, "SMOnFlipHand");
        KBEngine.Event.registerOut(KBEngine.EventName.UI.MatchService.SMOnLoseMoney, this, "SMOnLoseMoney");
        KBEngine.Event.registerOut(KBEngine.EventName.UI.MatchService.SMOnWinMoney, this, "SMOnWinMoney");
        KBEngine.Event.registerOut(KBEngine.EventName.UI.MatchService.SMOnNextRound, this, "SMOnNextRound");
        KBEngine.Event.registerOut(KBEngine.EventName.UI.MatchService.SMOnNextTurn, this, "SMOnNextTurn");
        KBEngine.Event.registerOut(KBEngine.EventName.UI.MatchService.SMOnIgnoreTurn, this, "SMOnIgnoreTurn");
        KBEngine.Event.registerOut(KBEngine.EventName.UI.MatchService.SMOnSkipTurn, this, "SMOnSkipTurn");
        KBEngine.Event.registerOut(KBEngine.EventName.UI.MatchService.SMOnInterruptTurn, this, "SMOnInterruptTurn");
        KBEngine.Event.registerOut(KBEngine.EventName.UI.MatchService.SMOnSummonCombine, this, "SMOnSummonCombine");
    }

    void OnDisable()
    {
        // Unregistration is skipped when the UIGameMgr instance tests false or when no service id
        // has been stored.
        if (BSingleton<UIGameMgr>.Instance && _serviceId>0)
        {
            BSingleton<UIGameMgr>.Instance.UIGameProcess_Disable(_serviceId);
        }
        // Must remove the same event and method pairs that registerOutEvent added, so the two
        // lists have to change together.
        deregisterOutEvent();
    }


    protected virtual void deregisterOutEvent()
    {
        KBEngine.Event.deregisterOut(KBEngine.EventName.UI.MatchService.SMOnSummonPair, this, "SMOnSummonPair");
        KBEngine.Event.deregisterOut(KBEngine.EventName.UI.MatchService.SMOnSummonPairs, this, "SMOnSummonPairs");
        KBEngine.Event.deregisterOut(KBEngine.EventName.UI.MatchService.SMOnSummonACard, this, "SMOnSummonACard");
        KBEngine.Event.deregisterOut(KBEngine.EventName.UI.MatchService.SMOnDiscard, this, "SMOnDiscard");
        KBEngine.Event.deregisterOut(KBEngine.EventName.UI.MatchService.SMOnDrawAFDCard, this, "SMOnDrawAFDCard");
        KBEngine.Event.deregisterOut(KBEngine.EventName.UI.MatchService.SMOnDrawAFUCard, this, "SMOnDrawAFUCard");
        KBEngine.Event.deregisterOut(KBEngine.EventName.UI.MatchService.SMOnDrawFDCards, this, "SMOnDrawFDCards");
        KBEngine.Event.deregisterOut(KBEngine.EventName.UI.MatchService.SMOnDrawFUCards, this, "SMOnDrawFUCards");
        KBEngine.Event.deregisterOut(KBEngine.EventName.UI.MatchService.SMOnFlipHand, this, "SMOnFlipHand");
        KBEngine.Event.deregisterOut(KBEngine.EventName.UI.MatchService.SMOnLoseMoney, this, "SMOnLoseMoney");
        KBEngine.Event.deregisterOut(KBEngine.EventName.UI.MatchService.SMOnWinMoney, this, "SMOnWinMoney");
        KBEngine.Event.deregisterOut(KBEngine.EventName.UI.MatchService.SMOnNextRound, this, "SMOnNextRound");
        KBEngine.Event.deregisterOut(KBEngine.EventName.UI.MatchService.SMOnNextTurn, this, "SMOnNextTurn");
        KBEngine.Event.deregisterOut(KBEngine.EventName.UI.MatchService.SMOnIgnoreTurn, this, "SMOnIgnoreTurn");
        KBEngine.Event.deregisterOut(KBEngine.EventName.UI.MatchService.SMOnSkipTurn, this, "SMOnSkipTurn");
        KBEngine.Event.deregisterOut(KBEngine.EventName.UI.MatchService.SMOnInterruptTurn, this, "SMOnInterruptTurn");
        KBEngine.Event.deregisterOut(KBEngine.EventName.UI.MatchService.SMOnSummonCombine, this, "SMOnSummonCombine");
    }

    /// <summary>
    /// These hooks have empty bodies, so a subclass overrides only the ones its game needs.
    /// </summary>
    public virtual void OnEnterService(ushort retcode) { }

    public virtual void OnRoomEnter(ushort roomNo, int mainHand, List<KBEngine.PLAYER_INFOS> infos) { }

    public virtual void OnPlayerEnterRoom(ushort roomNo, KBEngine.PLAYER_INFOS info) { }

    public virtual void OnLeaveService(ushort retcode) { }

    public virtual void OnPlayerLeaveRoom(ushort roomNo, int playerID) { }

    public virtual void OnLeaveRoom(ushort roomNo) { }

    //所有玩家准备完成，开始遊戲
    public virtual void OnBattlePrepared(ushort roomNo) { }

    //當有玩家強制退出，遊戲就直接停止
    public virtual void OnBattleStop(ushort roomNo) { }

    public virtual void OnRegisterLeaveRoom(int playerID, ushort error_code) { }
    public virtual void OnCancelLeaveRoom(int playerid, ushort error_code) { }
    //手牌從上到下的值
    public virtual void SMOnGetHandData(List<ushort> lstcard) { }

    //誰先跑
    public virtual void SMOnSyncMain(int playerid) { }

    //目前誰是主角，進入時的判斷依據
    public virtual void SMOnGetHandList(List<int> lstplayerid) { }

    //更新誰為第幾輪，幾秒
    public virtual void SMOnSyncPhase(int playerid, KBEngine.CARDDEF.PHASE phase, uint duration) { }

    public virtual void OnGetMatchData(KBEngine.MATCH_DATA matchdata) { }

    //比賽結束通知，依playerID 填入已得分數
    public virtual void OnScoreGame(List<KBEngine.SCORE_DATA> lstscores) { }

    public virtual void SMOnActionFaild(ushort serviceId, KBEngine.CARDDEF.ACTION actionId, KBEngine.CARDDEF.ERROR_CODE errorCode) { }

    /// <summary>
    /// These SMOn* methods are the targets bound by name in registerOutEvent. In this base they do
    /// nothing, apart from the logging below.
    /// </summary>
    public virtual void SMOnSummonPair(ushort serviceId, int playerid, List<ushort> lstcard) { }
    public virtual void SMOnSummonPairs(ushort serviceId, int playerid, List<List<ushort>> lstcards) { }
    public virtual void SMOnSummonACard(ushort serviceId, int playerid, ushort card) { }
    public virtual void SMOnDiscard(ushort serviceId, int playerid, ushort card) { }
    public virtual void SMOnDrawAFDCard(ushort serviceId, int playerid) { }
    public virtual void SMOnDrawAFUCard(ushort serviceId, int playerid, ushort card) { }
    public virtual void SMOnDrawFDCards(ushort serviceId, int playerid, ushort ncard) { }
    public virtual void SMOnDrawFUCards(ushort serviceId, int playerid, List<ushort> lstcard) { }
    public virtual void SMOnFlipHand(ushort serviceId, int playerid, List<ushort> hands) { }
    public virtual void SMOnLoseMoney(ushort serviceId, int playerid, byte to_etype, int to_playerid, long money, ushort errorCode) { }
    public virtual void SMOnWinMoney(ushort serviceId, int playerid, byte from_etype, int from_playerid, long money, ushort errorCode) { }
    /// <summary>
    /// The five turn-change handlers from here to SMOnInterruptTurn only log. An override that
    /// calls base keeps the log line.
    /// </summary>
    public virtual void SMOnNextRound(ushort serviceId, int oldHand, int newHand, uint duration)
    {
        Utils.Logger.LogInfo("UIGameProcess SMOnNextRound : ", serviceId, oldHand, newHand, duration);
    }
    public virtual void SMOnNextTurn(ushort serviceId, int oldHand, int newHand, uint duration)
    {
        Utils.Logger.LogInfo("UIGameProcess SMOnNextTurn : ", serviceId, oldHand, newHand, duration);
    }
    public virtual void SMOnIgnoreTurn(ushort serviceId, int oldHand, int newHand, uint duration)
    {
        Utils.Logger.LogInfo("UIGameProcess SMOnIgnoreTurn : ", serviceId, oldHand, newHand, duration);
    }
    public virtual void SMOnSkipTurn(ushort serviceId, int oldHand, int newHand, uint duration)
    {
        Utils.Logger.LogInfo("UIGameProcess SMOnSkipTurn : ", serviceId, oldHand, newHand, duration);
    }
    public virtual void SMOnInterruptTurn(ushort serviceId, int oldHand, int newHand, uint duration)
    {
        Utils.Logger.LogInfo("UIGameProcess SMOnInterruptTurn : ", serviceId, oldHand, newHand, duration);
    }
    public virtual void SMOnSummonCombine(ushort serviceId, int playerID, KBEngine.CARD_COMBINE52 combine, bool bit0, bool bit1)
    {
        // Of the combination, only its cbtype field is logged.
        Utils.Logger.LogInfo("UIGameProcess SMOnSummonCombine : ", serviceId, playerID, combine.cbtype, bit0, bit1);
    }

    /*------------------------------------------------------
    --                     Client function                   --
    ------------------------------------------------------*/

    public virtual void LeaveService() { KBEngine.Event.fireIn(KBEngine.EventName.Avatar.LeaveService, serviceId); }
    public virtual void CancelLeaveRoom() { KBEngine.Event.fireIn(KBEngine.EventName.Avatar.CancelLeaveRoom); }

    public virtual void Say(string msg) { KBEngine.Event.fireIn(KBEngine.EventName.Avatar.say, msg); }

    /// <summary>
    /// The request methods read _serviceId directly, while LeaveService and the log in
    /// SMDrawCardsReq use the property. Both give the same value, and unlike the setter, reading
    /// never registers anything.
    /// </summary>
    public virtual void SMDiscardReq(ushort card) { KBEngine.Event.fireIn(KBEngine.EventName.Avatar.MatchService.SMDiscardReq, _serviceId, card); }
    public virtual void SMDrawACardReq() { Utils.Logger.LogInfo("SMDrawACardReq: ", _serviceId); KBEngine.Event.fireIn(KBEngine.EventName.Avatar.MatchService.SMDrawACardReq, _serviceId); }
    public virtual void SMDrawCardsReq(int nCard) { Utils.Logger.LogInfo("SMDrawCardsReq: ", serviceId, nCard); KBEngine.Event.fireIn(KBEngine.EventName.Avatar.MatchService.SMDrawCardsReq, _serviceId, nCard); }
    public virtual void SMPickupACardReq(ushort card) { Utils.Logger.LogInfo("SMPickupACardReq: ", _serviceId, card); KBEngine.Event.fireIn(KBEngine.EventName.Avatar.MatchService.SMPickupACardReq, _serviceId, card); }
    public virtual void SMSummonACardReq(ushort card) { Utils.Logger.LogInfo("SMSummonACardReq: ", _serviceId, card); KBEngine.Event.fireIn(KBEngine.EventName.Avatar.MatchService.SMSummonACardReq, _serviceId, card); }
    /// <summary>
    /// The card lists are handed to fireIn as they are, so a caller should not change them after
    /// the call.
    /// </summary>
    public virtual void SMSummonPairReq(List<ushort> lstCard) { Utils.Logger.LogInfo("SMSummonPairReq: ", _serviceId); KBEngine.Event.fireIn(KBEngine.EventName.Avatar.MatchService.SMSummonPairReq, _serviceId, lstCard); }
    public virtual void SMSummonPairsReq(List<List<ushort>> lstCards) { Utils.Logger.LogInfo("SMSummonPairsReq: ", _serviceId); KBEngine.Event.fireIn(KBEngine.EventName.Avatar.MatchService.SMSummonPairsReq, _serviceId, lstCards); }
    public virtual void SMSummonAllReq() { Utils.Logger.LogInfo("UIGameProcess SMSummonAllReq: ", _serviceId); KBEngine.Event.fireIn(KBEngine.EventName.Avatar.MatchService.SMSummonAllReq, _serviceId); }
    public virtual void SMSkipPhase() { Utils.Logger.LogInfo("UIGameProcess SMSkipPhase: ", _serviceId); KBEngine.Event.fireIn(KBEngine.EventName.Avatar.MatchService.SMSkipPhaseReq, _serviceId); }
}
