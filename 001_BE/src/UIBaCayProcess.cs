/*
 * Connects the Ba Cay table between network events and the UI. Server callbacks arrive through the
 * handlers bound in registerOutEvent and the overrides of UIGameProcess. Where needed they turn
 * raw ushort card codes into CardInfo objects, then hand everything to the UIBacayManager
 * singleton. In the other direction, the public request methods fire KBEngine events headed by
 * this process's serviceId, so betting, bet replies and the TakeMain and BuyMain requests reach
 * the logic side. registerOutEvent and deregisterOutEvent must stay paired, so each subscription
 * added is also removed.
 */
using System.Collections.Generic;
using Utils;
using KBEngine;
using System.Linq;
using UnityEngine;
using System;
using Event = KBEngine.Event;
using Logger = Utils.Logger;

/// <summary>
/// Sealed game process for the Ba Cay table that keeps no fields of its own and delegates almost
/// every call straight to UIBacayManager or betSliderManager.
/// </summary>
public sealed class UIBaCayProcess : UIGameProcess
{
    public UIBaCayProcess() : base()
    {
    }

    /// <summary>
    /// Calls the base first so the shared game events stay bound, then binds each Ba Cay event to
    /// the method of the same name. The handler is looked up by the string, so renaming a method
    /// means changing its string here and in deregisterOutEvent.
    /// </summary>
    protected override void registerOutEvent()
    {
        base.registerOutEvent();
        Event.registerOut( EventName.UI.BaCay.SMOnBetTo, this, "SMOnBetTo" );
        Event.registerOut( EventName.UI.BaCay.SMOnBetToAccept, this, "SMOnBetToAccept" );
        Event.registerOut( EventName.UI.BaCay.SMOnBetClear, this, "SMOnBetClear" );
        Event.registerOut( EventName.UI.BaCay.SMOnWinBet, this, "SMOnWinBet" );
        Event.registerOut( EventName.UI.BaCay.SMOnLoseBet, this, "SMOnLoseBet" );
        Event.registerOut( EventName.UI.BaCay.SMOnBetDefaultTo, this, "SMOnBetDefaultTo" );
        Event.registerOut( EventName.UI.BaCay.SMOnBetAcceptError, this, "SMOnBetAcceptError" );
        Event.registerOut( EventName.UI.BaCay.SMOnTakeMain, this, "SMOnTakeMain" );
        Event.registerOut( EventName.UI.BaCay.SMOnBuyMain, this, "SMOnBuyMain" );
    }
    /// <summary>
    /// Mirrors registerOutEvent entry for entry, base first; an event added there but not removed
    /// here stays bound to this object.
    /// </summary>
    protected override void deregisterOutEvent()
    {
        base.deregisterOutEvent();
        Event.deregisterOut( EventName.UI.BaCay.SMOnBetTo, this, "SMOnBetTo" );
        Event.deregisterOut( EventName.UI.BaCay.SMOnBetToAccept, this, "SMOnBetToAccept" );
        Event.deregisterOut( EventName.UI.BaCay.SMOnBetClear, this, "SMOnBetClear" );
        Event.deregisterOut( EventName.UI.BaCay.SMOnWinBet, this, "SMOnWinBet" );
        Event.deregisterOut( EventName.UI.BaCay.SMOnLoseBet, this, "SMOnLoseBet" );
        Event.deregisterOut( EventName.UI.BaCay.SMOnBetDefaultTo, this, "SMOnBetDefaultTo" );
        Event.deregisterOut( EventName.UI.BaCay.SMOnBetAcceptError, this, "SMOnBetAcceptError" );
        Event.deregisterOut( EventName.UI.BaCay.SMOnTakeMain, this, "SMOnTakeMain" );
        Event.deregisterOut( EventName.UI.BaCay.SMOnBuyMain, this, "SMOnBuyMain" );
    }

