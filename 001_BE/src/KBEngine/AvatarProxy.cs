/*
 * Client-side player entity that reads account balances and profile data from the entity's defined
 * properties and turns property-change callbacks into UI events. Requests start as UI-fired events
 * that RegisterOutEvents binds to the request methods, which pass them on to the server base
 * entity through baseCall under a remote method name. Server replies land in the response methods,
 * which convert raw List<object> and Dictionary<string, object> payloads into typed objects and
 * fire them out to UI listeners. The required order is __init__ first (bindings, then the
 * enter-game event) and onDestroy last, which drops those bindings again. The class keeps no state
 * of its own beyond the entity properties.
 */
namespace KBEngine
{
	using UnityEngine;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
    using System.Collections.Concurrent;
    using KBEngine;
    using UnityEngine.Events;
	using static KBEngine.CARDDEF;
	using static KBEngine.PAIRUtils;
	
/// <summary>
/// Holds no fields of its own, so every value it reports is read back from the entity's defined
/// properties on each access and reflects the latest update the entity has received.
/// </summary>
public class AvatarProxy : KBEngine.Entity
{
	/// <summary>
	/// Does nothing beyond the base constructor; event bindings and the enter-game notice wait for
	/// __init__.
	/// </summary>
	public AvatarProxy():
		base()
	{
	}
		
	public int playerId
	{
		get
		{
			// Parses the text form of the "aid" property, so any boxed numeric type is accepted; a
			// value outside the int range throws OverflowException, and a null value throws on
			// ToString.
			return int.Parse(getDefinedProperty("aid").ToString());
		}
	}
		
	public string name
	{
		get
		{
			// A direct cast: a null property comes back as null, while a value of any other type
			// throws InvalidCastException.
			return (string)getDefinedProperty("name");
		}
	}
		
	public long cash
	{
		get
		{
			// The ToString-then-parse round trip turns whatever numeric type the property is boxed
			// as into a long; non-numeric text throws FormatException.
			return long.Parse(getDefinedProperty("cash").ToString());
		}
	}

    public long lockedCash
    {
        get
        {
            // Read the same way as cash; this is the part of cash that availableCash subtracts.
            return long.Parse(getDefinedProperty("lockedCash").ToString());
        }
    }

    public long availableCash
    {
        get
        {
            // Example: cash 1000 and lockedCash 300 give 700; nothing clamps the result, so a
            // locked amount above the total gives a negative number.
            return cash - lockedCash;
        }
    }

    /// <summary>
    /// Property-change callback for cash: old holds the value before the update, while the cash
    /// getter already returns the new one, so both sides of the change are available here.
    /// </summary>
    public void set_cash(object old)
	{
		long oldValues = long.Parse(old.ToString ());
		long newValues = cash;

        // The log also prints gold next to cash, so one line shows both balances at the moment of
        // the change.
        Utils.Logger.LogDebug("set_cash", "oldValues: ", oldValues, " newValues: ", newValues, "Change:", newValues - oldValues, ",Gold: "+gold, ",Cash: " + cash);
		// Example: old 500 with cash now 800 fires setcash with {500, 800} and logs Change 300; an
		// update to the same value fires nothing, so listeners only hear about real changes.
		if (oldValues != newValues) {
            Event.fireOut(EventName.Avatar.Propety.setcash, new object[] { oldValues, newValues});
		}
	}

    /// <summary>
    /// Same pattern as set_cash for the locked part of cash; the event carries {old, new} as two
    /// longs.
    /// </summary>
    public void set_lockedCash(object old)
    {
        long oldValues = long.Parse(old.ToString());
        long newValues = lockedCash;

        Utils.Logger.LogDebug("set_lockedCash", "oldValues: ", oldValues, " newValues: ", newValues, "Change:", newValues - oldValues, ",lockedGold: " + lockedGold, ",lockedCash: " + lockedCash);
        if (oldValues != newValues)
        {
            Event.fireOut(EventName.Avatar.Propety.setlockedCash, new object[] { oldValues, newValues});
        }
    }

    public long gold
	{
		get
		{
			// Parsed the same way as cash, so any boxed numeric value is accepted and non-numeric
			// text throws.
			return long.Parse(getDefinedProperty("gold").ToString());
		}
	}

    public long lockedGold
    {
        get
        {
            // The locked share of gold, subtracted in availableGold.
            return long.Parse(getDefinedProperty("lockedGold").ToString());
        }
    }

    public long availableGold
    {
        get
        {
            // Example: gold 2000 and lockedGold 500 give 1500; like availableCash, the result is
            // not clamped at zero.
            return gold - lockedGold;
        }
    }

    /// <summary>
    /// Change callback for gold, built like set_cash: old is the previous value and gold already
    /// returns the new one.
    /// </summary>
    public void set_gold(object old)
	{
		long oldValues = long.Parse(old.ToString ());
		long newValues = gold;

        Utils.Logger.LogDebug("set_gold", "oldValues: ", oldValues, " newValues: ", newValues, "Change:", newValues - oldValues, ",Gold: "+gold, ",Cash: " + cash);
        // Example: old 2000 with gold now 1800 fires setgold with {2000, 1800}; the listener works
        // out the difference of -200 itself, because only the two values are sent.
        if (oldValues != newValues) {
            Event.fireOut(EventName.Avatar.Propety.setgold, new object[] { oldValues, newValues});
		}
	}

    /// <summary>
    /// Change callback for lockedGold; it fires setlockedGold with {old, new} only when they
    /// differ.
    /// </summary>
    public void set_lockedGold(object old)
    {
        long oldValues = long.Parse(old.ToString());
        long newValues = lockedGold;

        Utils.Logger.LogDebug("set_lockedGold", "oldValues: ", oldValues, " newValues: ", newValues, "Change:", newValues - oldValues, ",lockedGold: " + lockedGold, ",lockedCash: " + lockedCash);
        if (oldValues != newValues)
        {
            Event.fireOut(EventName.Avatar.Propety.setlockedGold, new object[] { oldValues, newValues });
        }
    }

    /// <summary>
    /// Picks the spendable balance for a currency. Only Cash_Ruby selects cash; every other MONEY
    /// value, including an undefined one, falls back to gold.
    /// </summary>
    public long availableMoney(CARDDEF.MONEY moneyType)
    {
        if (moneyType == CARDDEF.MONEY.Cash_Ruby)
            return availableCash;
        return availableGold;
    }

    public int avatarIcon
	{
		get
		{
			// The icon number is stored under the "profile_avatar" property and parsed from its
			// text form.
			return int.Parse(getDefinedProperty("profile_avatar").ToString());
		}
	}

	/// <summary>
	/// Unlike the money callbacks, the fired event carries only the new icon number and not the old
	/// one.
	/// </summary>
	public void set_profile_avatar(object old)
	{
        if (int.Parse (old.ToString()) != avatarIcon) {
            Event.fireOut(EventName.Avatar.Propety.setProfileAvatar, new object[] { avatarIcon});
		}
	}

	public override void onDestroy()
	{
		// Removes the bindings that RegisterOutEvents made for this object, so UI events stop
		// reaching a destroyed entity.
		Event.deregisterIn (this);
	}

	/*
	初始化完成
	*/		
	public override void __init__()
	{
        // Bindings come first, so that UI code reacting to the enter-game event below can at once
        // fire request events that reach this avatar.
        RegisterOutEvents();
		// An empty hook, kept in the start-up sequence between the bindings and the enter-game
		// notice.
		resp_init__event ();
		// The entity itself is the event argument, which hands listeners a reference to this
		// avatar.
		Event.fireOut(EventName.UI.Base.onEnterGameSuccessfully, this); 
	}

	/// <summary>
	/// A general path for any remote method that has no dedicated wrapper, reachable through the
	/// Avatar.BaseCall event.
	/// </summary>
	public void AvatarBaseCall(string functionName, object[] args)
	{
        // functionName is put in front of the arguments only for the log line; a null args array
        // throws in AddRange before anything is sent.
        List<object> allParams = new List<object>();
        allParams.Add(functionName);
        allParams.AddRange(args);
        Utils.Logger.LogDebug(allParams.ToArray());
        // args goes through unchanged and without the name, so the caller must supply exactly the
        // remote method's parameters in order and type.
        baseCall(functionName, args);
    }

