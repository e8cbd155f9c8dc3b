/*
 * Gathers event names as compile-time string constants grouped in nested static classes. The
 * nesting only groups the names for readers. A const string keeps no trace of its class, so two
 * constants with the same text, wherever they sit, name one event. Const values are copied into
 * each caller when it is compiled, so changing a value needs every assembly that uses it rebuilt.
 */
namespace KBEngine
{
	/// <summary>
	/// Names of the KBEngine events. Each value equals its own name, so the names the plugin fires
	/// by literal (UI.Base.onKicked, ...) match. Avatar.* are in-events handled by AvatarProxy,
	/// UI.* are out-events heard by the interface.
	/// </summary>
	public static class EventName
	{
		/// <summary>
		/// These two values are plain words without the Req suffix that many Avatar names carry. No
		/// UI name shares their stems.
		/// </summary>
		public static class Account
		{
			public const string CreateCharacter = "CreateCharacter";
			public const string EnterGame = "EnterGame";
		}

		public static class Avatar
		{
			/// <summary>
			/// Its Resp counterpart by name, AddChatListenerResp, sits in UI.MSG rather than in
			/// UI.Base. RemoveChatListenerReq pairs the same way with RemoveChatListenerResp.
			/// </summary>
			public const string AddChatListenerReq = "AddChatListenerReq";
			/// <summary>
			/// By GameType's description, the service type in this request is a GameType number.
			/// The Resp names with this stem and with the Remove stem are in UI.Base.
			/// </summary>
			public const string AddServiceInfoListenerReq = "AddServiceInfoListenerReq";
			public const string BaseCall = "BaseCall";
			/// <summary>
			/// CancelLeaveRoom, EnterService and LeaveService have On-prefixed counterparts in
			/// UI.Base rather than Resp names.
			/// </summary>
			public const string CancelLeaveRoom = "CancelLeaveRoom";
			public const string ChatReq = "ChatReq";
			public const string EnterService = "EnterService";
			/// <summary>
			/// The On-named counterpart of GetHistory lives in its own UI.History class. It is
			/// distinct from the SPIN and TAIXIU history strings, so each history flow has its own
			/// event.
			/// </summary>
			public const string GetHistory = "GetHistory";
			public const string LeaveService = "LeaveService";
			public const string Logout = "Logout";
			public const string RemoveChatListenerReq = "RemoveChatListenerReq";
			public const string RemoveServiceInfoListenerReq = "RemoveServiceInfoListenerReq";
			public const string say = "say";

			/// <summary>
			/// Some requests here have a UI.BaCay name with On inserted after SM or put in front,
			/// such as SMBetToReq with SMOnBetTo and TakeMain with SMOnTakeMain. Others, like
			/// SMBetRejectReq, have no name of the same stem.
			/// </summary>
			public static class BaCay
			{
				public const string BuyMain = "BuyMain";
				public const string SMBetAcceptReq = "SMBetAcceptReq";
				public const string SMBetRejectReq = "SMBetRejectReq";
				public const string SMBetToReq = "SMBetToReq";
				public const string TakeMain = "TakeMain";
			}

			/// <summary>
			/// Every request here maps to UI.LIENG by dropping Req and putting On after SM:
			/// SMBetAllInReq becomes SMOnBetAllIn, and likewise for Call, Fold and Raise.
			/// </summary>
			public static class LIENG
			{
				public const string SMBetAllInReq = "SMBetAllInReq";
				public const string SMBetCallReq = "SMBetCallReq";
				public const string SMBetFoldReq = "SMBetFoldReq";
				public const string SMBetRaiseReq = "SMBetRaiseReq";
			}

			/// <summary>
			/// Only some of these share a stem with a UI.MatchService name, such as SMDiscardReq
			/// with SMOnDiscard and SMSummonPairsReq with SMOnSummonPairs. SMSummonAllReq has none,
			/// so check the other side by its full string.
			/// </summary>
			public static class MatchService
			{
				public const string SMDiscardReq = "SMDiscardReq";
				public const string SMDrawACardReq = "SMDrawACardReq";
				public const string SMDrawCardsReq = "SMDrawCardsReq";
				public const string SMPickupACardReq = "SMPickupACardReq";
				public const string SMSkipPhaseReq = "SMSkipPhaseReq";
				public const string SMSummonACardReq = "SMSummonACardReq";
				public const string SMSummonAllReq = "SMSummonAllReq";
				public const string SMSummonPairReq = "SMSummonPairReq";
				public const string SMSummonPairsReq = "SMSummonPairsReq";
			}