    public override void OnRoomEnter(ushort roomNo, int mainHand, List<PLAYER_INFOS> infos)
    {
        // Room setup runs only once GamePlayPage reports itself visible, so seats are built before
        // SYNC_INFO applies mainHand and the bet slider reads GameInfo; a false callback
        // initialises nothing.
        SingletonMonoBehaviour<UIManager>.Instance.ShowPage("GamePlayPage", (visible) =>
        {
            if (visible)
            {
                BSingleton<UIBacayManager>.Instance.OnRoomEnter(roomNo, infos);
                // The same call SMOnSyncMain makes, but with false as the second argument, so the
                // manager can tell the sync on room entry from a later server sync.
                BSingleton<UIBacayManager>.Instance.SYNC_INFO(mainHand, false);
                BSingleton<betSliderManager>.Instance.initSlider(GameInfo);
            }
        });
    }
    /// <summary>
    /// Only the player info is forwarded; roomNo is dropped, unlike OnPlayerLeaveRoom, which passes
    /// both.
    /// </summary>
    public override void OnPlayerEnterRoom(ushort roomNo, PLAYER_INFOS info)
    {
        BSingleton<UIBacayManager>.Instance.OnPlayerEnterRoom(info);
    }
    public override void OnLeaveService(ushort retcode)
    {
        // Leaving the service is shown to the UI as onChangeRoom(1, 0); retcode is not passed on.
        BSingleton<UIBacayManager>.Instance.onChangeRoom(1, 0);
    }
    public override void OnPlayerLeaveRoom(ushort roomNo, int playerID)
    {
        Debug.LogWarningFormat("Leave room {0}, {1}", roomNo, playerID);
        BSingleton<UIBacayManager>.Instance.onPlayerLeaveRoom(roomNo, playerID);
    }

    #region Action class
    public override void OnLeaveRoom(ushort roomNo)
    {
    }
    #endregion

    /// <summary>
    /// Battle start and stop are logged with the room number and forwarded to the manager without
    /// it.
    /// </summary>
    public override void OnBattlePrepared(ushort roomNo)
    {
        Debug.LogWarningFormat("onBattlePrepared: " + roomNo);
        BSingleton<UIBacayManager>.Instance.OnBattlePrepared();
    }
    public override void OnBattleStop(ushort roomNo)
    {
        Debug.LogWarningFormat("onBattleStop: " + roomNo);
        BSingleton<UIBacayManager>.Instance.OnBattleStop();
    }

    /// <summary>
    /// Leave registration and its cancellation pass the player id and server error code through
    /// unchanged.
    /// </summary>
    public override void OnRegisterLeaveRoom(int playerID, ushort error_code)
    {
        BSingleton<UIBacayManager>.Instance.onRegisterLeaveRoom(playerID, error_code);
    }
    public override void OnCancelLeaveRoom(int playerid, ushort error_code)
    {
        BSingleton<UIBacayManager>.Instance.onCancelLeaveRoom(playerid, error_code);
    }
    #region My action class