    /// <summary>
    /// The remote EnterServiceReq receives the service id, both stake amounts and the caller's
    /// userArg in this order; the outcome comes back through EnterServiceResp.
    /// </summary>
    public void EnterService(ushort serviceId, long goldMoney, long cashMoney, int userArg)
    {
        Utils.Logger.LogDebug(new object[] { "AvataProxy  EnterService "+serviceId, goldMoney, cashMoney, userArg});
        baseCall("EnterServiceReq", new object[] { serviceId, goldMoney,cashMoney, userArg });
    }
    public void LeaveService(ushort serviceId)
    {
        Utils.Logger.Debug("LeaveServiceReq ");
        // Only the service id is sent; LeaveServiceResp reports the outcome together with a money
        // amount and a unit.
        baseCall("LeaveServiceReq", new object[] { serviceId });
    }

    public void AddServiceInfoListenerReq(ushort serviceId, int arg)
    {
        // Subscribes to updates for one service; the reply arrives at AddServiceInfoListenerResp
        // with a code.
        Utils.Logger.LogDebug(new object[] { "AddServiceInfoListenerReq :", serviceId, arg });
        baseCall("AddServiceInfoListenerReq", new object[] { serviceId, arg } );
    }
    public void RemoveServiceInfoListenerReq(ushort serviceId, int arg)
    {
        Utils.Logger.LogDebug(new object[] { "RemoveServiceInfoListenerReq :",serviceId,arg} );
        // Undoes AddServiceInfoListenerReq and is answered by RemoveServiceInfoListenerResp.
        baseCall("RemoveServiceInfoListenerReq", new object[] { serviceId, arg});
    }
    public void Say(string msg)
    {

        // Goes out under the lowercase remote name "say"; messages of this kind come back to
        // onSay.
        baseCall("say", new object[] { msg });
    }
    public void ChatReq(byte channelId, ushort serviceId, string message)
    {
        // The channel id comes first, then the service it belongs to, then the text; incoming chat
        // reaches OnChat with the same channel and service fields plus the sender and a time.
        baseCall("ChatReq", new object[] { channelId, serviceId, message });
    }

    public void AddChatListenerReq(ushort serviceId, uint lastTime, uint worldlastTime)
    {
        // Sends two separate time marks, matching the two history lists and the two last-time
        // values that AddChatListenerResp returns.
        baseCall("AddChatListenerReq", new object[] { serviceId, lastTime, worldlastTime });
    }

    public void RemoveChatListenerReq(ushort serviceId)
    {
        // Ends the chat subscription for one service; RemoveChatListenerResp reports it.
        baseCall("RemoveChatListenerReq", new object[] { serviceId });
    }

    public void CancelLeaveRoom()
    {
        Utils.Logger.Debug("CancelLeaveRoomReq ");
        // Sent with an empty argument array; the outcome arrives at OnCancelLeaveRoom with a
        // player id and an error code.
        baseCall("CancelLeaveRoomReq", new object[] {});
    }

    public void Logout()
    {
        // Takes no arguments, so it can be bound straight to the Avatar.Logout event.
        baseCall("Logout", new object[0]);
    }

    #region MatchService

    public void SMDiscardReq(ushort serviceId, ushort card)
    {
        // Cards travel as ushort values, the same type that the SMOn* handlers deliver to the UI
        // after conversion.
        Utils.Logger.LogDebug(new object[] {"SMDiscardReq: ", serviceId, card });
        baseCall("SMDiscardReq", new object[] { serviceId, card});
    }
    public void SMDrawACardReq(ushort serviceId)
    {
        Utils.Logger.LogDebug(new object[] { "SMDrawACardReq: ", serviceId });
        // Asks for a single card, while SMDrawCardsReq passes a count as an int.
        baseCall("SMDrawACardReq", new object[] { serviceId });
    }
    public void SMDrawCardsReq(ushort serviceId, int nCard)
    {
        Utils.Logger.LogDebug(new object[] { "SMDrawCardsReq: ", serviceId, nCard });
        // nCard goes out as an int, whereas the related notice SMOnDrawFDCards reports a count as
        // ushort.
        baseCall("SMDrawCardsReq", new object[] { serviceId, nCard });
    }
    public void SMPickupACardReq(ushort serviceId, ushort card)
    {
        Utils.Logger.LogDebug(new object[] { "SMPickupACardReq: ", serviceId, card });
        // Same shape as SMDiscardReq: a service id and one card value.
        baseCall("SMPickupACardReq", new object[] { serviceId, card });
    }
    public void SMSummonACardReq(ushort serviceId, ushort card)
    {
        Utils.Logger.LogDebug(new object[] { "SMSummonACardReq: ", serviceId, card });
        // A single card; groups of cards go through SMSummonPairReq and SMSummonPairsReq.
        baseCall("SMSummonACardReq", new object[] { serviceId, card });
    }
    public void SMSummonPairReq(ushort serviceId, List<ushort> lstCard)
    {
        Utils.Logger.LogDebug(new object[] { "SMSummonPairReq: ", serviceId });
        // Each ushort is boxed into a List<object>, the same shape in which array payloads arrive
        // in the response handlers; an empty list is sent as an empty list, and a null list throws
        // in Select.
        List<object> lstcardinher = lstCard.Select(x => (object)x).ToList();
        baseCall("SMSummonPairReq", new object[] { serviceId, lstcardinher });
    }
    public void SMSummonPairsReq(ushort serviceId, List<List<ushort>> lstCards)
    {
        // Example: [[1,2],[3,4]] is sent as a List<object> holding two List<object> of boxed
        // ushort values, and SMOnSummonPairs turns the same nested shape back with
        // ConvertListOfListTo.
        Utils.Logger.LogDebug(new object[] { "SMSummonPairsReq: ", serviceId });
        // Each inner card list is boxed the same way, and the outer one is a list of objects too.
        List<object> lstCardInhers = lstCards.Select(x =>
           (object)x.Select(y => (object)y).ToList()
        ).ToList();
        baseCall("SMSummonPairsReq", new object[] { serviceId, lstCardInhers });
    }
    public void SMSummonAllReq(ushort serviceId)
    {
        Utils.Logger.LogDebug(new object[] { "Avartar SMSummonAllReq: ", serviceId });
        // Carries only the service id, with no card list.
        baseCall("SMSummonAllReq", new object[] { serviceId});
    }
    public void SMSkipPhaseReq(ushort serviceId)
    {
        Utils.Logger.LogDebug(new object[] { "Avartar SMSkipPhaseReq: ", serviceId });
        // Also carries only the service id; phase changes come back through SMOnSyncPhase.
        baseCall("SMSkipPhaseReq", new object[] { serviceId });
    }

    #endregion

    #region BaCay

    public void SMBetToReq(ushort serviceId, byte etype, int playerid, long money)
    {
        Utils.Logger.LogDebug(new object[] { "SMBetTo: ", serviceId, etype, playerid, money });
        // etype and playerid name the target of the bet, and money is the amount as a long;
        // SMOnBetTo later reports the bet with an orderId.
        baseCall("SMBetToReq", new object[] { serviceId, etype, playerid, money });
    }

    public void SMBetAcceptReq(ushort serviceId, int playerid, long orderId)
    {
        Utils.Logger.LogDebug(new object[] { "SMBetAcceptReq: ", serviceId, playerid, orderId });
        // orderId picks which bet to accept, taken from the orderId that the bet notices carry.
        baseCall("SMBetAcceptReq", new object[] { serviceId, playerid, orderId });
    }

    public void SMBetRejectReq(ushort serviceId, int playerid, long orderId)
    {
        Utils.Logger.LogDebug(new object[] { "SMBetRejectReq: ", serviceId, playerid, orderId });
        // Same arguments as SMBetAcceptReq; the chosen bet is identified by its orderId.
        baseCall("SMBetRejectReq", new object[] { serviceId, playerid, orderId });
    }

    public void TakeMain(ushort serviceId, byte accept)
    {
        Utils.Logger.LogDebug(new object[] { "AvatarProxy TakeMain: ", serviceId, accept });
        // The remote name is SMTakeMainReq even though the method name drops the prefix and
        // suffix; accept is sent as a byte.
        baseCall("SMTakeMainReq", new object[] { serviceId, accept });
    }

	public void BuyMain(ushort serviceId){
	
		Utils.Logger.LogDebug(new object[] { "AvatarProxy (: ", serviceId });
		// Goes out as SMBuyMainReq with the service id only; SMOnBuyMain carries the related
		// notice.
		baseCall("SMBuyMainReq", new object[] { serviceId});

	}

	#endregion

	#region TAIXIU