			/// <summary>
			/// These values start with lower-case set, unlike most others. Each must match the
			/// literal it stands for character for character.
			/// </summary>
			public static class Propety
			{
				public const string setProfileAvatar = "setProfileAvatar";
				public const string setcash = "setcash";
				public const string setgold = "setgold";
				public const string setlockedCash = "setlockedCash";
				public const string setlockedGold = "setlockedGold";
			}

			/// <summary>
			/// Both requests have Resp partners in UI.SPIN. UI.SPIN's other names, such as
			/// OnGetJackpotInfo and SSX2ChanceResp, have no request here.
			/// </summary>
			public static class SPIN
			{
				public const string SSGetHistoryReq = "SSGetHistoryReq";
				public const string SSSpinReq = "SSSpinReq";
			}

			/// <summary>
			/// Three of these gain Resp in UI.TAIXIU: GetTXHistory, GetTXMatchDetail and
			/// GetTXMatchInfo. DatCua has no name with its stem there.
			/// </summary>
			public static class TAIXIU
			{
				public const string DatCua = "DatCua";
				public const string GetTXHistory = "GetTXHistory";
				public const string GetTXMatchDetail = "GetTXMatchDetail";
				public const string GetTXMatchInfo = "GetTXMatchInfo";
			}
		}

		public static class UI
		{
			public static class BaCay
			{
				public const string SMOnBetAcceptError = "SMOnBetAcceptError";
				public const string SMOnBetClear = "SMOnBetClear";
				public const string SMOnBetDefaultTo = "SMOnBetDefaultTo";
				public const string SMOnBetTo = "SMOnBetTo";
				public const string SMOnBetToAccept = "SMOnBetToAccept";
				public const string SMOnBuyMain = "SMOnBuyMain";
				public const string SMOnLoseBet = "SMOnLoseBet";
				public const string SMOnTakeMain = "SMOnTakeMain";
				public const string SMOnWinBet = "SMOnWinBet";
			}

			/// <summary>
			/// Names the plugin fires by literal, such as onKicked, only mirror that literal here.
			/// Changing their text alone would stop them matching.
			/// </summary>
			public static class Base
			{
				public const string AddServiceInfoListenerResp = "AddServiceInfoListenerResp";
				public const string Baseapp_importClientEntityDef = "Baseapp_importClientEntityDef";
				public const string Baseapp_importClientMessages = "Baseapp_importClientMessages";
				public const string Loginapp_importClientMessages = "Loginapp_importClientMessages";
				public const string OnBattlePrepared = "OnBattlePrepared";
				public const string OnBattleStop = "OnBattleStop";
				public const string OnCancelLeaveRoom = "OnCancelLeaveRoom";
				public const string OnEnterRoom = "OnEnterRoom";
				public const string OnEnterService = "OnEnterService";
				public const string OnGetMatchData = "OnGetMatchData";
				public const string OnLeaveRoom = "OnLeaveRoom";
				public const string OnLeaveService = "OnLeaveService";
				public const string OnPlayerEnterRoom = "OnPlayerEnterRoom";
				public const string OnPlayerLeaveRoom = "OnPlayerLeaveRoom";
				public const string OnRegisterLeaveRoom = "OnRegisterLeaveRoom";
				public const string OnScoreGame = "OnScoreGame";
				public const string RemoveServiceInfoListenerResp = "RemoveServiceInfoListenerResp";
				public const string SMOnActionFaild = "SMOnActionFaild";
				public const string SMOnGetHandData = "SMOnGetHandData";
				public const string SMOnGetHandList = "SMOnGetHandList";
				public const string SMOnSyncMain = "SMOnSyncMain";
				/// <summary>
				/// Per CARDDEF.PHASE's description, this event carries a phase value.
				/// </summary>
				public const string SMOnSyncPhase = "SMOnSyncPhase";
				public const string onConnectStatus = "onConnectStatus";
				public const string onCreateAvatarResult = "onCreateAvatarResult";
				public const string onDisableConnect = "onDisableConnect";
				public const string onEnterGameSuccessfully = "onEnterGameSuccessfully";
				public const string onKicked = "onKicked";
				public const string onLoginBaseapp = "onLoginBaseapp";
				public const string onLoginBaseappFailed = "onLoginBaseappFailed";
				public const string onLoginFailed = "onLoginFailed";
				public const string onLoginSuccessfully = "onLoginSuccessfully";
				public const string onReloginBaseappFailed = "onReloginBaseappFailed";
				public const string onReloginBaseappSuccessfully = "onReloginBaseappSuccessfully";
				public const string onScriptVersionNotMatch = "onScriptVersionNotMatch";
				public const string onVersionNotMatch = "onVersionNotMatch";
			}

			public static class CASHOUT
			{
				public const string OnBuyProductResp = "OnBuyProductResp";
			}

