/*
 * Receives game-server callbacks for one card game and forwards them, mostly unchanged, to the
 * UITLMNManager singleton. Card lists arrive as 16-bit codes and are wrapped one by one into
 * CardInfo objects before forwarding, keeping their order. Room entry also switches the UI to the
 * gameplay page, and money events become signed amounts.
 */
using KBEngine;
using System.Collections.Generic;
using UnityEngine;

public sealed class UITienLenMNProcess : UIGameProcess {
    #region 引擎处理
    public UITienLenMNProcess () {
    }

    /// <summary>
    /// The gameplay page is requested before the manager sees the room. mainHand is only logged,
    /// not forwarded.
    /// </summary>
    public override void OnRoomEnter (ushort roomNo, int mainHand, List<PLAYER_INFOS> infos) {
        Debug.LogWarningFormat ("Room enter {0}, main hand {1}", roomNo, mainHand);
        SingletonMonoBehaviour<UIManager>.Instance.ShowPage ("GamePlayPage");
        BSingleton<UITLMNManager>.Instance.OnRoomEnter (roomNo, infos);
    }

    public override void OnPlayerEnterRoom (ushort roomNo, PLAYER_INFOS info) {
        Debug.LogWarningFormat ("Player enter room {0}", roomNo);

        BSingleton<UITLMNManager>.Instance.OnPlayerEnterRoom (info);

    }
    /// <summary>
    /// retcode is not passed on; the manager is always told onChangeRoom(1, 0).
    /// </summary>
    public override void OnLeaveService (ushort retcode) {
        BSingleton<UITLMNManager>.Instance.onChangeRoom (1, 0);
    }
    public override void OnPlayerLeaveRoom (ushort roomNo, int playerID) {

        Debug.LogWarningFormat ("Leave room {0}, {1}", roomNo, playerID);

        BSingleton<UITLMNManager>.Instance.onPlayerLeaveRoom (roomNo, playerID);
    }

    public override void OnLeaveRoom (ushort roomNo) {
     
    }

    public override void OnBattlePrepared (ushort roomNo) {
        Debug.LogWarningFormat ("onBattlePrepared: " + roomNo);
        BSingleton<UITLMNManager>.Instance.OnBattlePrepared ();
    }

    public override void OnBattleStop (ushort roomNo) {

        Debug.LogWarningFormat ("onBattleStop: " + roomNo);
        BSingleton<UITLMNManager>.Instance.OnBattleStop ();
    }
    /// <summary>
    /// Leave registration and its cancellation below both forward the player id and error code
    /// untouched.
    /// </summary>
    public override void OnRegisterLeaveRoom (int playerID, ushort error_code) {

        BSingleton<UITLMNManager>.Instance.onRegisterLeaveRoom (playerID, error_code);
    }

    public override void OnCancelLeaveRoom (int playerid, ushort error_code) {

        BSingleton<UITLMNManager>.Instance.onCancelLeaveRoom (playerid, error_code);
    }

    /// <summary>
    /// Converts every code to a CardInfo in order and hands over the whole hand at once. An empty
    /// list gives an empty hand.
    /// </summary>
    public override void SMOnGetHandData (List<ushort> lstcard) {
        Debug.LogWarningFormat ("SMOnGetHandData");
        List<CardInfo> lstcards = new List<CardInfo> ();
        foreach (var item in lstcard) {
            lstcards.Add (new CardInfo (item));
        }
        BSingleton<UITLMNManager>.Instance.ShowCardOnHand (lstcards);
    }

    public override void SMOnGetHandList (List<int> lstplayerid) {
        Debug.LogWarningFormat ("onGetHandInfo  {0}", lstplayerid.Count);
        BSingleton<UITLMNManager>.Instance.SMOnGetHandList (lstplayerid);
    }

    public override void SMOnSyncPhase (int playerid, CARDDEF.PHASE phase, uint duration) {
        Debug.LogWarningFormat ("SMOnSyncPhase  {0}", playerid);
        BSingleton<UITLMNManager>.Instance.SMOnSyncPhase (playerid, phase, duration);
    }

    public override void SMOnSummonPair (ushort serviceId, int playerid, List<ushort> lstcard) {
        List<CardInfo> lstcards = new List<CardInfo> ();
        foreach (var item in lstcard) {
            lstcards.Add (new CardInfo (item));
        }
        Debug.LogWarningFormat ("SMOnSummonPair {0} ", playerid);
    }

    public override void SMOnDrawFDCards (ushort serviceId, int playerid, ushort ncard) {
        Debug.LogWarningFormat ("SMOnDrawFDCards");
    }
    public override void SMOnDrawFUCards (ushort serviceId, int playerid, List<ushort> lstcard) {
        Debug.LogWarningFormat ("SMOnDrawFUCards");
        var lstCardOnhand = new List<CardInfo> ();
        foreach (var item in lstcard) {
            lstCardOnhand.Add (new CardInfo (item));
        }

        BSingleton<UITLMNManager>.Instance.SYNC_HAND (playerID, lstCardOnhand);
    }