	/// <summary>
	/// Placing a stake here is an EnterService request carrying the stake amounts, so it uses the
	/// same remote EnterServiceReq.
	/// </summary>
	public void DatCua(ushort serviceID, long goldMoney, long cashMoney, int userArg){
		Utils.Logger.LogDebug (new object[]{ "AvatarProxy DatCua ", "serviceID : " + serviceID.ToString(), "goldMoney: " + goldMoney, "cashMoney: " + cashMoney, "userArg: " + userArg });
		EnterService (serviceID, goldMoney, cashMoney, userArg);
	}

	public void GetTXHistoryReq(byte moneyType)
	{
		Utils.Logger.Debug ("AvatarProxy GetTXHistoryReq: "+moneyType);
		// moneyType is a raw byte; the responses for this game cast their unit byte to MONEY
		// before firing.
		baseCall ("GetTXHistoryReq", new object[]{ moneyType});
	}

	public void GetTXMatchInfoReq(byte moneyType, long matchId)
	{
		Utils.Logger.LogDebug (new object[]{ "AvatarProxy GetTXMatchInfoReq", moneyType, matchId });
		// Asks for one match by id within one money type; the reply arrives at GetTXMatchInfoResp.
		baseCall ("GetTXMatchInfoReq", new object[]{ moneyType, matchId });
	}

	public void GetTXMatchDetailReq(byte moneyType, long matchId, int index)
	{
		Utils.Logger.LogDebug (new object[]{ "AvatarProxy GetTXMatchDetailReq", moneyType, matchId, index});
		// index is a page position; GetTXMatchDetailResp answers with the same index and a maxPage
		// value for paging.
		baseCall ("GetTXMatchDetailReq", new object[]{ moneyType, matchId, index});
	}

	#endregion

	#region SPIN

	public void SSSpinReq(ushort serviceId, byte lines)
	{
		Utils.Logger.LogDebug (new object[]{ "AvatarProxy SSSpinReq ", serviceId, lines });
		// lines is sent as a single byte; the result comes back to SSSpinResp as SLOT_SPINDATA.
		baseCall ("SSSpinReq", new object[]{ serviceId, lines });
	}	

	public void SSGetHistoryReq(ushort serviceId, int index)
	{
		Utils.Logger.LogDebug (new object[]{ "AvatarProxy SSGetHistoryReq ", serviceId, index});
		// index is a page position; SSGetHistoryResp returns it with maxPage.
		baseCall ("SSGetHistoryReq", new object[]{ serviceId, index});
	}

    #endregion


    public void GetBankHistoryReq(byte historyType, Int16 index)
    {
        Utils.Logger.Debug("GetBankHistoryReq: " + historyType +"index: "+index);
        // historyType and an Int16 page index are sent; GetBankHistoryResp returns the page as int
        // along with maxPage.
        baseCall("GetBankHistoryReq", new object[] { historyType, index});
    }

    #region LIENG
    public void SMBetCallReq(ushort serviceId)
    {
        Utils.Logger.Debug("SMBetCallReq: " + serviceId);
        // Only the service id is sent; the call amount is reported afterwards in SMOnBetCall.
        baseCall("SMBetCallReq", new object[] { serviceId });
    }

    public void SMBetRaiseReq(ushort serviceId, int money)
    {
        Utils.Logger.Debug("SMBetRaiseReq: " + serviceId, money);
        // The raise amount goes out as an int, not the long used by the other bet requests in this
        // class.
        baseCall("SMBetRaiseReq", new object[] { serviceId, money });
    }

    public void SMBetFoldReq(ushort serviceId)
    {
        Utils.Logger.Debug("SMBetFoldReq: " + serviceId);
        // Only the service id is sent; SMOnBetFold names the next player and a duration.
        baseCall("SMBetFoldReq", new object[] { serviceId });
    }

    public void SMBetAllInReq(ushort serviceId)
    {
        Utils.Logger.Debug("SMBetAllInReq: " + serviceId);
        // Carries no amount; SMOnBetAllIn reports the money that was actually involved.
        baseCall("SMBetAllInReq", new object[] { serviceId });
    }

    #endregion

    /// <summary>
    /// ////////////////////////////////IN-DEF-METHOD/////////////////////////////////////
    /// </summary>
    public void RegisterOutEvents(){
        // Each binding names its target method as a string, so renaming a request method without
        // changing its string here cuts it off from the UI event; the values fired with an event
        // must fit that method's parameters.
        Event.registerIn(EventName.Avatar.Logout, this, "Logout");
        Event.registerIn(EventName.Avatar.BaseCall, this, "AvatarBaseCall");
        Event.registerIn(EventName.Avatar.EnterService, this, "EnterService");
        Event.registerIn(EventName.Avatar.LeaveService, this, "LeaveService");
        Event.registerIn(EventName.Avatar.AddServiceInfoListenerReq, this, "AddServiceInfoListenerReq");
        Event.registerIn(EventName.Avatar.RemoveServiceInfoListenerReq, this, "RemoveServiceInfoListenerReq");
        Event.registerIn(EventName.Avatar.CancelLeaveRoom, this, "CancelLeaveRoom");
        Event.registerIn(EventName.Avatar.say, this, "Say");
        Event.registerIn(EventName.Avatar.ChatReq, this, "ChatReq");
        Event.registerIn(EventName.Avatar.AddChatListenerReq, this, "AddChatListenerReq");
        Event.registerIn(EventName.Avatar.RemoveChatListenerReq, this, "RemoveChatListenerReq");
        // Card-game requests: each MatchService event is bound to the SM method of the same name.
        Event.registerIn(EventName.Avatar.MatchService.SMDiscardReq, this, "SMDiscardReq");

        // Draw requests come in two forms, one card or a count of cards.
        Event.registerIn(EventName.Avatar.MatchService.SMDrawACardReq, this, "SMDrawACardReq");
        Event.registerIn(EventName.Avatar.MatchService.SMDrawCardsReq, this, "SMDrawCardsReq");
        Event.registerIn(EventName.Avatar.MatchService.SMPickupACardReq, this, "SMPickupACardReq");
        Event.registerIn(EventName.Avatar.MatchService.SMSummonACardReq, this, "SMSummonACardReq");
        Event.registerIn(EventName.Avatar.MatchService.SMSummonPairReq, this, "SMSummonPairReq");
        Event.registerIn(EventName.Avatar.MatchService.SMSummonPairsReq, this, "SMSummonPairsReq");
        Event.registerIn(EventName.Avatar.MatchService.SMSummonAllReq, this, "SMSummonAllReq");
        Event.registerIn(EventName.Avatar.MatchService.SMSkipPhaseReq, this, "SMSkipPhaseReq");
        // Bet requests plus TakeMain and BuyMain, whose method names differ from the remote names
        // they send.
        Event.registerIn(EventName.Avatar.BaCay.SMBetToReq, this, "SMBetToReq");
        Event.registerIn(EventName.Avatar.BaCay.SMBetAcceptReq, this, "SMBetAcceptReq");
        Event.registerIn(EventName.Avatar.BaCay.SMBetRejectReq, this, "SMBetRejectReq");
        Event.registerIn(EventName.Avatar.BaCay.TakeMain, this, "TakeMain");
        Event.registerIn(EventName.Avatar.BaCay.BuyMain, this, "BuyMain");
        //TAIXIU
        Event.registerIn(EventName.Avatar.TAIXIU.DatCua, this, "DatCua");
        // The history, match-info and match-detail events are bound to methods that end in Req.
        Event.registerIn(EventName.Avatar.TAIXIU.GetTXHistory, this, "GetTXHistoryReq");
        Event.registerIn(EventName.Avatar.TAIXIU.GetTXMatchInfo, this, "GetTXMatchInfoReq");
        Event.registerIn(EventName.Avatar.TAIXIU.GetTXMatchDetail, this, "GetTXMatchDetailReq");
        //SPIN
        Event.registerIn(EventName.Avatar.SPIN.SSSpinReq, this, "SSSpinReq");
        // The spin request is bound on the unnumbered line above; this one adds history paging.
        Event.registerIn(EventName.Avatar.SPIN.SSGetHistoryReq, this, "SSGetHistoryReq");

        // The generic GetHistory event leads to the bank history request.
        Event.registerIn(EventName.Avatar.GetHistory, this, "GetBankHistoryReq");
        // The four betting actions, each bound to the method of the same name.
        Event.registerIn(EventName.Avatar.LIENG.SMBetCallReq, this, "SMBetCallReq");
        Event.registerIn(EventName.Avatar.LIENG.SMBetRaiseReq, this, "SMBetRaiseReq");
        Event.registerIn(EventName.Avatar.LIENG.SMBetFoldReq, this, "SMBetFoldReq");
        Event.registerIn(EventName.Avatar.LIENG.SMBetAllInReq, this, "SMBetAllInReq");

    }