    /// <summary>
    /// Each SM* bet handler drops serviceId and forwards the remaining arguments in the same order,
    /// error_code included. This class never inspects error_code itself.
    /// </summary>
    public void SMOnBetTo(ushort serviceId, int playerid, byte toetype, int toplayerid, long orderId, long money, ushort error_code)
    {
        Debug.LogWarningFormat("Người chơi {0} đặt cược tới người chơi {1}:{2} số tiền {3} mã giao dịch {4}, mã lỗi: {5}", playerid, toetype, toplayerid, money, orderId, error_code);
        BSingleton<UIBacayManager>.Instance.SMOnBetTo(playerid, toetype, toplayerid, orderId, money, error_code);
    }
    public void SMOnBetToAccept(ushort serviceId, int playerid, byte toetype, int toplayerId, long orderId, long money, ushort error_code)
    {
        BSingleton<UIBacayManager>.Instance.SMOnBetToAccept(playerid, toetype, toplayerId, orderId, money, error_code);
    }
    public void SMOnBetClear(ushort serviceId, int playerid, byte toetype, int toplayerId, long orderId, long money, ushort error_code)
    {
        BSingleton<UIBacayManager>.Instance.SMOnBetClear(playerid, toetype, toplayerId, orderId, money, error_code);
    }
    public void SMOnWinBet(ushort serviceId, int playerid, byte frometype, int fromplayerId, long orderId, long money, ushort error_code)
    {
        BSingleton<UIBacayManager>.Instance.SMOnWinBet(playerid, frometype, fromplayerId, orderId, money, error_code);
    }
    public void SMOnLoseBet(ushort serviceId, int playerid, byte frometype, int fromplayerId, long orderId, long money, ushort error_code)
    {
        BSingleton<UIBacayManager>.Instance.SMOnLoseBet(playerid, frometype, fromplayerId, orderId, money, error_code);
    }
    public void SMOnBetAcceptError(ushort serviceId, int playerid, byte frometype, int fromplayerId, long orderId, long money, ushort error_code)
    {
        BSingleton<UIBacayManager>.Instance.SMOnBetAcceptError(playerid, frometype, fromplayerId, orderId, money, error_code);
    }
    public void SMOnBetDefaultTo(ushort serviceId, int playerid, byte toetype, int toplayerid, long orderid, long money, ushort error_code)
    {
        BSingleton<UIBacayManager>.Instance.SMOnBetDefaultTo(playerid, toetype, toplayerid, orderid, money, error_code);
    }
    /// <summary>
    /// Converts each raw ushort card code into a CardInfo, keeping server order, and shows them as
    /// the hand of the local playerID rather than an id taken from the message.
    /// </summary>
    public override void SMOnGetHandData(List<ushort> lstcard)
    {
        List<CardInfo> lstcardconvert = new List<CardInfo>();
        foreach (var c in lstcard)
        {
            lstcardconvert.Add(new CardInfo(c)); 
        }
        BSingleton<UIBacayManager>.Instance.SYNC_HAND(playerID, lstcardconvert);
    }
    /// <summary>
    /// A main-player change from the server reuses SYNC_INFO with true, unlike the false used on
    /// room entry.
    /// </summary>
    public override void SMOnSyncMain(int playerid)
    {
        BSingleton<UIBacayManager>.Instance.SYNC_INFO(playerid, true);
    }
    /// <summary>
    /// Only the count is logged; the list of player ids goes to the manager unchanged.
    /// </summary>
    public override void SMOnGetHandList(List<int> lstplayerid)
    {
        Debug.LogWarningFormat("onGetHandInfo  {0}", lstplayerid.Count);
        BSingleton<UIBacayManager>.Instance.OnGetHandInfo(lstplayerid);
    }

    public override void SMOnSyncPhase(int playerid, CARDDEF.PHASE phase, uint duration)
    {
        Debug.LogWarningFormat("SMOnSyncPhase  {0}", playerid);
        BSingleton<UIBacayManager>.Instance.SYNC_PHASE_PLAYER(playerid, phase, duration);
    }
    /// <summary>
    /// Same card conversion as SMOnGetHandData, but the cards belong to the given playerid and go
    /// to HaBaiPlayer.
    /// </summary>
    public override void SMOnSummonPair(ushort serviceId, int playerid, List<ushort> lstcard)
    {
        List<CardInfo> lstcardconvert = new List<CardInfo>();
        foreach (var c in lstcard)
        {
            lstcardconvert.Add(new CardInfo(c));
        }
        Debug.LogWarningFormat("HaBaiPlayer ");
        BSingleton<UIBacayManager>.Instance.HaBaiPlayer(playerid, lstcardconvert);
    }
    public override void SMOnDrawFDCards(ushort serviceId, int playerid, ushort ncard)
    {
    }
    /// <summary>
    /// Converts the drawn card codes to CardInfo and passes them to NhanCardInfo; playerid is not
    /// forwarded, so the manager receives only the cards.
    /// </summary>
    public override void SMOnDrawFUCards(ushort serviceId, int playerid, List<ushort> lstcard)
    {
        List<CardInfo> lstcardconvert = new List<CardInfo>();
        foreach (var c in lstcard)
        {
            lstcardconvert.Add(new CardInfo(c));
        }
        Debug.LogWarningFormat("NhanCardInfo ");
        BSingleton<UIBacayManager>.Instance.NhanCardInfo(lstcardconvert);
    }