    public override void OnGetMatchData (KBEngine.MATCH_DATA matchdata) {
        Debug.LogWarningFormat ("OnGetMatchData  ");
        BSingleton<UITLMNManager>.Instance.OnGetMatchData (matchdata);
    }

    #region buy game
    public override void SMOnFlipHand (ushort serviceId, int playerid, List<ushort> hands) {
        UnityEngine.Debug.LogWarningFormat ("SMOnFlipHand count:  " + hands.Count);
        var lstCardOnhand = GetCardInfosFromUint16 (hands);
        BSingleton<UITLMNManager>.Instance.SMOnFlipHand (playerid, lstCardOnhand);
    }

    /// <summary>
    /// Makes one manager call per score entry. A null hint becomes an empty list, so the manager
    /// always receives a list.
    /// </summary>
    public override void OnScoreGame (List<SCORE_DATA> lstscores) {
        Debug.LogWarningFormat (string.Format ("onScoreGame  {0} ", lstscores.Count));
        foreach (var item in lstscores) {
            List<CardInfo> lstCardHint = new List<CardInfo> ();
            if (item.hint != null) {
                lstCardHint = GetCardInfosFromUint16 (item.hint);
            }
            BSingleton<UITLMNManager>.Instance.OnPlayerShowScore (item, lstCardHint);
        }
    }

    /// <summary>
    /// Passes the loss as a negative amount, so 500 becomes -500. to_etype, to_playerid and
    /// errorCode are dropped.
    /// </summary>
    public override void SMOnLoseMoney (ushort serviceId, int playerid, byte to_etype, int to_playerid, long money, ushort errorCode) {
        Debug.LogWarningFormat ("SMOnLoseMoney");
        BSingleton<UITLMNManager>.Instance.OnPlayerShowMoneyFromTotal (playerid, -money);
    }

    /// <summary>
    /// Passes the win as a positive amount. The source fields and errorCode are not forwarded.
    /// </summary>
    public override void SMOnWinMoney (ushort serviceId, int playerid, byte from_etype, int from_playerid, long money, ushort errorCode) {
        Debug.LogWarningFormat ("SMOnWinMoney");
        BSingleton<UITLMNManager>.Instance.OnPlayerShowMoneyFromTotal (playerid, money);
    }

    public override void SMOnActionFaild (ushort serviceId, CARDDEF.ACTION actionId, CARDDEF.ERROR_CODE errorCode) {
        BSingleton<UITLMNManager>.Instance.SMOnActionFaild (actionId, errorCode);
    }

    /// <summary>
    /// serviceId is only logged. The manager gets the previous hand, the new hand and the duration,
    /// and the turn and skip events below follow the same pattern.
    /// </summary>
    public override void SMOnNextRound (ushort serviceId, int oldHand, int newHand, uint duration) {
        Utils.Logger.LogDebug ("UITienLenMNProcess SMOnNextRound : ", serviceId, oldHand, newHand, duration);
        BSingleton<UITLMNManager>.Instance.SMOnNextRound (oldHand, newHand, duration);
    }

    public override void SMOnNextTurn (ushort serviceId, int oldHand, int newHand, uint duration) {
        Utils.Logger.LogDebug ("UITienLenMNProcess SMOnNextTurn : ", serviceId, oldHand, newHand, duration);
        BSingleton<UITLMNManager>.Instance.SMOnNextTurn (oldHand, newHand, duration);
    }

    public override void SMOnSkipTurn (ushort serviceId, int oldHand, int newHand, uint duration) {
        Utils.Logger.LogDebug ("UITienLenMNProcess SMOnSkipTurn : ", serviceId, oldHand, newHand, duration);
        BSingleton<UITLMNManager>.Instance.SMOnSkipTurn (oldHand, newHand, duration);
    }

    /// <summary>
    /// Forwards combine and both flags as received; only the log reads combine.cbtype.
    /// </summary>
    public override void SMOnSummonCombine (ushort serviceId, int playerID, CARD_COMBINE52 combine, bool bit0, bool bit1) {
        Utils.Logger.LogDebug ("UIGameProcess SMOnSummonCombine : ", serviceId, playerID, combine.cbtype, bit0, bit1);
        BSingleton<UITLMNManager>.Instance.SMOnSummonCombine (playerID, combine, bit0, bit1);
    }

    /// <summary>
    /// Adds nothing to the base request.
    /// </summary>
    public override void SMSummonPairReq (List<ushort> lstCard) {
        base.SMSummonPairReq (lstCard);
    }
    #endregion

    #endregion
    /// <summary>
    /// Creates one CardInfo per code in the same order. An empty input gives an empty list.
    /// </summary>
    private List<CardInfo> GetCardInfosFromUint16 (List<ushort> lstcards) {
        List<CardInfo> lstCards = new List<CardInfo> ();
        foreach (var item in lstcards) {
            lstCards.Add (new CardInfo (item));
        }
        return lstCards;
    }
}