    #region SYSTEM
    /// <summary>
    /// Empty hook called from __init__ after the bindings are in place.
    /// </summary>
    public void resp_init__event()
    {
    }

    /// <summary>
    /// Forwards the outcome code of EnterService or DatCua to the UI unchanged; the handler does
    /// not interpret retcode.
    /// </summary>
    public void EnterServiceResp(ushort serviceId, ushort retcode)
    {
        Utils.Logger.Debug("EnterServiceResp ServiceId: " + serviceId + ", retcode: " + retcode);
        Event.fireOut(EventName.UI.Base.OnEnterService, new object[] { serviceId, retcode });
    }

    /// <summary>
    /// mainHand is passed on untouched next to the room number, and the list of seated players is
    /// converted as follows.
    /// </summary>
    public void EnterRoomResp(ushort serviceId, ushort roomNo, int mainHand, List<object> infors)
    {
        Utils.Logger.Debug("EnterRoomResp: " + serviceId + ",romId: " + roomNo + ",mainHand:" + mainHand);
        List<PLAYER_INFOS> lstPlayerInfor = new List<PLAYER_INFOS>();
        // Every element must be a Dictionary<string, object>, or the cast throws; order is kept,
        // and an empty infors gives an empty list.
        for (int i = 0; i < infors.Count; i++)
        {
            Dictionary<string, object> dictInfors = (Dictionary<string, object>)infors[i];
            PLAYER_INFOS playerInfor = new PLAYER_INFOS(dictInfors);
            lstPlayerInfor.Add(playerInfor);
        }
        Event.fireOut(EventName.UI.Base.OnEnterRoom, new object[] { serviceId, roomNo, mainHand, lstPlayerInfor });
    }

    public void OnPlayerEnterRoom(ushort serviceId, ushort roomNo, Dictionary<string, object> info)
    {
        Utils.Logger.Debug("OnPlayerEnterRoom: " + serviceId);
        // A single player's data arrives as one dictionary, so there is no loop here, unlike
        // EnterRoomResp.
        PLAYER_INFOS playerInfo = new PLAYER_INFOS(info);
        Event.fireOut(EventName.UI.Base.OnPlayerEnterRoom, new object[] { serviceId, roomNo, playerInfo });
    }

    /// <summary>
    /// money and UNIT pass through as raw int and byte; unlike the TAIXIU handlers, the unit is not
    /// cast to MONEY here.
    /// </summary>
    public void LeaveServiceResp(ushort serviceId, int money, byte UNIT, ushort retcode)
    {
        Utils.Logger.LogWarning(serviceId, money, UNIT, retcode);
        Event.fireOut(EventName.UI.Base.OnLeaveService, new object[] { serviceId, money, UNIT, retcode});
    }

    public void OnLeaveRoom(ushort serviceId, ushort roomNo, int playerID)
    {
        // Reports another player leaving by id, whereas LeaveRoomResp below carries no player id.
        Utils.Logger.Debug("OnLeaveRoom: " + serviceId + ",roomNo : " + roomNo + ", playerID: " + playerID);
        Event.fireOut(EventName.UI.Base.OnPlayerLeaveRoom, new object[] { serviceId, roomNo, playerID });
    }

    public void LeaveRoomResp(ushort serviceId, ushort roomNo)
    {
        Utils.Logger.Debug("LeaveServiceResp hallId: " + serviceId + ",roomNo: " + roomNo);
        // Carries only the service and room; listeners tell this apart from OnPlayerLeaveRoom by
        // the event name.
        Event.fireOut(EventName.UI.Base.OnLeaveRoom, new object[] { serviceId, roomNo });
    }

    public void AddServiceInfoListenerResp(ushort gameid, ushort errorcode)
    {
        // The reply to AddServiceInfoListenerReq, with its error code passed on unchanged.
        Event.fireOut(EventName.UI.Base.AddServiceInfoListenerResp, new object[] { gameid, errorcode });
    }

    public void RemoveServiceInfoListenerResp(ushort gameid)
    {
        // The reply to RemoveServiceInfoListenerReq, which carries no error code.
        Event.fireOut(EventName.UI.Base.RemoveServiceInfoListenerResp, new object[] { gameid });
    }


    public void onSay(string name, string sayInfo)
    {
        // The counterpart of Say, delivering a sender name and text.
        Event.fireOut(EventName.UI.MSG.onSay, new object[] { name, sayInfo });
    }

    public void OnChat(byte channelId, ushort serviceId, string charName, string msg, uint time)
    {
        // Fields pass through in the same order they arrive; time stays a uint.
        Utils.Logger.LogInfo("AvatarProxy OnChat : ", channelId, serviceId, charName, msg, time);
        Event.fireOut(EventName.UI.MSG.OnChat, new object[] { channelId, serviceId, charName, msg, time });
    }

    /// <summary>
    /// Answers AddChatListenerReq with two history lists, each with its own row count and last
    /// time.
    /// </summary>
    public void AddChatListenerResp(ushort serviceId, List<object> lstHis, uint rowNum, uint lastTimeChat, List<object> lstWorlds, uint worldNum, uint worldlastTimeChat)
    {
        List<CHAT_HISTORY> hisChat = new List<CHAT_HISTORY>();
        // Every element of both lists must be a Dictionary<string, object>, or the cast throws; an
        // empty list simply gives an empty typed list.
        foreach (object obj in lstHis)
        {
            hisChat.Add(new CHAT_HISTORY((Dictionary<string, object>)obj));
        }        
        List<CHAT_HISTORY> worldChats = new List<CHAT_HISTORY>();
        foreach (object obj in lstWorlds)
        {
            worldChats.Add(new CHAT_HISTORY((Dictionary<string, object>)obj));
        }
        // The order of the fired array is service, service history, row count, last time, then the
        // same three for the second list.
        Event.fireOut(EventName.UI.MSG.AddChatListenerResp, new object[] { serviceId, hisChat, rowNum, lastTimeChat, worldChats, worldNum, worldlastTimeChat });
    }
    public void RemoveChatListenerResp(ushort serviceId)
    {
        Event.fireOut(EventName.UI.MSG.RemoveChatListenerResp, new object[] { serviceId });
    }

    public void ShowTextID(byte channelId, uint textId)
    {
        // Only a text id is passed on; turning it into text is left to listeners.
        Utils.Logger.LogInfo("ShowTextID : ", channelId, textId);
        Event.fireOut(EventName.UI.MSG.ShowTextID, new object[] {channelId, textId});
    }

    public void ShowTextIDWithArgs(byte channelId, uint textId, List<object> Args)
    {
        // Args reaches listeners as the raw List<object>, unconverted; a null Args throws at Count
        // before any event is fired.
        Utils.Logger.LogInfo("ShowTextIDWithArgs : ", channelId, textId, Args.Count);
        Event.fireOut(EventName.UI.MSG.ShowTextIDWithArgs, new object[] { channelId, textId, Args });
    }
    #endregion

    /// <summary>
    /// ////////////////////////////////MATCH SERVICE/////////////////////////////////////
    /// </summary>
    /// <param name="serviceId">Service identifier.</param>
    /// <param name="roomNo">Room no.</param>
    /// <param name="cards">Cards.</param>
    /// <param name="players">Players.</param>
    /// <param name="phase">Phase.</param>
    #region MatchService

    public void OnBattlePrepared(ushort serviceId, ushort roomNo)
    {
        // The match notices in this region pass the service and room or player ids through
        // untouched.
        Utils.Logger.LogInfo("OnBattlePrepared : ", serviceId, roomNo);
        Event.fireOut(EventName.UI.Base.OnBattlePrepared, new object[] { serviceId, roomNo });
    }

    public void OnBattleStop(ushort serviceId, ushort roomNo)
    {
        // Same shape as OnBattlePrepared.
        Utils.Logger.LogInfo("OnBattleStop : ", serviceId, roomNo);
        Event.fireOut(EventName.UI.Base.OnBattleStop, new object[] { serviceId, roomNo });
    }

    public void OnCancelLeaveRoom(ushort serviceId, int playerid, ushort error_code)
    {
        // The answer to CancelLeaveRoom, with the player id and an error code.
        Utils.Logger.Debug("CancelLeaveRoomResp playerID:" + playerid + ",error_code:" + error_code);
        Event.fireOut(EventName.UI.Base.OnCancelLeaveRoom, new object[] { serviceId, playerid, error_code });
    }