			/// <summary>
			/// Refreshing the captcha has a separate name for each feature, this one and
			/// OnMailRefreshCaptcha in MAIL, so listening for one does not catch the other.
			/// </summary>
			public static class CHARGE
			{
				public const string ChargeResp = "ChargeResp";
				public const string GetMoneyExchangeInfoResp = "GetMoneyExchangeInfoResp";
				public const string GetOrderIDResp = "GetOrderIDResp";
				public const string OnChargeRefreshCaptcha = "OnChargeRefreshCaptcha";
				public const string OpenUIChargeResp = "OpenUIChargeResp";
			}

			public static class History
			{
				public const string OnGetHistory = "OnGetHistory";
			}

			public static class LIENG
			{
				public const string SMOnBetAllIn = "SMOnBetAllIn";
				public const string SMOnBetCall = "SMOnBetCall";
				public const string SMOnBetFold = "SMOnBetFold";
				public const string SMOnBetRaise = "SMOnBetRaise";
			}

			public static class MAIL
			{
				public const string MailGetAttachInfoResp = "MailGetAttachInfoResp";
				public const string MailReadResp = "MailReadResp";
				public const string MailRecvAttachResp = "MailRecvAttachResp";
				public const string OnGetMailInfo = "OnGetMailInfo";
				public const string OnMailRefreshCaptcha = "OnMailRefreshCaptcha";
				public const string OnRecvMail = "OnRecvMail";
			}

			public static class MSG
			{
				public const string AddChatListenerResp = "AddChatListenerResp";
				public const string OnChat = "OnChat";
				public const string RemoveChatListenerResp = "RemoveChatListenerResp";
				public const string ShowTextID = "ShowTextID";
				public const string ShowTextIDWithArgs = "ShowTextIDWithArgs";
				public const string onSay = "onSay";
			}

			public static class MatchService
			{
				public const string SMOnDiscard = "SMOnDiscard";
				public const string SMOnDrawAFDCard = "SMOnDrawAFDCard";
				public const string SMOnDrawAFUCard = "SMOnDrawAFUCard";
				public const string SMOnDrawFDCards = "SMOnDrawFDCards";
				public const string SMOnDrawFUCards = "SMOnDrawFUCards";
				public const string SMOnFlipHand = "SMOnFlipHand";
				public const string SMOnIgnoreTurn = "SMOnIgnoreTurn";
				public const string SMOnInterruptTurn = "SMOnInterruptTurn";
				public const string SMOnLoseMoney = "SMOnLoseMoney";
				public const string SMOnNextRound = "SMOnNextRound";
				public const string SMOnNextTurn = "SMOnNextTurn";
				public const string SMOnSkipTurn = "SMOnSkipTurn";
				public const string SMOnSummonACard = "SMOnSummonACard";
				public const string SMOnSummonCombine = "SMOnSummonCombine";
				public const string SMOnSummonPair = "SMOnSummonPair";
				public const string SMOnSummonPairs = "SMOnSummonPairs";
				public const string SMOnWinMoney = "SMOnWinMoney";
			}

			public static class ROULETTE
			{
				public const string GetEventRouletteSpinBagResp = "GetEventRouletteSpinBagResp";
				public const string RouletteSpinResp = "RouletteSpinResp";
			}

			public static class SPIN
			{
				public const string OnGetJackpotInfo = "OnGetJackpotInfo";
				public const string SSGetHistoryResp = "SSGetHistoryResp";
				public const string SSOpenUIResp = "SSOpenUIResp";
				public const string SSSpinResp = "SSSpinResp";
				public const string SSX2ChanceResp = "SSX2ChanceResp";
			}

			/// <summary>
			/// AddTXInfoListenerResp has no Req of the same stem anywhere in Avatar.
			/// </summary>
			public static class TAIXIU
			{
				public const string AddTXInfoListenerResp = "AddTXInfoListenerResp";
				public const string GetTXHistoryResp = "GetTXHistoryResp";
				public const string GetTXMatchDetailResp = "GetTXMatchDetailResp";
				public const string GetTXMatchInfoResp = "GetTXMatchInfoResp";
				public const string OnGetTXBetInfo = "OnGetTXBetInfo";
				public const string OnGetTXInfo = "OnGetTXInfo";
				public const string OnGetTXResult = "OnGetTXResult";
			}

			/// <summary>
			/// These names carry no SM, Req or Resp marks, and no Avatar name shares their stems.
			/// </summary>
			public static class UIUpdate
			{
				public const string ChangeAvatar = "ChangeAvatar";
				public const string ChangeLanguage = "ChangeLanguage";
				public const string DownloadDone = "DownloadDone";
				public const string UpdateMoney = "UpdateMoney";
			}
		}
	}
}
