/*
 * Drives the in-room card table view. Server callbacks for room entry, phase sync, hands, scores
 * and bet notifications arrive as public methods, find the seated PlayerManager objects by player
 * id, and switch pages through UIManager. Player clicks go the other way, through the
 * UIBaCayProcess found in Start. OnBattlePrepared and OnGetHandInfo set per-battle counters, and
 * ShowAnChuong and ShowAnGa record player ids; together these decide which result effects
 * SMOnWinBet spawns. OnBattleStop despawns those effects and resets the pot and the bet records.
 * OnRoomEnter must run first, because it fixes mySlot and the seat mapping that later seat lookups
 * rely on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using KBEngine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIBacayManager : BSingleton<UIBacayManager>
{
	/// <summary>
	/// Seated players currently shown. Every lookup by player id goes through this list, and
	/// entries leave it only in onPlayerLeaveRoom.
	/// </summary>
	private List<PlayerManager> playerManagerList = new List<PlayerManager>();

	[SerializeField]
	private UnityEngine.UI.Button menuButton;

	[SerializeField]
	private UnityEngine.UI.Button chatButton;

	[SerializeField]
	private UnityEngine.UI.Button DatCuocButton;

	[SerializeField]
	private UnityEngine.UI.Button gopGaButton1;

	[SerializeField]
	private UnityEngine.UI.Button gopGaButton2;

	[SerializeField]
	private UnityEngine.UI.Button latBaiButton;

	[SerializeField]
	private UnityEngine.UI.Button exitGameTypeButton;

	[SerializeField]
	private UnityEngine.UI.Text PhinhGopGaText;

	/// <summary>
	/// Pot total shown in PhinhGopGaText. It grows in SMOnBetDefaultTo for bets whose toetype and
	/// toplayerid are both 1, and returns to 0 in OnBattleStop.
	/// </summary>
	private long gopGaMoney;

	/// <summary>
	/// Seat anchors indexed by the local seat index from Utilities.ConvertPosFromServer. The
	/// "Player" + index item name uses the same index.
	/// </summary>
	[SerializeField]
	private Transform[] playerPos;

	public Transform chickenTrans;

	/// <summary>
	/// Stays -1 until SYNC_INFO sets it, so no seat matches the chuong before then.
	/// </summary>
	public int chuongPlayerId = -1;

	private UIBaCayProcess process;

	private int myPlayerId;

	/// <summary>
	/// The local player's server slot, used as the reference when converting every other player's
	/// slot to a local seat.
	/// </summary>
	private int mySlot;

	/// <summary>
	/// True between OnBattlePrepared and OnBattleStop.
	/// </summary>
	private bool isPlay;

	/// <summary>
	/// Chuong bets won and lost in this battle. When either count equals playsInBattle - 1 (for
	/// example the third one with 4 players in the battle), SMOnWinBet spawns CaNhaSangTien or
	/// PhatLuong.
	/// </summary>
	private int ChuongWinCount;

	private int ChuongLoseCount;

	/// <summary>
	/// Gate for LeaveRoom. It turns false when a leave or cancel request is sent and true again
	/// when onRegisterLeaveRoom or onCancelLeaveRoom arrives, so only one request is pending at a
	/// time.
	/// </summary>
	private bool isServerResponse = true;

	/// <summary>
	/// Number of hands in the current battle, set by OnGetHandInfo or onGetMatchData.
	/// </summary>
	private int playsInBattle;

	/// <summary>
	/// Player ids recorded by ShowAnChuong and ShowAnGa, with 0 meaning none this battle. They keep
	/// effects from piling up: ShowThang skips both ids, while ShowThua and ShowCaNhaSangTien skip
	/// the AnGa id.
	/// </summary>
	private int playerIDAnChuong;

	private int playerIDAnGa;

	/// <summary>
	/// Toggled by each accepted LeaveRoom click and decides whether the next click registers a
	/// leave or cancels it.
	/// </summary>
	private bool isRegisterLeaveRoom;

	[SerializeField]
	private Image[] cardArr;

	/// <summary>
	/// onGetMatchData keeps rescheduling itself until this becomes true.
	/// </summary>
	private bool isEnterRoom;

	/// <summary>
	/// Effects spawned through ContentMgr during a battle, all despawned by ClearEffects.
	/// </summary>
	private List<GameObject> battleEffects = new List<GameObject>();

	private void Start()
	{
		// The click handlers and LeaveRoom all call through this UIBaCayProcess, so one must exist
		// in the scene when Start runs.
		process = UnityEngine.Object.FindObjectOfType<UIBaCayProcess>();
		DatCuocButton.onClick.AddListener(delegate
		{
			onClickDatCuoc();
		});
		latBaiButton.onClick.AddListener(delegate
		{
			PutDownAll();
		});
		gopGaButton1.onClick.AddListener(delegate
		{
			onClickDanhGa();
		});
		menuButton.onClick.AddListener(delegate
		{
			LeaveRoom();
		});
		exitGameTypeButton.onClick.AddListener(delegate
		{
			LeaveRoom();
		});
	}

	private void OnDestroy()
	{
		// Removes the listeners added in Start so the buttons keep no delegates into this
		// destroyed object.
		DatCuocButton.onClick.RemoveAllListeners();
		latBaiButton.onClick.RemoveAllListeners();
		gopGaButton1.onClick.RemoveAllListeners();
		menuButton.onClick.RemoveAllListeners();
		exitGameTypeButton.onClick.RemoveAllListeners();
	}

	private void ShowMessage(string mess, float time = 5f)
	{
		BSingleton<UIGameMgr>.Instance.ShowMessage(mess, time);
	}

	/// <summary>
	/// The bet always goes to chuongPlayerId, using the bet slider's current value.
	/// </summary>
	private void onClickDatCuoc()
	{
		SingletonMonoBehaviour<UIManager>.Instance.ShowPage("BetedPage");
		BetToPlayer(chuongPlayerId, (uint)BSingleton<betSliderManager>.Instance.currentValue);
	}

	private void onClickDanhGa()
	{
		process.BetToRoom();
	}

	/// <summary>
	/// infos must contain the local player, because that entry's slot becomes mySlot, which every
	/// seat conversion depends on.
	/// </summary>
	public void OnRoomEnter(ushort roomNo, List<PLAYER_INFOS> infos)
	{
		ShowMessage(GameData.LanguageData.GetContent(101), 0f);
		myPlayerId = BSingleton<UIGameProcess>.Instance.playerID;
		mySlot = infos.Find((PLAYER_INFOS x) => x.playerId == myPlayerId).slot;
		foreach (PLAYER_INFOS info in infos)
		{
			int seatIndex = Utilities.ConvertPosFromServer(info.slot, mySlot);
			Debug.Log("Player" + seatIndex);
			// The item name and the anchor share the seat index. Scale and position are reset
			// after reparenting so the item sits exactly on its anchor.
			PlayerManager item = SingletonMonoBehaviour<ContentMgr>.Instance.GetItem<PlayerManager>("Player" + seatIndex);
			item.Init(info);
			item.transform.SetParent(playerPos[seatIndex]);
			item.transform.localScale = Vector3.one;
			item.transform.localPosition = Vector3.zero;
			playerManagerList.Add(item);
		}
		isPlay = false;
		isEnterRoom = true;
	}

	/// <summary>
	/// Places a newcomer the same way OnRoomEnter does, using the mySlot that OnRoomEnter stored.
	/// </summary>
	public void OnPlayerEnterRoom(PLAYER_INFOS info)
	{
		int seatIndex = Utilities.ConvertPosFromServer(info.slot, mySlot);
		PlayerManager item = SingletonMonoBehaviour<ContentMgr>.Instance.GetItem<PlayerManager>("Player" + seatIndex);
		item.Init(info);
		item.transform.SetParent(playerPos[seatIndex]);
		item.transform.localScale = Vector3.one;
		item.transform.localPosition = Vector3.zero;
		playerManagerList.Add(item);
	}

	public void onPlayerLeaveRoom(ushort roomNo, int playerID)
	{
		Utils.Logger.Debug("onPlayerLeaveRoom: " + roomNo + ", playerID: " + playerID);
		// Only the first matching seat is removed. The break after Remove is required, because
		// continuing a foreach over a modified List throws InvalidOperationException.
		foreach (PlayerManager playerManager in playerManagerList)
		{
			Utils.Logger.Debug("playerManagerList :  playerID: " + playerManager.playerInfos.playerId);
			if (playerManager.playerInfos != null && playerManager.playerInfos.playerId == playerID)
			{
				Utils.Logger.Debug("playerManagerList.Remove:  playerID: " + playerID);
				playerManagerList.Remove(playerManager);
				SingletonMonoBehaviour<ContentMgr>.Instance.Despawn(playerManager.gameObject);
				break;
			}
		}
	}

	/// <summary>
	/// Shows cards on every seated player but stores card data only for the local one. The local
	/// sprites are stacked diagonally in cardArr: card i is offset by (-10i, 10i), so the third
	/// card sits at (-20, 20).
	/// </summary>
	public void NhanCardInfo(List<CardInfo> cardInfos)
	{
		foreach (PlayerManager current in playerManagerList)
		{
			if (current.playerInfos == null)
			{
				continue;
			}
			current.ActiveCards(true);
			if (current.playerInfos.playerId == myPlayerId)
			{
				current.SetMyCardInfoList(cardInfos);
				SingletonMonoBehaviour<UIManager>.Instance.ShowPage("NanBaiPage");
				ShowMessage(GameData.LanguageData.GetContent(102), 5f);
				List<Sprite> spriteCardInfoList = current.GetSpriteCardInfoList();
				for (int i = 0; i < spriteCardInfoList.Count; i++)
				{
					cardArr[i].transform.localPosition = Vector3.zero + new Vector3(-10f, 10f, 0f) * i;
					cardArr[i].sprite = spriteCardInfoList[i];
				}
			}
		}
	}

	/// <summary>
	/// Flips playerId's cards. When that player is the local one, the page returns to GamePlayPage
	/// and every other seat moves to the flippedCard state.
	/// </summary>
	public void HaBaiPlayer(int playerId, List<CardInfo> cardInfos)
	{
		if (playerId == myPlayerId)
		{
			SingletonMonoBehaviour<UIManager>.Instance.ShowPage("GamePlayPage");
		}
		using (List<PlayerManager>.Enumerator enumerator = playerManagerList.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				PlayerManager current = enumerator.Current;
				if (!(current.playerInfos == null))
				{
					if (current.playerInfos.playerId == playerId)
					{
						current.FlipCard(cardInfos);
					}
					else if (playerId == myPlayerId)
					{
						current.SetDanhBienCase(PlayerManager.DanhBienCase.flippedCard, 0L, 0L);
					}
				}
			}
		}
	}

	public void ShowMoneyPlayer(int playerId, int moneyType, float money)
	{
		foreach (PlayerManager playerManager in playerManagerList)
		{
			if (playerManager.playerInfos.playerId == playerId)
			{
				break;
			}
		}
	}

	/// <summary>
	/// Only the BET phase of the local player changes pages. A non-chuong player gets BetPage, with
	/// every other seat reset to chuaRequestDanhBien; the chuong gets DanhGaPage. BET for another
	/// player returns immediately, while the other phases only show a message.
	/// </summary>
	public void SYNC_PHASE_PLAYER(int playerId, CARDDEF.PHASE phase, float duration)
	{
		switch (phase)
		{
		case CARDDEF.PHASE.BET:
			if (playerId != myPlayerId)
			{
				return;
			}
			ShowMessage(GameData.LanguageData.GetContent(104, duration), 5f);
			if (chuongPlayerId != playerId)
			{
				SingletonMonoBehaviour<UIManager>.Instance.ShowPage("BetPage");
				for (int i = 0; i < playerManagerList.Count; i++)
				{
					if (playerManagerList[i].playerID != myPlayerId)
					{
						playerManagerList[i].SetDanhBienCase(PlayerManager.DanhBienCase.chuaRequestDanhBien, 0L, 0L);
					}
				}
			}
			else
			{
				SingletonMonoBehaviour<UIManager>.Instance.ShowPage("DanhGaPage");
			}
			break;
		case CARDDEF.PHASE.WAIT:
			ShowMessage(GameData.LanguageData.GetContent(103, duration), 5f);
			break;
		case CARDDEF.PHASE.DRAW:
			ShowMessage("Draw " + duration);
			break;
		case CARDDEF.PHASE.DISCARD:
			ShowMessage("DISCARD " + duration);
			break;
		case CARDDEF.PHASE.SUMMON:
			ShowMessage("Nặn Bài", duration);
			break;
		case CARDDEF.PHASE.SKIP:
			ShowMessage("SKIP " + duration);
			break;
		case CARDDEF.PHASE.DONE:
			ShowMessage("DONE " + duration);
			break;
		default:
		case CARDDEF.PHASE.NONE:
			break;
		}
		// Whichever player the phase belongs to, the phase and duration are passed only to the
		// chuong's seat.
		foreach (PlayerManager playerManager in playerManagerList)
		{
			if (playerManager.playerInfos != null && playerManager.playerInfos.playerId == chuongPlayerId)
			{
				playerManager.UpdatePhasePlayer(phase, duration);
				break;
			}
		}
	}

	/// <summary>
	/// Stores the hand on the first seat with that id and does nothing if there is none.
	/// </summary>
	public void SYNC_HAND(int playerId, List<CardInfo> cardInfos)
	{
		Debug.LogWarningFormat("Sync Hand {0}   {1}", playerId, cardInfos.Count);
		foreach (PlayerManager playerManager in playerManagerList)
		{
			if (playerManager.playerInfos != null && playerManager.playerInfos.playerId == playerId)
			{
				playerManager.SetMyCardInfoList(cardInfos);
				break;
			}
		}
	}

	/// <summary>
	/// Repeating the current chuong id is ignored. Otherwise every seat is told the new id, and the
	/// message can be suppressed for silent resyncs.
	/// </summary>
	public void SYNC_INFO(int playerID, bool isShowMes = true)
	{
		if (chuongPlayerId == playerID)
		{
			return;
		}
		if (isShowMes)
		{
			ShowMessage("Chọn chương");
		}
		chuongPlayerId = playerID;
		foreach (PlayerManager playerManager in playerManagerList)
		{
			playerManager.UpdateChuong(playerID);
		}
	}

	/// <summary>
	/// Shows each score and groups players by score. Everyone in a group of two or more gets
	/// ShowCardMax, so scores 7, 7, 3 mark both 7s. Every playerId in scoreDatas must have a seat
	/// in playerManagerList.
	/// </summary>
	public void OnScoreGame(List<SCORE_DATA> scoreDatas)
	{
		Dictionary<int, List<SCORE_DATA>> playersByScore = new Dictionary<int, List<SCORE_DATA>>();
		using (List<SCORE_DATA>.Enumerator enumerator = scoreDatas.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				SCORE_DATA current = enumerator.Current;
				Debug.LogWarningFormat("OnScoreGame  {0} {1}  {2}", current.playerId, current.score, current.srank);
				playerManagerList.Find((PlayerManager x) => x.playerID == current.playerId).ShowScore(current.score);
				if (playersByScore.ContainsKey(current.score))
				{
					playersByScore[current.score].Add(current);
				}
				else
				{
					playersByScore.Add(current.score, new List<SCORE_DATA> { current });
				}
			}
		}
		foreach (KeyValuePair<int, List<SCORE_DATA>> item in playersByScore)
		{
			if (item.Value.Count <= 1)
			{
				continue;
			}
			using (List<SCORE_DATA>.Enumerator enumerator = item.Value.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					SCORE_DATA tiedScore = enumerator.Current;
					playerManagerList.Find((PlayerManager x) => x.playerID == tiedScore.playerId).ShowCardMax();
				}
			}
		}
		// AnChuong is decided after all scores are shown, using the cards each seat now holds.
		ShowAnChuong(scoreDatas);
	}

	/// <summary>
	/// Resets the per-battle counters and recorded ids. It must precede the battle's SMOnWinBet
	/// calls, because those counters decide the spawned effects.
	/// </summary>
	public void OnBattlePrepared()
	{
		ChuongWinCount = 0;
		ChuongLoseCount = 0;
		playsInBattle = 0;
		playerIDAnChuong = 0;
		playerIDAnGa = 0;
		isPlay = true;
	}

	public void OnGetHandInfo(List<int> playerIDs)
	{
		// Number of players in this battle; playsInBattle - 1 is the threshold for the chuong
		// counters.
		playsInBattle = playerIDs.Count;
	}

	/// <summary>
	/// Returns to GamePlayPage, zeroes the pot, resets every seat, despawns effects and clears the
	/// bet records for the next battle.
	/// </summary>
	public void OnBattleStop()
	{
		SingletonMonoBehaviour<UIManager>.Instance.ShowPage("GamePlayPage");
		gopGaMoney = 0L;
		PhinhGopGaText.text = gopGaMoney.ToString();
		foreach (PlayerManager playerManager in playerManagerList)
		{
			playerManager.OnBattleStop();
		}
		isPlay = false;
		ClearEffects();
		BaCayBetInfo.Reset();
	}

	/// <summary>
	/// Match data can arrive before the seats exist, so the call re-queues itself on
	/// Utils.TimerHeap until OnRoomEnter has run.
	/// </summary>
	public void onGetMatchData(MATCH_DATA matchdata)
	{
		if (!isEnterRoom)
		{
			Utils.TimerHeap.AddTimer(200u, 0, delegate
			{
				onGetMatchData(matchdata);
			});
			return;
		}
		foreach (HAND_DATA hand in matchdata.hands)
		{
			Debug.LogFormat("handata playerId {0}   phase {1} hand_len {2} item.summon.Count {3}", hand.playerId, hand.phase, hand.hand_len, hand.summon.Count);
			PlayerManager playerManager = playerManagerList.Find((PlayerManager x) => x.playerID == hand.playerId);
			if (!(playerManager == null))
			{
				Debug.LogFormat("handata playerId {0}   ", hand.playerId);
				// Each hand resyncs its phase through SYNC_PHASE_PLAYER, which can also change the
				// local pages.
				SYNC_PHASE_PLAYER(hand.playerId, hand.phase, hand.duration);
				List<CardInfo> summonedCards = new List<CardInfo>();
				// Only the first summon group is flipped face up. With no summon but a non-empty
				// hand, only the card backs are shown.
				if (hand.summon.Count > 0)
				{
					foreach (ushort item in hand.summon[0])
					{
						summonedCards.Add(new CardInfo(item));
					}
					playerManager.FlipCard(summonedCards);
				}
				else if (hand.hand_len > 0)
				{
					playerManager.ActiveCards(true);
				}
			}
		}
		// Counts every hand in the match data, including hands with no matching seat.
		playsInBattle = matchdata.hands.Count;
	}

	public void onChangeRoom(ushort oldroomID, ushort newroomID)
	{
		Debug.LogWarningFormat("onChange Room {0}   {1}", oldroomID, newroomID);
		// Only a move from a real room to room 0 leaves for the main menu.
		if (newroomID == 0 && oldroomID > 0)
		{
			StartCoroutine(OnLeaveRoom());
		}
	}

	private IEnumerator OnLeaveRoom()
	{
		// The scene change starts one frame later, after the current callback has returned.
		yield return null;
		StartCoroutine(ClientApp.Ins.ChangeScene("MainMenu"));
	}

	/// <summary>
	/// Reopens the LeaveRoom gate and shows the exit icon in its default state. The player id must
	/// belong to a seat.
	/// </summary>
	public void onCancelLeaveRoom(int playerID, ushort error_code)
	{
		isServerResponse = true;
		Debug.LogWarningFormat("onCancelLeaveRoom {0}  {1}", error_code, playerID);
		if (playerID == myPlayerId)
		{
			ShowMessage(GameData.LanguageData.GetContent(106));
		}
		playerManagerList.Find((PlayerManager x) => x.playerID == playerID).ShowExitIcon();
	}

	/// <summary>
	/// Reopens the LeaveRoom gate and shows the exit icon in its leave-registered state.
	/// </summary>
	public void onRegisterLeaveRoom(int playerID, int error_code)
	{
		isServerResponse = true;
		Debug.LogWarningFormat("OnRegister leaveRoom {0}  {1}", playerID, error_code);
		if (playerID == myPlayerId)
		{
			ShowMessage(GameData.LanguageData.GetContent(105));
		}
		playerManagerList.Find((PlayerManager x) => x.playerID == playerID).ShowExitIcon(isShowLeaveRoom: true);
	}

	public void ExitGameType()
	{
		StartCoroutine(ClientApp.Ins.ChangeScene("MainMenu"));
	}

	/// <summary>
	/// A successful bet is recorded and debited from the bettor's shown total. The local player's
	/// own bets end there. A bet aimed at the local player opens DanhBienPage on the bettor's seat,
	/// with the order id and amount to answer.
	/// </summary>
	public void SMOnBetTo(int playerid, byte toetype, int toplayerid, long orderid, long money, ushort error_code)
	{
		if (error_code == 0)
		{
			BaCayBetInfo.Add(playerid, toetype, toplayerid, orderid, money);
			PlayerManager playerManager = playerManagerList.Find((PlayerManager x) => x.playerID == playerid);
			if (playerManager != null)
			{
				playerManager.showPlusSubMoneyFromTotal(-money);
			}
			if (playerid == myPlayerId)
			{
				return;
			}
			if (toplayerid == myPlayerId)
			{
				Debug.LogWarning("NOTIFY_BET  from: " + playerid + "to : " + toplayerid + ", orderid: " + orderid + ", money: " + money);
				if (playerManager)
				{
					SingletonMonoBehaviour<UIManager>.Instance.ShowPage("DanhBienPage");
					playerManager.SetDanhBienCase(PlayerManager.DanhBienCase.receivedRequestedDanhBien, orderid, money);
				}
			}
		}
	}

	/// <summary>
	/// Only the two parties react, and each updates the other side's seat to acceptedDanhBien.
	/// </summary>
	public void SMOnBetToAccept(int playerid, byte toetype, int toplayerId, long orderId, long money, ushort error_code)
	{
		if (error_code == 0)
		{
			BaCayBetInfo.UpdateStatus(orderId, BaCayBetInfo.STATUS.ACCEPT);
			if (myPlayerId == playerid)
			{
				PlayerManager playerManager = playerManagerList.Find((PlayerManager x) => x.playerID == toplayerId);
				if (playerManager)
				{
					playerManager.SetDanhBienCase(PlayerManager.DanhBienCase.acceptedDanhBien, 0L, 0L);
				}
			}
			else if (myPlayerId == toplayerId)
			{
				PlayerManager playerManager = playerManagerList.Find((PlayerManager x) => x.playerID == playerid);
				if (playerManager)
				{
					playerManager.SetDanhBienCase(PlayerManager.DanhBienCase.acceptedDanhBien, 0L, 0L);
				}
			}
		}
	}

	public void SMOnBetClear(int playerid, byte toetype, int toplayerId, long orderId, long money, ushort error_code)
	{
		// A cleared bet refunds the shown amount to the bettor's seat, which SMOnBetTo debited.
		PlayerManager playerManager = playerManagerList.Find((PlayerManager x) => x.playerID == playerid);
		if (playerManager != null)
		{
			playerManager.showPlusSubMoneyFromTotal(money);
		}
		BaCayBetInfo.UpdateStatus(orderId, BaCayBetInfo.STATUS.REJECT);
	}

	/// <summary>
	/// The winner's total is credited. Bets from type 1 and player 1, the pair SMOnBetDefaultTo
	/// adds to the pot, only call ShowAnGa, and only when money differs from GameInfo.minBet. Other
	/// bets move the chuong counters and show Thua or Thang on the opposing player.
	/// </summary>
	public void SMOnWinBet(int playerid, byte frometype, int fromplayerId, long orderId, long money, ushort error_code)
	{
		PlayerManager playerManager = playerManagerList.Find((PlayerManager x) => x.playerID == playerid);
		if (playerManager != null)
		{
			playerManager.showPlusSubMoneyFromTotal(money);
		}
		BaCayBetInfo.UpdateStatus(orderId, BaCayBetInfo.STATUS.WIN);
		if (frometype == 1 && fromplayerId == 1)
		{
			if (money != BSingleton<UIGameProcess>.Instance.GameInfo.minBet)
			{
				ShowAnGa(playerid);
			}
			return;
		}
		if (playerid == chuongPlayerId)
		{
			ChuongWinCount++;
			if (ChuongWinCount == playsInBattle - 1)
			{
				ShowCaNhaSangTien(chuongPlayerId);
			}
			ShowThua(fromplayerId);
		}
		if (fromplayerId == chuongPlayerId)
		{
			ChuongLoseCount++;
			if (ChuongLoseCount == playsInBattle - 1)
			{
				ShowPhatLuong(chuongPlayerId);
			}
			ShowThang(playerid);
		}
	}

	/// <summary>
	/// Debits the loser's shown total and marks the order lost.
	/// </summary>
	public void SMOnLoseBet(int playerid, byte frometype, int fromplayerId, long orderId, long money, ushort error_code)
	{
		PlayerManager playerManager = playerManagerList.Find((PlayerManager x) => x.playerID == playerid);
		if (playerManager != null)
		{
			playerManager.showPlusSubMoneyFromTotal(-money);
		}
		BaCayBetInfo.UpdateStatus(orderId, BaCayBetInfo.STATUS.LOSE);
	}

	public void SMOnBetAcceptError(int playerid, byte frometype, int fromplayerId, long orderId, long money, ushort error_code)
	{
	}

	/// <summary>
	/// Default bets are recorded as already accepted. A bet on the chuong sets the bettor's stake;
	/// a bet to type 1 and player 1 flies money to the pot and adds to gopGaMoney. Both paths debit
	/// the bettor, who must be seated.
	/// </summary>
	public void SMOnBetDefaultTo(int playerid, byte toetype, int toplayerid, long orderid, long money, ushort error_code)
	{
		if (error_code != 0)
		{
			return;
		}
		BaCayBetInfo.Add(playerid, toetype, toplayerid, orderid, money, BaCayBetInfo.STATUS.ACCEPT);
		if (toplayerid == chuongPlayerId)
		{
			playerManagerList.Find((PlayerManager x) => x.playerID == playerid).SetBetMoney(money);
			playerManagerList.Find((PlayerManager x) => x.playerID == playerid).showPlusSubMoneyFromTotal(-money);
		}
		else if (toetype == 1 && toplayerid == 1)
		{
			playerManagerList.Find((PlayerManager x) => x.playerID == playerid).FlyMoneyChiken();
			gopGaMoney += money;
			PhinhGopGaText.text = Utilities.formatMoney(gopGaMoney);
			playerManagerList.Find((PlayerManager x) => x.playerID == playerid).showPlusSubMoneyFromTotal(-money);
		}
	}

	/// <summary>
	/// Clicks alternate between leaving and cancelling, but only after the server has answered. For
	/// example, the first click calls LeaveService, clicks before onRegisterLeaveRoom are ignored,
	/// and the next click calls CancelLeaveRoom.
	/// </summary>
	public void LeaveRoom()
	{
		if (isServerResponse)
		{
			isRegisterLeaveRoom = !isRegisterLeaveRoom;
			if (isRegisterLeaveRoom)
			{
				process.LeaveService();
			}
			else
			{
				process.CancelLeaveRoom();
			}
			isServerResponse = false;
		}
	}

	/// <summary>
	/// The local seat puts its cards down and every other seat moves to flippedCard. Every seat
	/// must have non-null playerInfos here.
	/// </summary>
	public void PutDownAll()
	{
		SingletonMonoBehaviour<UIManager>.Instance.ShowPage("GamePlayPage");
		process.PutDownAll();
		foreach (PlayerManager playerManager in playerManagerList)
		{
			if (playerManager.playerInfos.playerId == myPlayerId)
			{
				playerManager.PushDownAll();
			}
			else
			{
				playerManager.SetDanhBienCase(PlayerManager.DanhBienCase.flippedCard, 0L, 0L);
			}
		}
	}

	/// <summary>
	/// Forwards to the process with the chosen target and amount.
	/// </summary>
	public void BetToPlayer(int toplayerID, long money)
	{
		Utils.Logger.LogDebug("UIBacayManager BetToPlayer: ", myPlayerId, toplayerID, money);
		process.BetToPlayer(toplayerID, money);
	}

	public void AcceptBet(int fromplayerID, long orderid)
	{
		Utils.Logger.LogDebug("UIBacayManager AcceptBet: ", myPlayerId, fromplayerID, orderid);
		process.AcceptBet(fromplayerID, orderid);
	}

	/// <summary>
	/// Forwards the rejection of the given order to the process.
	/// </summary>
	public void RejectBet(int fromplayerID, long orderid)
	{
		process.RejectBet(fromplayerID, orderid);
	}

	/// <summary>
	/// Despawns every effect and empties the list, so the next battle starts with none.
	/// </summary>
	private void ClearEffects()
	{
		foreach (GameObject battleEffect in battleEffects)
		{
			SingletonMonoBehaviour<ContentMgr>.Instance.Despawn(battleEffect);
		}
		battleEffects.Clear();
	}

	/// <summary>
	/// Skipped for the AnChuong player, and records playerIDAnGa even when the seat is missing. The
	/// local seat gets full scale and others a smaller fixed scale, as in the other effect methods.
	/// </summary>
	private void ShowAnGa(int playerID)
	{
		if (playerIDAnChuong != playerID)
		{
			playerIDAnGa = playerID;
			PlayerManager playerManager = playerManagerList.Find((PlayerManager x) => x.playerID == playerID);
			if (playerManager)
			{
				GameObject item = SingletonMonoBehaviour<ContentMgr>.Instance.GetItem("AnGa", playerManager.transform, Vector3.zero, (playerID == myPlayerId) ? Vector3.one : new Vector3(0.7669903f, 0.7669903f, 0.7669903f));
				battleEffects.Add(item);
			}
		}
	}

	/// <summary>
	/// No effect when nobody qualified (0) or when the winner is the chuong itself.
	/// playerIDAnChuong is set only when an effect is due.
	/// </summary>
	private void ShowAnChuong(List<SCORE_DATA> scoreDatas)
	{
		int playerAnChuong = GetPlayerAnChuong(scoreDatas);
		if (playerAnChuong == 0 || playerAnChuong == chuongPlayerId)
		{
			return;
		}
		playerIDAnChuong = playerAnChuong;
		PlayerManager playerManager = playerManagerList.Find((PlayerManager x) => x.playerID == playerAnChuong);
		if (playerManager)
		{
			GameObject item = SingletonMonoBehaviour<ContentMgr>.Instance.GetItem("AnChuong", playerManager.transform, Vector3.zero, (playerAnChuong == myPlayerId) ? Vector3.one : new Vector3(0.7669903f, 0.7669903f, 0.7669903f));
			battleEffects.Add(item);
		}
	}

	/// <summary>
	/// Among scores of exactly 10, keeps the best by Utilities.CompareCardInfosBaCay. For scores 10
	/// (A), 5, 10 (B), A is taken first and B replaces it only if the comparison returns true.
	/// Returns 0 when no score is 10, so 0 stands for nobody.
	/// </summary>
	private int GetPlayerAnChuong(List<SCORE_DATA> scoreDatas)
	{
		int result = 0;
		foreach (SCORE_DATA scoreData in scoreDatas)
		{
			if (scoreData.score != 10)
			{
				continue;
			}
			if (result != 0)
			{
				List<CardInfo> bestCards = playerManagerList.Find((PlayerManager x) => x.playerID == result).GetCardsInfo();
				List<CardInfo> candidateCards = playerManagerList.Find((PlayerManager x) => x.playerID == scoreData.playerId).GetCardsInfo();
				if (Utilities.CompareCardInfosBaCay(candidateCards, bestCards))
				{
					result = scoreData.playerId;
				}
			}
			else
			{
				result = scoreData.playerId;
			}
		}
		return result;
	}

	/// <summary>
	/// Spawns PhatLuong on the given seat; nothing happens if the seat is absent.
	/// </summary>
	private void ShowPhatLuong(int playerID)
	{
		PlayerManager playerManager = playerManagerList.Find((PlayerManager x) => x.playerID == playerID);
		if (playerManager)
		{
			GameObject item = SingletonMonoBehaviour<ContentMgr>.Instance.GetItem("PhatLuong", playerManager.transform, Vector3.zero, (playerID == myPlayerId) ? Vector3.one : new Vector3(0.7669903f, 0.7669903f, 0.7669903f));
			battleEffects.Add(item);
		}
	}

	/// <summary>
	/// Skipped when the chuong is already the AnGa player.
	/// </summary>
	private void ShowCaNhaSangTien(int playerID)
	{
		if (playerID == playerIDAnGa)
		{
			return;
		}
		PlayerManager playerManager = playerManagerList.Find((PlayerManager x) => x.playerID == playerID);
		if (playerManager)
		{
			GameObject item = SingletonMonoBehaviour<ContentMgr>.Instance.GetItem("CaNhaSangTien", playerManager.transform, Vector3.zero, (playerID == myPlayerId) ? Vector3.one : new Vector3(0.7669903f, 0.7669903f, 0.7669903f));
			battleEffects.Add(item);
		}
	}

	/// <summary>
	/// Skipped for the AnChuong and AnGa players, who already have their own effect.
	/// </summary>
	private void ShowThang(int playerID)
	{
		if (playerID == playerIDAnChuong || playerID == playerIDAnGa)
		{
			return;
		}
		PlayerManager playerManager = playerManagerList.Find((PlayerManager x) => x.playerID == playerID);
		if (playerManager)
		{
			GameObject item = SingletonMonoBehaviour<ContentMgr>.Instance.GetItem("Thang", playerManager.transform, Vector3.zero, (playerID == myPlayerId) ? Vector3.one : new Vector3(0.7669903f, 0.7669903f, 0.7669903f));
			battleEffects.Add(item);
		}
	}

	/// <summary>
	/// Skipped for the AnGa player, who already has an effect.
	/// </summary>
	private void ShowThua(int playerID)
	{
		if (playerID != playerIDAnGa)
		{
			PlayerManager playerManager = playerManagerList.Find((PlayerManager x) => x.playerID == playerID);
			if (playerManager)
			{
				GameObject item = SingletonMonoBehaviour<ContentMgr>.Instance.GetItem("Thua", playerManager.transform, Vector3.zero, (playerID == myPlayerId) ? Vector3.one : new Vector3(0.7669903f, 0.7669903f, 0.7669903f));
				battleEffects.Add(item);
			}
		}
	}
}