    public void OnRegisterLeaveRoom(ushort serviceId, int playerid, ushort error_code)
    {
        // Reports a registered room exit with the same shape as OnCancelLeaveRoom.
        Utils.Logger.Debug("onRegisterLeaveRoom SERVICEID: " + serviceId + ", playerID:" + playerid + ",error_code:" + error_code);
        Event.fireOut(EventName.UI.Base.OnRegisterLeaveRoom, new object[] { serviceId, playerid, error_code });
    }

    public void SMOnSyncPhase(ushort serviceId, int playerid, byte phase, uint duration)
    {
        Utils.Logger.LogInfo("SMOnSyncPhase : ", serviceId, playerid, phase, duration);
        // phase stays a raw byte and duration a uint; they are not converted.
        Event.fireOut(EventName.UI.Base.SMOnSyncPhase, new object[] { serviceId, playerid, phase, duration });
    }

    public void OnGetMatchData(ushort serviceId, Dictionary<string, object> match_data)
    {
        // The whole match state is wrapped in MATCH_DATA before it is fired.
        MATCH_DATA matchData = new MATCH_DATA(match_data);
        Event.fireOut(EventName.UI.Base.OnGetMatchData, new object[] { serviceId, matchData });
    }

    public void OnScoreGame(ushort serviceId, Dictionary<string, object> score_dic)
    {
        Utils.Logger.Debug("onScoreGame :" + serviceId);
        // The score list sits under the "values" key; a missing key throws KeyNotFoundException,
        // and a value that is not a List<object> throws InvalidCastException.
        List<object> lstScore = (List<object>)score_dic["values"];
        List<SCORE_DATA> lstScoreData = new List<SCORE_DATA>();
        // Each entry is a dictionary turned into SCORE_DATA, keeping the order in which the server
        // sent them.
        for (int i = 0; i < lstScore.Count; i++)
        {
            lstScoreData.Add(new SCORE_DATA((Dictionary<string, object>)lstScore[i]));
        }
        Event.fireOut(EventName.UI.Base.OnScoreGame, new object[] { serviceId, lstScoreData });
    }

    #region XAP_TOI

    public void OnActionFaild(ushort serviceId, ushort actionId, ushort errorCode)
    {
        Utils.Logger.LogInfo("AvatarProxy SMOnActionFaild : ", serviceId, actionId, errorCode);
        // Both numbers are cast to enums; C# allows a value with no named member, so unknown codes
        // still reach listeners as enum values.
        Event.fireOut(EventName.UI.Base.SMOnActionFaild, new object[] { serviceId, (ACTION)actionId, (ERROR_CODE)errorCode });
    }

    public void SMOnGetHandData(ushort serviceId, List<object> lstcard)
    {
        Utils.Logger.LogInfo("SMOnGetHandData : ", serviceId);
        // The hand is converted to a list of ushort card values with ConvertListTo.
        Event.fireOut(EventName.UI.Base.SMOnGetHandData, new object[] { serviceId, lstcard.ConvertListTo<ushort>() });
    }

    public void SMOnSyncMain(ushort serviceId, int playerid)
    {
        Utils.Logger.LogInfo("SMOnSyncMain : ", serviceId, playerid);
        // Names the player who holds the role that TakeMain and BuyMain deal with.
        Event.fireOut(EventName.UI.Base.SMOnSyncMain, new object[] { serviceId, playerid });
    }

    public void SMOnGetHandList(ushort serviceId, List<object> lstplayerid)
    {
        Utils.Logger.LogInfo("SMOnGetHandList : ", serviceId); 
        // Here the list holds player ids, so it is converted to int rather than ushort.
        Event.fireOut(EventName.UI.Base.SMOnGetHandList, new object[] { serviceId, lstplayerid.ConvertListTo<int>() });
    }

    public void SMOnSummonPair(ushort serviceId, int playerid, List<object> lstcard)
    {
        Utils.Logger.LogInfo("SMOnSummonPair : ", serviceId, playerid);
        // One group of cards becomes a flat ushort list.
        Event.fireOut(EventName.UI.MatchService.SMOnSummonPair, new object[] { serviceId, playerid, lstcard.ConvertListTo<ushort>() });
    }

    public void SMOnSummonPairs(ushort serviceId, int playerid, List<object> lstcards)
    {
        Utils.Logger.LogInfo("SMOnSummonPairs : ", serviceId , playerid);
        // Nested groups keep their grouping and become a list of ushort lists through
        // ConvertListOfListTo.
        Event.fireOut(EventName.UI.MatchService.SMOnSummonPairs, new object[] { serviceId, playerid, lstcards.ConvertListOfListTo<ushort>() });
    }

    public void SMOnSummonACard(ushort serviceId, int playerid, ushort card)
    {
        Utils.Logger.LogInfo("SMOnSummonACard : ", serviceId, playerid, card);
        // A single card value, not wrapped in a list.
        Event.fireOut(EventName.UI.MatchService.SMOnSummonACard, new object[] { serviceId, playerid, card });
    }

    public void SMOnDiscard(ushort serviceId, int playerid, ushort card)
    {
        Utils.Logger.LogInfo("SMOnDiscard : ", serviceId, playerid, card);
        // Same shape as SMOnSummonACard.
        Event.fireOut(EventName.UI.MatchService.SMOnDiscard, new object[] { serviceId, playerid, card });
    }

    public void SMOnDrawAFDCard(ushort serviceId, int playerid)
    {
        Utils.Logger.LogInfo("SMOnDrawAFDCard : ", serviceId, playerid);
        // Carries no card value at all, while SMOnDrawAFUCard below carries one.
        Event.fireOut(EventName.UI.MatchService.SMOnDrawAFDCard, new object[] { serviceId,playerid});
    }

    public void SMOnDrawAFUCard(ushort serviceId, int playerid, ushort card)
    {
        Utils.Logger.LogInfo("SMOnDrawAFUCard : ", serviceId, playerid, card);
        // The card value is passed on as received.
        Event.fireOut(EventName.UI.MatchService.SMOnDrawAFUCard, new object[] { serviceId, playerid, card });
    }

    public void SMOnDrawFDCards(ushort serviceId, int playerid, ushort ncard)
    {
        Utils.Logger.LogInfo("SMOnDrawFDCards : ", serviceId, playerid, ncard);
        // Only a count of cards is given, not their values.
        Event.fireOut(EventName.UI.MatchService.SMOnDrawFDCards, new object[] { serviceId, playerid, ncard });
    }

    public void SMOnDrawFUCards(ushort serviceId, int playerid, List<object> lstcard)
    {
        Utils.Logger.LogInfo("SMOnDrawFUCards : ", serviceId, playerid, lstcard.Count);
        // The drawn cards arrive as a list and are converted to ushort values.
        Event.fireOut(EventName.UI.MatchService.SMOnDrawFUCards, new object[] { serviceId, playerid, lstcard.ConvertListTo<ushort>() });
    }

    public void SMOnFlipHand(ushort serviceId, int playerid, List<object> hands)
    {
        Utils.Logger.LogInfo("AvatarProxy SMOnFlipHand : ", serviceId, playerid, hands.Count);
        // The shown hand is converted the same way as a drawn list.
        Event.fireOut(EventName.UI.MatchService.SMOnFlipHand, new object[] { serviceId, playerid,hands.ConvertListTo<ushort>()});
    }

	public void SMOnLoseMoney(ushort serviceId, int playerid, byte to_etype, int to_playerid, long money, ushort errorCode)
    {
        Utils.Logger.LogInfo("AvatarProxy SMOnLoseMoney : ", serviceId,playerid,to_etype, to_playerid,money,errorCode);
		// to_etype and to_playerid say where the money went; the fields are forwarded in the order
		// they arrive.
		Event.fireOut(EventName.UI.MatchService.SMOnLoseMoney, new object[] { serviceId, playerid, to_etype, to_playerid, money, errorCode });
    }

	public void SMOnWinMoney(ushort serviceId, int playerid, byte from_etype, int from_playerid, long money, ushort errorCode)
    {
        Utils.Logger.LogInfo("AvatarProxy SMOnWinMoney : ", serviceId, playerid,from_etype, from_playerid,money,errorCode);
		// Mirrors SMOnLoseMoney, with from_ fields for the source of the money.
		Event.fireOut(EventName.UI.MatchService.SMOnWinMoney, new object[] { serviceId, playerid,from_etype,from_playerid, money,errorCode});
    }