    public override void OnGetMatchData(MATCH_DATA matchdata)
    {
        Debug.LogWarningFormat("OnGetMatchData  ");
        BSingleton<UIBacayManager>.Instance.onGetMatchData(matchdata);
    }
    /// <summary>
    /// Logs the number of score entries, then forwards the whole list unchanged.
    /// </summary>
    public override void OnScoreGame(List<SCORE_DATA> lstscores)
    {
        Debug.LogWarningFormat("onScoreGame  {0} ", lstscores.Count);
        BSingleton<UIBacayManager>.Instance.OnScoreGame(lstscores);
    }
    public void SMOnTakeMain(ushort serviceId, int playerId, uint duration)
    {
    }
    public void SMOnBuyMain(ushort serviceId, int playerid, uint duration)
    {
    }
    #endregion
    #region Hàm điều khiển từ giao diện

    /// <summary>
    /// Sends the base class's SMSummonAllReq with no arguments of its own; the info log is written
    /// first.
    /// </summary>
    public void PutDownAll()
    {
        Logger.Info("PutDownAll", true);
        base.SMSummonAllReq();
    }

    /// <summary>
    /// Uses etype 0 to target a single player by id; BetToRoom uses etype 1 instead.
    /// </summary>
    public void BetToPlayer(int toplayerID, long money)
    {
        Logger.LogDebug("BetToPlayer: ", toplayerID, money);
        SMBetToReq(0, toplayerID, money);
    }
    /// <summary>
    /// Always sends etype 1, player id 1 and GameInfo.minBet; for example, a minBet of 500 fires
    /// SMBetToReq(1, 1, 500). The request goes out before the debug log line.
    /// </summary>
    public void BetToRoom()
    {
        byte toetype = 1;
        int toplayerid = 1;
        long money = GameInfo.minBet;
        SMBetToReq(toetype, toplayerid, money);
        Logger.LogDebug("BetToRoom: ", toplayerid, money);
    }
    /// <summary>
    /// AcceptBet and RejectBet send the same pair, the offering player and orderId, and differ only
    /// in the request method they call.
    /// </summary>
    public void AcceptBet(int fromplayerID, long orderId)
    {
        Logger.LogDebug("AcceptBet: ", fromplayerID, orderId);
        SMBetAcceptReq(fromplayerID, orderId);
    }
    public void RejectBet(int fromplayerID, long orderId)
    {
        Logger.LogDebug("RejectBet: ", fromplayerID, orderId);
        SMBetRejectReq(fromplayerID, orderId);
    }

    /// <summary>
    /// The raw senders each fire a KBEngine event with serviceId placed first, ahead of the
    /// caller's arguments.
    /// </summary>
    public void SMBetToReq(byte etype, int playerid, long money)
    {
        Event.fireIn(EventName.Avatar.BaCay.SMBetToReq, serviceId, etype, playerid, money);
    }
    public void SMBetAcceptReq(int playerid, long orderId)
    {
        Event.fireIn(EventName.Avatar.BaCay.SMBetAcceptReq, serviceId, playerid, orderId);
    }
    public void SMBetRejectReq(int playerid, long orderId)
    {
        Event.fireIn(EventName.Avatar.BaCay.SMBetRejectReq, serviceId, playerid, orderId);
    }

    /// <summary>
    /// RejectMain and AcceptMain share the TakeMain event and differ only in the flag: 0 to reject,
    /// 1 to accept. The cast keeps the argument a byte rather than an int.
    /// </summary>
    public void RejectMain()
    {
        Event.fireIn(EventName.Avatar.BaCay.TakeMain, serviceId, (byte)0);
    }

    public void AcceptMain()
    {
        Event.fireIn(EventName.Avatar.BaCay.TakeMain, serviceId, (byte)1);
    }
    /// <summary>
    /// Carries only serviceId; no amount or player id is sent with the request.
    /// </summary>
    public void BuyMain()
    {
        Event.fireIn(EventName.Avatar.BaCay.BuyMain, serviceId);
    }
    #endregion
}