    public void SMOnNextRound(ushort serviceId, int oldHand, int newHand, uint duration)
    {
        Utils.Logger.LogInfo("AvatarProxy SMOnNextRound : ", serviceId, oldHand, newHand, duration);
        // The turn notices from here on share one shape: the previous holder, the next holder and
        // a duration.
        Event.fireOut(EventName.UI.MatchService.SMOnNextRound, new object[] { serviceId, oldHand,newHand,duration});
    }

    public void SMOnNextTurn(ushort serviceId, int oldHand, int newHand, uint duration)
    {
        Utils.Logger.LogInfo("AvatarProxy SMOnNextTurn : ", serviceId, oldHand, newHand, duration);
        // Same shape as SMOnNextRound, fired under its own event name.
        Event.fireOut(EventName.UI.MatchService.SMOnNextTurn, new object[] { serviceId, oldHand, newHand, duration });
    }

    public void SMOnIgnoreTurn(ushort serviceId, int oldHand, int newHand, uint duration)
    {
        Utils.Logger.LogInfo("AvatarProxy SMOnIgnoreTurn : ", serviceId, oldHand, newHand, duration);
        // Same four fields; only the event name differs.
        Event.fireOut(EventName.UI.MatchService.SMOnIgnoreTurn, new object[] { serviceId, oldHand, newHand, duration });
    }

    public void SMOnSkipTurn(ushort serviceId, int oldHand, int newHand, uint duration)
    {
        Utils.Logger.LogInfo("AvatarProxy SMOnSkipTurn : ", serviceId, oldHand, newHand, duration);
        // Same four fields, fired under SMOnSkipTurn.
        Event.fireOut(EventName.UI.MatchService.SMOnSkipTurn, new object[] { serviceId, oldHand, newHand, duration });
    }


    public void SMOnInterruptTurn(ushort serviceId, int oldHand, int newHand, uint duration)
    {
        Utils.Logger.LogInfo("AvatarProxy SMOnInterruptTurn : ", serviceId, oldHand, newHand, duration);
        // Same four fields, fired under SMOnInterruptTurn.
        Event.fireOut(EventName.UI.MatchService.SMOnInterruptTurn, new object[] { serviceId, oldHand, newHand, duration });
    }

    public void SMOnSummonCombine(ushort serviceId, int playerID, Dictionary<string, object> combine,uint data)
    {
        // The combination dictionary becomes CARD_COMBINE52, whose cbtype is logged.
        CARD_COMBINE52 cbCombine = new CARD_COMBINE52(combine);
        Utils.Logger.LogInfo("AvatarProxy SMOnSummonCombine : ", serviceId, playerID, cbCombine.cbtype,data);
        // Bits 0 and 1 of data become the two flags. On a little-endian platform BitArray bit 0 is
        // the lowest bit of data: data 3 gives true, true; data 2 gives false, true; data 0 gives
        // false, false. Higher bits are ignored.
        BitArray bit = new BitArray(BitConverter.GetBytes(data));
        bool SanhRong = bit.Get(0);
        bool SoSanh = bit.Get(1);
        Event.fireOut(EventName.UI.MatchService.SMOnSummonCombine, new object[] { serviceId, playerID, cbCombine, SanhRong, SoSanh });
    }

    #endregion

    #region Bacay

    public void SMOnBetTo(ushort serviceId, int playerid , byte etype, int toplayerid, long orderId, long money, ushort error_code)
    {
        Utils.Logger.LogInfo("SMOnBetTo : ", serviceId,playerid, etype, toplayerid, orderId, money, error_code);
        // Every bet notice in this region passes seven fields unchanged, with orderId identifying
        // the bet named in the accept and reject requests.
        Event.fireOut(EventName.UI.BaCay.SMOnBetTo, new object[] { serviceId, playerid, etype, toplayerid, orderId, money, error_code });
    }

    public void SMOnBetToAccept(ushort serviceId, int playerid, byte toetype, int toplayerId, long orderId, long money, ushort error_code)
    {
        Utils.Logger.LogInfo("Avatar SMOnBetToAccept : ", serviceId, playerid, toetype, toplayerId, orderId, money, error_code);
        // Same seven fields, reporting an accepted bet.
        Event.fireOut(EventName.UI.BaCay.SMOnBetToAccept, new object[] { serviceId, playerid, toetype, toplayerId, orderId, money, error_code });
    }

    public void SMOnBetClear(ushort serviceId, int playerid, byte toetype, int toplayerId, long orderId, long money, ushort error_code)
    {
        Utils.Logger.LogInfo("SMOnBetClear : ", serviceId, playerid, toetype, toplayerId, orderId, money,error_code);
        // Same seven fields, fired under SMOnBetClear.
        Event.fireOut(EventName.UI.BaCay.SMOnBetClear, new object[] { serviceId, playerid, toetype, toplayerId, orderId, money, error_code });
    }

    public void SMOnWinBet(ushort serviceId, int playerid, byte frometype, int fromplayerId, long orderId, long money, ushort error_code)
    {
        Utils.Logger.LogInfo("SMOnWinBet : ", serviceId, playerid, frometype, fromplayerId, orderId, money, error_code);
        // Uses from-fields for the bet's counterpart, the same way SMOnWinMoney does.
        Event.fireOut(EventName.UI.BaCay.SMOnWinBet, new object[] { serviceId, playerid, frometype, fromplayerId, orderId, money, error_code });
    }

    public void SMOnLoseBet(ushort serviceId, int playerid, byte frometype, int fromplayerId, long orderId, long money, ushort error_code)
    {
        Utils.Logger.LogInfo("SMOnLoseBet : ", serviceId, playerid, frometype, fromplayerId, orderId, money, error_code);
        // Same shape as SMOnWinBet.
        Event.fireOut(EventName.UI.BaCay.SMOnLoseBet, new object[] { serviceId, playerid, frometype, fromplayerId, orderId, money, error_code });
    }

    public void SMOnBetAcceptError(ushort serviceId, int playerid ,byte frometype, int fromplayerId, long orderId, long money, ushort error_code)
    {
        Utils.Logger.LogInfo("SMOnBetAcceptError : ", serviceId, playerid, frometype, fromplayerId, orderId, money, error_code);
        // Same seven fields; error_code is forwarded unchanged.
        Event.fireOut(EventName.UI.BaCay.SMOnBetAcceptError, new object[] { serviceId, playerid, frometype, fromplayerId, orderId, money, error_code });
    }

    public void SMOnBetDefaultTo(ushort serviceId, int playerid, byte toetype, int toplayerid, long orderid, long money, ushort error_code)
    {

        Utils.Logger.LogInfo("SMOnBetDefaultTo : ", serviceId, playerid, toetype, toplayerid, orderid, money, error_code);
        // Same seven fields, with to-fields for the target.
        Event.fireOut(EventName.UI.BaCay.SMOnBetDefaultTo, new object[] { serviceId, playerid, toetype, toplayerid, orderid, money, error_code });
    }

    #endregion

    #region Tai xiu

    public void SMOnTakeMain(ushort serviceId, int playerId , uint duration)
    {
        Utils.Logger.LogInfo("AvatarProxy SMOnTakeMain : ", serviceId, duration);
        // playerId is forwarded but not logged; duration is passed as a uint.
        Event.fireOut(EventName.UI.BaCay.SMOnTakeMain, new object[] { serviceId, playerId, duration });
    }

    public void SMOnBuyMain(ushort serviceId, int playerid, uint duration){
        Utils.Logger.LogInfo("AvatarProxy SMOnBuyMain : ", serviceId, playerid, duration);
        // Same shape as SMOnTakeMain and fired under the same event group.
        Event.fireOut(EventName.UI.BaCay.SMOnBuyMain, new object[] { serviceId, playerid, duration });
    }
    #endregion
    /// <summary>
    /// ////////////////////////////////TAIXIU GAME/////////////////////////////////////
    /// </summary>
    public void AddTXInfoListenerResp(ushort gameid, byte unit, Dictionary<string, object> dicinfo, Dictionary<string, object> dicresult, long low_team, long hi_team)
    {
        // Both dictionaries are wrapped before logging, and the log reads bet[0], so the info must
        // hold at least one bet entry.
        TAIXIU_INFO taiXiuInfo = new TAIXIU_INFO(dicinfo);
        TAIXIU_RESULT taiXiuResult = new TAIXIU_RESULT(dicresult);
        Utils.Logger.LogInfo("AvatarProxy AddTXInfoListenerResp : ", taiXiuInfo.matchID, taiXiuInfo.state, taiXiuInfo.duration, taiXiuInfo.bet[0]);
        // The unit byte is cast to MONEY, and the two team totals are passed unchanged as longs.
        Event.fireOut(EventName.UI.TAIXIU.AddTXInfoListenerResp, new object[] { gameid, (MONEY)unit, taiXiuInfo, taiXiuResult, low_team, hi_team});
    }

    public void OnGetTXInfo(byte unit, Dictionary<string, object> dicinfo)
    {
        TAIXIU_INFO taiXiuInfo = new TAIXIU_INFO(dicinfo);
        // Same wrapping and the same bet[0] read as AddTXInfoListenerResp, but with no result or
        // team totals.
        Utils.Logger.LogInfo("AvatarProxy OnGetTXInfo : ", taiXiuInfo.matchID, taiXiuInfo.state, taiXiuInfo.duration, taiXiuInfo.bet[0]);
        Event.fireOut(EventName.UI.TAIXIU.OnGetTXInfo, new object[] { (MONEY)unit, taiXiuInfo });
    }


    public void OnGetTXResult(byte unit, Dictionary<string, object> dicinfo, Dictionary<string, object> dicresult)
    {
        // Logs only the dictionary sizes, before any wrapping.
        Utils.Logger.LogInfo("AvatarProxy OnGetTXResult : ", unit, dicinfo.Count, dicresult.Count);
        TAIXIU_INFO taiXiuInfo = new TAIXIU_INFO(dicinfo);
        TAIXIU_RESULT taiXiuResult = new TAIXIU_RESULT(dicresult);
        // Carries both the info and the result objects, with the unit as MONEY.
        Event.fireOut(EventName.UI.TAIXIU.OnGetTXResult, new object[] { (MONEY)unit, taiXiuInfo, taiXiuResult });
    }

    public void OnGetTXBetInfo(byte unit, long low_team, long hi_team)
    {
        Utils.Logger.LogInfo("AvatarProxy OnGetTXBetInfo : ", unit,low_team,hi_team);
        // Only the two totals change here, so no dictionary needs converting.
        Event.fireOut(EventName.UI.TAIXIU.OnGetTXBetInfo, new object[] { (MONEY)unit, low_team,hi_team });
    }

    public void GetTXHistoryResp(List<object> lstdata)
    {
        Utils.Logger.LogInfo("AvatarProxy GetTXHistoryResp : ", lstdata.Count);
        // Each history entry must be a dictionary; the order is kept and not sorted, unlike the
        // slot and bank histories.
        List<TaiXiuHistory> his = new List<TaiXiuHistory>();
        foreach (object obj in lstdata)
        {
            his.Add(new TaiXiuHistory((Dictionary<string, object>)obj));
        }
        Event.fireOut(EventName.UI.TAIXIU.GetTXHistoryResp, new object[] { his });
    }

    public void GetTXMatchInfoResp(ushort serviceId, byte unit, Dictionary<string, object> dicinfors)
    {
        Utils.Logger.LogInfo("AvatarProxy GetTXMatchInfoResp : ",serviceId,unit);
        // unit stays a raw byte in the fired array here, unlike the other handlers of this game.
        TaiXiuMatchInfo info = new TaiXiuMatchInfo(dicinfors);
        Event.fireOut(EventName.UI.TAIXIU.GetTXMatchInfoResp, new object[] { serviceId, unit, info });
    }

    public void GetTXMatchDetailResp(ushort serviceId, long matchId, List<object> dicLow, List<object> dicHi, int index, int maxPage)
    {
        Utils.Logger.LogInfo("AvatarProxy GetTXMatchDetailResp : ", serviceId, matchId, dicLow.Count, dicHi.Count,index,maxPage);
        // The low and high lists are converted separately into TaiXiuMatchDetail entries; index
        // and maxPage pass through for paging.
        List<TaiXiuMatchDetail> lstLow = new List<TaiXiuMatchDetail>();
        List<TaiXiuMatchDetail> lstHi = new List<TaiXiuMatchDetail>();
        foreach (object obj in dicLow)
        {
            lstLow.Add(new TaiXiuMatchDetail((Dictionary<string, object>)obj));
        }
        foreach (object obj in dicHi)
        {
            lstHi.Add(new TaiXiuMatchDetail((Dictionary<string, object>)obj));
        }
        Event.fireOut(EventName.UI.TAIXIU.GetTXMatchDetailResp, new object[] { serviceId, matchId, lstLow, lstHi, index, maxPage});
    }
    #endregion

    #region SPIN

    public void SSSpinResp(Int64 matchId ,ushort serviceId, int userArg, int spinType, byte endSession, Dictionary<string, object> dicspinData)
    {
        // Only the spin data dictionary is wrapped; matchId, userArg, spinType and endSession are
        // forwarded unchanged.
        SLOT_SPINDATA spinData = new SLOT_SPINDATA(dicspinData);
        Event.fireOut(EventName.UI.SPIN.SSSpinResp, new object[] { matchId, serviceId, userArg, spinType, endSession, spinData });
    }

    public void SSOpenUIResp(ushort serviceId, Dictionary<string, object> dicbag, List<object> itemID, List<object> itemHeld,ushort errorCode)
    {
        // itemID and itemHeld are converted to separate int lists, and their positions are not
        // paired or checked here.
        SLOT_BAGDATA bagdata = new SLOT_BAGDATA(dicbag);
        Event.fireOut(EventName.UI.SPIN.SSOpenUIResp, new object[] { serviceId, bagdata, itemID.ConvertListTo<int>(), itemHeld.ConvertListTo<int>(),errorCode });
    }

    public void SSGetHistoryResp(ushort serviceId, List<object> lsthistories, int index, int maxPage)
    {
        // Every entry must be a dictionary, or the cast throws.
        List<SlotHistory> lsthis = new List<SlotHistory>();
        for (int i = 0; i < lsthistories.Count; i++)
        {
            Dictionary<string, object> dicHistory = (Dictionary<string, object>)lsthistories[i];
            SlotHistory his = new SlotHistory(dicHistory);
            lsthis.Add(his);
        }
        // List.Sort with SlotHistory.OrderByTime reorders the page before it is fired, so
        // listeners do not see the server's order; Sort is not stable, so entries that compare
        // equal may swap.
        lsthis.Sort(SlotHistory.OrderByTime);
        Event.fireOut(EventName.UI.SPIN.SSGetHistoryResp, new object[] { serviceId, lsthis, index, maxPage });
    }

    public void OnGetJackpotInfo(List<object> lstSid, List<object> lstmoney)
    {
        // Two parallel lists: service ids as ushort and amounts as int; their lengths are not
        // checked against each other.
        Event.fireOut(EventName.UI.SPIN.OnGetJackpotInfo, new object[] { lstSid.ConvertListTo<ushort>(), lstmoney.ConvertListTo<int>() });
    }

    public void SSX2ChanceResp(ushort serviceId, int money, List<object> result, int state, ushort error)
    {
        // The result values are converted to short, not the ushort used for cards.
        Event.fireOut(EventName.UI.SPIN.SSX2ChanceResp, new object[] { serviceId, money, result.ConvertListTo<short>(), state, error });
    }
    #endregion


    public void GetBankHistoryResp(byte htype, List<object> listinfos, int index, int maxPage)
    {
        Utils.Logger.LogInfo("Avatar GetBankHistoryResp: ", htype, listinfos.Count, index, maxPage);
        List<HISTORY_DATA> datas = new List<HISTORY_DATA>();
        // Each entry is mapped to HISTORY_DATA through MIUtils.DicToObject, not through a
        // dictionary constructor.
        for (int i = 0; i < listinfos.Count; i++)
        {
            HISTORY_DATA iteminfo = RendaLia.MIUtils.DicToObject<HISTORY_DATA>(listinfos[i]);
            datas.Add(iteminfo);
        }
        // The page is sorted by HISTORY_DATA.OrderByTime before firing; index and maxPage are
        // forwarded for paging.
        datas.Sort(HISTORY_DATA.OrderByTime);
        Event.fireOut(EventName.UI.History.OnGetHistory, new object[] { htype, datas, index, maxPage });
    }

    #region MAIL
    public void OnGetMailInfo(List<object> lstData, Int32 index, Int32 maxPage)
    {
        // Every entry becomes a MAIL_INFO, keeping the order the server sent.
        List<MAIL_INFO> lstMail = new List<MAIL_INFO>();
        foreach (object obj in lstData)
        {
            MAIL_INFO mail = new MAIL_INFO((Dictionary<string, object>)obj);
            lstMail.Add(mail);
        }
        Utils.Logger.LogInfo("AvatarProxy OnGetMailInfo : ", lstMail.Count,index,maxPage);
        Event.fireOut(EventName.UI.MAIL.OnGetMailInfo, new object[] { lstMail,index,maxPage});
    }

    public void MailReadResp(Dictionary<string, object> mailDetail, UInt16 errorCode)
    {
        // The detail is wrapped before errorCode is checked, so a failed read still builds a
        // MAIL_DETAIL from whatever dictionary arrives.
        MAIL_DETAIL detail = new MAIL_DETAIL(mailDetail);
        Utils.Logger.LogInfo("AvatarProxy MailReadResp : ", detail.mail_id, detail.title);
        Event.fireOut(EventName.UI.MAIL.MailReadResp, new object[] { detail ,errorCode });
    }

    public void OnRecvMail(Dictionary<string, object> mailInfo)
    {
        // A newly arrived mail is a single MAIL_INFO, with no paging fields.
        MAIL_INFO info = new MAIL_INFO(mailInfo);
        Utils.Logger.LogInfo("AvatarProxy OnRecvMail : ", info.mail_id, info.title);
        Event.fireOut(EventName.UI.MAIL.OnRecvMail, new object[] { info});
    }

    public void OnMailRefreshCaptcha(Int64 mail_id, Int64 capcharId, UInt16 errorCode)
    {
        // Both ids are Int64 and are forwarded unchanged with the code.
        Utils.Logger.LogInfo("AvatarProxy OnMailRefreshCaptcha : ", mail_id, capcharId, errorCode);
        Event.fireOut(EventName.UI.MAIL.OnMailRefreshCaptcha, new object[] { mail_id, capcharId, errorCode });
    }

    public void MailGetAttachInfoResp(Int64 mail_id, Dictionary<string, object> attachment, Int64 captcharId, UInt16 errorCode)
    {
        // The attachment dictionary becomes an ATTACHMENT; the captcha id and the code pass
        // through.
        ATTACHMENT attach = new ATTACHMENT(attachment);
        Utils.Logger.LogInfo("AvatarProxy OnMailRefreshCaptcha : ", mail_id, attach, captcharId, errorCode);
        Event.fireOut(EventName.UI.MAIL.MailGetAttachInfoResp, new object[] { mail_id, attach, captcharId, errorCode });
    }

    public void MailRecvAttachResp(Int64 mail_id, UInt16 errorCode)
    {
        // Reports only the mail id and a code.
        Utils.Logger.LogInfo("AvatarProxy MailRecvAttachResp : ", mail_id, errorCode);
        Event.fireOut(EventName.UI.MAIL.MailRecvAttachResp, new object[] { mail_id, errorCode });
    }
    #endregion

    #region LIENG
    public void SMOnBetCall(ushort serviceId, int playerId,int money, int nextPlayerId, UInt32 duration )
    {
        Utils.Logger.LogInfo("Avatar SMOnBetCall: ", serviceId, playerId, money, nextPlayerId, duration);
        // Each notice here names the acting player, an amount where there is one, the next player
        // and a duration.
        Event.fireOut(EventName.UI.LIENG.SMOnBetCall, new object[] {serviceId, playerId, money, nextPlayerId, duration });
    }

    public void SMOnBetRaise(ushort serviceId, int playerId, int money, int nextPlayerId, UInt32 duration)
    {
        Utils.Logger.LogInfo("Avatar SMOnBetRaise: ", serviceId, playerId, money, nextPlayerId, duration);
        // Same fields as SMOnBetCall.
        Event.fireOut(EventName.UI.LIENG.SMOnBetRaise, new object[] { serviceId, playerId, money, nextPlayerId, duration });
    }

    public void SMOnBetFold(ushort serviceId, int playerId, int nextPlayerId, UInt32 duration)
    {
        Utils.Logger.LogInfo("Avatar SMOnBetFold: ", serviceId, playerId, nextPlayerId, duration);
        // No amount is included, since a fold moves no money.
        Event.fireOut(EventName.UI.LIENG.SMOnBetFold, new object[] { serviceId, playerId, nextPlayerId, duration });
    }

    public void SMOnBetAllIn(ushort serviceId, int playerId,int money, int nextPlayerId, UInt32 duration)
    {
        Utils.Logger.LogInfo("Avatar SMOnBetAllIn: ", serviceId, playerId, money, nextPlayerId, duration);
        // Same fields as SMOnBetCall; the amount is an int.
        Event.fireOut(EventName.UI.LIENG.SMOnBetAllIn, new object[] { serviceId, playerId, money, nextPlayerId, duration });
    }
    #endregion

    #region CHARGE

    public void OpenUIChargeResp(Int64 captcharID, UInt16 errorCode)
    {
        Utils.Logger.LogInfo("AvatarProxy OpenUIChargeResp : ",captcharID,errorCode );
        // Delivers a captcha id with an error code.
        Event.fireOut(EventName.UI.CHARGE.OpenUIChargeResp, new object[] { captcharID,errorCode});
    }

    public void OnChargeResp(string orderID, Int32 money, byte unit, UInt16 error, string desc)
    {
        Utils.Logger.LogInfo("AvatarProxy ChargeResp : ", orderID, money, unit,error,desc );
        // orderID stays a string and unit a raw byte; desc is passed on as received.
        Event.fireOut(EventName.UI.CHARGE.ChargeResp, new object[] { orderID, money, unit, error, desc });
    }

    public void OnChargeRefreshCaptcha(Int64 captchaID, UInt16 errorCode)
    {
        Utils.Logger.LogInfo(new object[] { "AvatarProxy OnChargeRefreshCaptcha : ", captchaID, errorCode });
        // Same shape as OpenUIChargeResp, fired under its own event.
        Event.fireOut(EventName.UI.CHARGE.OnChargeRefreshCaptcha, new object[] { captchaID, errorCode });
    }

    #endregion

    #region CASHOUT

    public void GetOrderIDResp(String productID, String orderID, String shortOrderID, Int32 timeout, UInt16 error)
    {
        // Delivers a full order id, a short order id and a timeout as an Int32.
        Utils.Logger.LogInfo("AvatarProxy GetOrderIDResp : ", productID, orderID, shortOrderID,timeout,error);
        Event.fireOut(EventName.UI.CHARGE.GetOrderIDResp, new object[] { productID, orderID, shortOrderID, timeout, error });
    }

    public void OnBuyProductResp(string productID, byte extra_data_type, string extra_data, UInt16 errorCode)
    {
        Utils.Logger.LogInfo(new object[] { "OnBuyProductResp : ", productID, extra_data_type, extra_data, errorCode });
        // extra_data_type is forwarded next to extra_data as a raw byte.
        Event.fireOut(EventName.UI.CASHOUT.OnBuyProductResp, new object[] { productID, extra_data_type, extra_data, errorCode });
    }

    public void GetMoneyExchangeInfoResp(float rate)
    {
        Utils.Logger.LogInfo("GetMoneyExchangeInfoResp : ",rate);
        // A single float rate, forwarded unchanged.
        Event.fireOut(EventName.UI.CHARGE.GetMoneyExchangeInfoResp, new object[] { rate});
    }
    #endregion

    #region Roulette Event

    public void GetEventRouletteSpinBagResp(ushort serviceId, List<object> lstBag, UInt16 errorCode)
    {
        // Each bag entry is mapped to ROULETTE_BAGDATA through MIUtils.DicToObject; an empty
        // lstBag fires an empty list.
        List<ROULETTE_BAGDATA> datas = new List<ROULETTE_BAGDATA>();
        foreach(var x in lstBag) {
            datas.Add(RendaLia.MIUtils.DicToObject<ROULETTE_BAGDATA>(x));
        }
        Utils.Logger.LogInfo("GetEventRouletteSpinBagResp : ", serviceId, datas.Count, errorCode);
        Event.fireOut(EventName.UI.ROULETTE.GetEventRouletteSpinBagResp, new object[] { serviceId, datas, errorCode });
    }

    public void RouletteSpinResp(ushort serviceId, List<object> spinResult, UInt16 errorCode)
    {
        // Each spin result is mapped to ROULETTE_SPINDATA the same way, keeping the server's
        // order.
        List<ROULETTE_SPINDATA> datas = new List<ROULETTE_SPINDATA>();
        foreach (var x in spinResult)
        {
            datas.Add(RendaLia.MIUtils.DicToObject<ROULETTE_SPINDATA>(x));
        }
        Utils.Logger.LogInfo("RouletteSpinResp : ", serviceId, datas.Count, errorCode);
        Event.fireOut(EventName.UI.ROULETTE.RouletteSpinResp, new object[] { serviceId, datas, errorCode });
    }
    #endregion

}
}
