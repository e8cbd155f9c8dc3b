/*
 * Drives the table screen of a four-seat card game as a Unity singleton that turns server
 * callbacks into seats, card animations, turn timers, buttons and messages. Seats come from server
 * slots rotated so the local player sits at index 0. Handlers that arrive before OnRoomEnter are
 * stored as closures in waits_act and replayed after entry and again after the local hand is
 * shown. Cards the user selects arrive through the static OnClickCard delegate, collect in
 * listCardChoose and go to the server in OnClickDanhbai. Played cards gather under midTableTrans
 * in cardDanhs, tagged with RoundId so older plays can be grayed, and ResetRoom despawns them.
 */
#region

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using KBEngine;
using UnityEngine;
using UnityEngine.UI;
using Utils;

#endregion

public class UITLMNManager : BSingleton<UITLMNManager>
{
    /// <summary>
    /// Set in OnRoomEnter. It is compared with incoming player ids to tell local events from other
    /// players' events.
    /// </summary>
    private int myPlayerId;
    public TLMN_SwipeFinger swipefinger;
    public Image imagehuongdan;
    /// <summary>
    /// The local player's server slot, which ConvertPosFromServer uses as the origin when seating
    /// everyone.
    /// </summary>
    private int mySlot;
    private ushort roomNo;
    /// <summary>
    /// Seat anchors indexed by local seat 0 to 3, as returned by ConvertPosFromServer.
    /// </summary>
    [SerializeField]
    private Transform[] playerPos;
    
    [SerializeField]
    public TLMNMyPlayer myPlayer;
    [SerializeField]
    private ButtonControl btnDanhbai;
    [SerializeField]
    private ButtonControl btnXaobai;
    [SerializeField]
    private ButtonControl btnBochon;
    [SerializeField]
    private ButtonControl btnBoluot;
    [SerializeField]
    private GameObject DanhbaiPanel;
    [SerializeField]
    private GameObject XaobaiPanel;
    [SerializeField]
    private GameObject BochonPanel;
    [SerializeField]
    private GameObject BoluotPanel;
    [SerializeField]
    private GameObject ShowHideButtonPanel;
    [SerializeField]
    private GameObject ButtonShow;
    [SerializeField]
    private GameObject ButtonHide;
    
    /// <summary>
    /// Static, so it is shared by every instance and outlives any one of them; OnEnable subscribes
    /// OnClickCardHandle and OnDisable removes it.
    /// </summary>
    public static ClickCard OnClickCard;
    /// <summary>
    /// Cards the user has currently selected, in the order they were clicked.
    /// </summary>
    private List<TLMNCardHandle> listCardChoose;
    /// <summary>
    /// Handle of the running WaitToChangeTurn. ShowDuration stops it before starting another, so
    /// only one turn timer is active at a time.
    /// </summary>
    private Coroutine coroutineChangeTurn;
    public List<TLMNPlayer> players = new List<TLMNPlayer>();
    /// <summary>
    /// Deferred handler calls in arrival order, replayed by ReplayWaits.
    /// </summary>
    private List<System.Action> waits_act = new List<System.Action>();


    /// <summary>
    /// Flips on each accepted LeaveRoom press: true means a leave request was sent, false means a
    /// cancel was sent.
    /// </summary>
    private bool isRegisterLeaveRoom = false;
    private bool isEnterRoom = false;

  
    /// <summary>
    /// Tilt in degrees for plays of fewer than three cards; Random.Range(0, 2) picks index 0 or 1,
    /// so -15 or 15.
    /// </summary>
    private List<float> rotationCards = new List<float> { -15f, 15f };
    /// <summary>
    /// Result badges spawned by OnPlayerShowScore, kept here so ResetRoom can despawn them.
    /// </summary>
    private List<GameObject> listObjectPool = new List<GameObject>();
    /// <summary>
    /// Counts rounds since the last ResetRoom. Each played card stores the value current when it
    /// landed, which lets SMOnSummonCombine gray only this round's earlier plays.
    /// </summary>
    private ushort RoundId = 0;
    /// <summary>
    /// Blocks further LeaveRoom presses until onRegisterLeaveRoom or onCancelLeaveRoom answers.
    /// </summary>
    private bool isServerResponse = true;
    [SerializeField]
    private Transform midTableTrans;
    /// <summary>
    /// Every card currently lying on the middle table, from live plays and from OnGetMatchData.
    /// </summary>
    private List<TLMNCardHandle> cardDanhs = new List<TLMNCardHandle>();
    /// <summary>
    /// Half-sizes of the random landing box around midTableTrans: x within plus or minus 2 and y
    /// within plus or minus 1 world units.
    /// </summary>
    float sizeRanY = 1, sizeRanX = 2;

    public delegate void ClickCard(TLMNCardHandle card);

    private void OnEnable()
    {
        OnClickCard += OnClickCardHandle;
        ShowHideButtonPanel.SetActive(false);
        imagehuongdan.gameObject.SetActive(false);
    }

    /// <summary>
    /// Polls the swipe flags each frame in a fixed order, left, right, up, down, and calls the
    /// matching button handler for each flag that is set.
    /// </summary>
    private void Update()
    {
        if (swipefinger.SwipeLeft)
        {
            OnClickBoluot();
        }
        if (swipefinger.SwipeRight)
        {
            OnClickXaoBai();
        }
        if (swipefinger.SwipeUp)
        {
            OnClickDanhbai();
        }
        if (swipefinger.SwipeDown)
        {
            OnClickBochon();
        }
    }


    /// <summary>
    /// Awake runs before OnEnable in Unity, so listCardChoose exists before the click handler
    /// subscribed there can be called.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        ShowMessage(string.Empty, 0);
        listCardChoose = new List<TLMNCardHandle>();
       
    }

    public void OnRoomEnter(ushort roomNo, List<PLAYER_INFOS> infos)
    {
        HideAllButton();
        myPlayerId = BSingleton<UIGameProcess>.Instance.playerID;
        // mySlot must be set before the loop below, because InitPlayer converts every slot
        // relative to it.
        mySlot = infos.Find(x => x.playerId.Equals(myPlayerId)).slot;
        this.roomNo = roomNo;

        foreach (var info in infos)
        {

            InitPlayer(info);
        }
        isEnterRoom = true;
        // Replays the handlers that were deferred before entry. Each one now passes its
        // isEnterRoom check and runs normally; one that queues itself again waits for the deal.
        ReplayWaits();
    }

    /// <summary>
    /// Runs the queued handlers once, in arrival order; any that queue again stay for the next replay.
    /// </summary>
    void ReplayWaits()
    {
        var acts = new List<System.Action>(waits_act);
        waits_act.Clear();
        foreach (var act in acts)
        {
            act.Invoke();
        }
    }

    /// <summary>
    /// Only marks listed players as in game; players missing from the list keep their previous
    /// flag.
    /// </summary>
    public void SMOnGetHandList(List<int> lstplayerid)
    {
        foreach (var item in players)
        {
            if (lstplayerid.Contains(item.playerInfos.playerId))
            {
                item.isInGame = true;
            }
        }
    }

    /// <summary>
    /// Seats one player. The prefab is taken by local seat, so seat 2 loads "Player2". The message
    /// depends on whether this is the first seated player or a later one. The seat whose object has
    /// a TLMNMyPlayer component becomes myPlayer.
    /// </summary>
    private void InitPlayer(PLAYER_INFOS info)
    {
        int pos = ConvertPosFromServer(info.slot, mySlot);
        var item = SingletonMonoBehaviour<ContentMgr>.Instance.GetItem<TLMNPlayer>("Player" + pos);

        item.Init(info);
        item.transform.SetParent(playerPos[pos]);
        item.transform.localScale = Vector3.one;
        item.transform.localPosition = Vector3.zero;
        players.Add(item);
        if (players.Count == 1)
        {
            ShowMessage(GameData.LanguageData.GetContent(22000), 0);
        }
        if (players.Count > 1)
        {
            ShowMessage(GameData.LanguageData.GetContent(22003), 0);
        }
        if (item.GetComponent<TLMNMyPlayer>() != null)
        {
            myPlayer = item as TLMNMyPlayer;
        }
    }

    /// <summary>
    /// Rotates server slots so the local slot maps to 0. With mySlot 2: slot 2 gives 0, slot 3
    /// gives 1, slot 0 gives 4 + 0 - 2 = 2, slot 1 gives 3. The constant 4 is the seat count.
    /// </summary>
    public static int ConvertPosFromServer(int pos, int mySlot)
    {
        if (pos >= mySlot)
        {
            return pos - mySlot;
        }

        if (pos > mySlot)
        {
            return pos;
        }

        return 4 + pos - mySlot;
    }

    public void OnPlayerEnterRoom(PLAYER_INFOS info)
    {
        InitPlayer(info);
    }

    /// <summary>
    /// Reveals another player's hand. Calls for the local player are ignored.
    /// </summary>
    public void SMOnFlipHand(int playerid, List<CardInfo> cardInfos)
    {
        if (playerid.Equals(myPlayerId))
        {
            return;
        }

        var player = GetPlayer(playerid);

        if (player != null)
        {
            player.SetMyCardInfoList(cardInfos);
            player.OnDrawFUCards();
        }
    }


    public void SMOnSyncPhase(int playerid, CARDDEF.PHASE phase, uint duration)
    {
    }

    /// <summary>
    /// After fTime seconds it clears the selection, disables the skip button and locks the local
    /// hand. For the local turn the delay is the turn duration, so input closes when time runs out.
    /// </summary>
    IEnumerator WaitToChangeTurn(float fTime)
    {
        yield return new WaitForSeconds(fTime);
        ReSetPositionListCardChoose();
        DisableButtons();
        myPlayer.SetEnableListCard(false);
      
    }
    public void OnBattlePrepared()
    {
        ResetRoom();
      
    }

    public void OnBattleStop()
    {
        ResetRoom();
        ShowMessage(GameData.LanguageData.GetContent(22003), 0);
      
    }

    /// <summary>
    /// Deferred until room entry. Otherwise it stores the local hand on myPlayer and passes the
    /// count and the sprites to SplitCardMgr.OnSplitCard.
    /// </summary>
    public void SYNC_HAND(int playerId, List<CardInfo> cardInfos)
    {
        if (!isEnterRoom)
        {
            waits_act.Add(() => { SYNC_HAND(playerId, cardInfos);});
            return;
        }
        ShowMessage(GameData.LanguageData.GetContent(22004), 10);
        Debug.LogWarningFormat("UITLMNManager Sync Hand {0}   {1}", playerId, cardInfos.Count);

        myPlayer.SetMyCardInfoList(cardInfos);
        BSingleton<SplitCardMgr>.Instance.OnSplitCard(cardInfos.Count, GetSpriteCardInfoList(cardInfos));
    }

    /// <summary>
    /// Deals the local cards into myPlayer through SplitCardMgr. Plays queued by SMOnSummonCombine
    /// while hands were empty can succeed only after this.
    /// </summary>
    public void ShowCardOnHand(List<CardInfo> cardInfos)
    {
        if (!isEnterRoom)
        {
            waits_act.Add(() => { ShowCardOnHand(cardInfos);});
            return;
        }

        Debug.LogWarningFormat("UITLMNManager ShowCardOnHand {0} ", cardInfos.Count);
        ShowMessage(GameData.LanguageData.GetContent(22005), 5);
        BSingleton<SplitCardMgr>.Instance.SplitCard(cardInfos, myPlayer);
        // Plays that arrived before the seats held cards can be shown now.
        ReplayWaits();
    }

    /// <summary>
    /// Rebuilds table state from one MATCH_DATA snapshot. Each other player gets hand_len face-down
    /// cards spawned at the origin, and then OnDrawFDCards is called.
    /// </summary>
    public void OnGetMatchData(MATCH_DATA matchdata)
    {
        if (!isEnterRoom)
        {
            waits_act.Add(() => { OnGetMatchData(matchdata); });
            return;
        }
        for (int i = 0; i < matchdata.hands.Count; i++)
        {
            var handData = matchdata.hands[i];
            Utils.Logger.LogDebug("UITLMNManager.OnGetMatchData", handData.playerId, handData.phase, handData.summon.Count, handData.duration);
            if (handData.playerId != myPlayerId)
            {
                var player = players.Find(x => x.playerInfos.playerId == handData.playerId);
                if (player != null)
                {
                    var otherPlayer = player as TLMNOtherPlayer;
                    for (int j = 0; j < handData.hand_len; j++)
                    {
                        var card = BSingleton<SplitCardMgr>.Instance.GetCard(Vector3.zero);
                        otherPlayer.DealCard(card);
                    }
                    otherPlayer.OnDrawFDCards();
                }
            }

            // Each summon entry is one earlier play. Its cards are spawned at the table, scattered
            // randomly inside the landing box, then grayed with backs shown. They get no RoundId,
            // so later gray passes in SMOnSummonCombine skip them.
            for (int y = 0; y < handData.summon.Count; y++)
            {
                var cards = handData.summon[y];
                float rot = 0;
                if (cards.Count < 3)
                {
                    rot = rotationCards[UnityEngine.Random.Range(0, rotationCards.Count)];
                }
                for (int j = 0; j < cards.Count; j++)
                {
                    var info = new KBEngine.CardInfo(cards[j]);
                    var card = BSingleton<SplitCardMgr>.Instance.GetCard(midTableTrans.position);
                    card.ShowCard(info, false);
                    Vector3 posnew = new Vector3(UnityEngine.Random.Range(midTableTrans.position.x - sizeRanX, midTableTrans.position.x + sizeRanX), UnityEngine.Random.Range(midTableTrans.position.y - sizeRanY, midTableTrans.position.y + sizeRanY), midTableTrans.position.z);
                    actionDanhBai(card, posnew, rot);
                    cardDanhs.Add(card);
                    card.SetColor(Color.gray);
                    card.ShowBackCard();
                }
            }
            // Only the hand in the SUMMON phase gets a turn timer.
            if (handData.phase == CARDDEF.PHASE.SUMMON)
            {
                ShowDuration(handData.playerId, handData.duration);
            }
        }
    }

    /// <summary>
    /// Returns one sprite per card, in input order; an empty list gives an empty result.
    /// </summary>
    public List<Sprite> GetSpriteCardInfoList(List<CardInfo> cardInfos)
    {
        List<Sprite> listSpt = new List<Sprite>();
        foreach (var info in cardInfos)
        {
            listSpt.Add(Utilities.loadCardSprite(info));
        }

        return listSpt;
    }

    /// <summary>
    /// Each accepted press alternates between asking to leave and asking to cancel. The toggle
    /// happens before the request is sent, and presses made while a request is pending are dropped.
    /// </summary>
    public void LeaveRoom()
    {
        if (!isServerResponse)
        {
            return;
        }
        isRegisterLeaveRoom = !isRegisterLeaveRoom;
        if (isRegisterLeaveRoom)
        {
            BSingleton<UIGameProcess>.Instance.LeaveService();
        }
        else
        {
            BSingleton<UIGameProcess>.Instance.CancelLeaveRoom();
        }
        isServerResponse = false;
    }


    /// <summary>
    /// Any reply re-opens LeaveRoom. On success the leaving player's exit icon is shown, and the
    /// local player also gets a message.
    /// </summary>
    public void onRegisterLeaveRoom(int playerID, int error_code)
    {
        isServerResponse = true;
        Debug.LogWarningFormat("OnRegister leaveRoom {0}  {1}", playerID, error_code);
        // A refused leave is not registered: the next press asks to leave again.
        if (error_code != 0)
        {
            if (playerID.Equals(myPlayerId))
                isRegisterLeaveRoom = false;
            return;
        }
        if (playerID.Equals(myPlayerId))
        {
            ShowMessage(GameData.LanguageData.GetContent(105), 5);
        }
        players.Find(x => x.playerInfos.playerId.Equals(playerID)).ShowExitIcon(true);
    }

    /// <summary>
    /// Unlike registration, this reply has no error-code branch: the exit icon is hidden whatever
    /// error_code is.
    /// </summary>
    public void onCancelLeaveRoom(int playerID, ushort error_code)
    {
        isServerResponse = true;
        Debug.LogWarningFormat("onCancelLeaveRoom {0}  {1}", error_code, playerID);
        if (playerID.Equals(myPlayerId))
        {
            ShowMessage(GameData.LanguageData.GetContent(106), 5);
        }
       
        players.Find(x => x.playerInfos.playerId.Equals(playerID)).ShowExitIcon(false);
    }


    /// <summary>
    /// Only a move from a real room to room 0 leaves the table; other room changes are just logged.
    /// </summary>
    public void onChangeRoom(ushort oldroomID, ushort newroomID)
    {
        Debug.LogWarningFormat("onChange Room {0}   {1}", oldroomID, newroomID);
        if (newroomID == 0 && oldroomID > 0)
        {
            StartCoroutine(OnLeaveRoom());
        }
    }

    /// <summary>
    /// Waits one frame, then starts ClientApp's scene change to "MainMenu".
    /// </summary>
    IEnumerator OnLeaveRoom()
    {
        yield return null;
        StartCoroutine(ClientApp.Ins.ChangeScene("MainMenu"));
    }

    public void onPlayerLeaveRoom(ushort roomNo, int playerID)
    {
        Utils.Logger.Debug("onPlayerLeaveRoom: " + roomNo + ", playerID: " + playerID);

        foreach (var player in players)
        {
            Utils.Logger.Debug("playerManagerList :  playerID: " + player.playerInfos.playerId);
            if (player.playerInfos == null) continue;
            if (player.playerInfos.playerId == playerID)
            {
                Utils.Logger.Debug("playerManagerList.Remove:  playerID: " + playerID);
                // Removing inside foreach is allowed only because the loop breaks right after;
                // continuing would make the enumerator throw.
                players.Remove(player);
                SingletonMonoBehaviour<ContentMgr>.Instance.Despawn(player.gameObject);
                break;
            }
        }
        // When one player is left, the same message as for a lone first arrival is shown.
        if (players.Count == 1)
        {
            ShowMessage(GameData.LanguageData.GetContent(22000), 0);
        }
    }

    public void ShowMessage(string mess, float time = 5f)
    {

        BSingleton<UIGameMgr>.Instance.ShowMessage(mess, time);
    }

    /// <summary>
    /// Sends the selected card numbers and removes their highlight, but keeps the selection. It is
    /// cleared when the server's SMOnSummonCombine for the local player arrives, or by
    /// SMOnActionFaild on rejection.
    /// </summary>
    public void OnClickDanhbai()
    {
        if (listCardChoose.Count < 1)
        {
            return;
        }

        List<ushort> cardNumbers = new List<ushort>();
        for (int i = 0; i < listCardChoose.Count; i++)
        {
            cardNumbers.Add(listCardChoose[i].cardInfo.card);
            listCardChoose[i].EnableHighLight(false);
        }

        BSingleton<UIGameProcess>.Instance.SMSummonPairReq(cardNumbers);
    }

    /// <summary>
    /// Starts a new round. Every table card is grayed and turned face down. Only oldHand's
    /// indicator is set through ShowBoLuot(true); all others are cleared. The message shows only
    /// when RoundId reaches 1, the first round after ResetRoom.
    /// </summary>
    public void SMOnNextRound(int oldHand, int newHand, uint duration)
    {
        Debug.LogError("Next round: old " + oldHand + " -- new: " + newHand);
        RoundId += 1;
        foreach (var c in cardDanhs)
        {
            c.SetColor(Color.gray);
            c.ShowBackCard();
        }
        foreach (var player in players)
        {
            if (player.playerInfos.playerId != oldHand)
            {
                player.ShowBoLuot(false);
            }
            else
            {
                player.ShowBoLuot(true);
            }
        }
        if (RoundId == 1)
        {
            ShowMessage(GameData.LanguageData.GetContent(22002), 10);
        }
        ShowDuration(newHand, duration);
    }

    /// <summary>
    /// Clears the indicator of the player whose turn starts and leaves the others as they are.
    /// </summary>
    public void SMOnNextTurn(int oldHand, int newHand, uint duration)
    {
        foreach (var player in players)
        {
            if (player.playerInfos.playerId == newHand)
            {
                player.ShowBoLuot(false);
            }
        }
        Debug.LogError("Next turn: old " + oldHand + " -- new: " + newHand);
        ShowDuration(newHand, duration);
    }

    /// <summary>
    /// Marks the skipping player through ShowBoLuot(true), then hands the timer to newHand.
    /// </summary>
    public void SMOnSkipTurn(int oldHand, int newHand, uint duration)
    {
        Debug.LogError("SMOnSkipTurn " + oldHand + " -- new: " + newHand);
        foreach (var player in players)
        {
            if (player.playerInfos.playerId.Equals(oldHand))
            {
                player.ShowBoLuot(true);
            }
        }

        ShowDuration(newHand, duration);
    }

    /// <summary>
    /// If the player is unknown or has no cards yet, the play is queued again and waits for the
    /// next replay, when the hands are dealt.
    /// </summary>
    public void SMOnSummonCombine(int playerID, CARD_COMBINE52 combine, bool bit0, bool bit1)
    {
        if (!isEnterRoom)
        {
            waits_act.Add(() => { SMOnSummonCombine(playerID, combine, bit0, bit1);});
            return;
        }
        var player = GetPlayer(playerID);

        if (player == null || player.cards.Count == 0)
        {
            waits_act.Add(() => { SMOnSummonCombine(playerID, combine, bit0, bit1); });
            return;
        }
        // The cards played earlier in this round turn gray, so only the incoming play stays white.
        foreach (var c in cardDanhs)
        {
            if (c.RoundId == RoundId)
                c.SetColor(Color.gray);
        }
        
        if (player != null)
        {
            // One random landing point per play. Cards then spread right by 0.4 per index, so
            // three cards land at x, x + 0.4 and x + 0.8.
            Vector3 posnew = new Vector3(UnityEngine.Random.Range(midTableTrans.position.x - sizeRanX, midTableTrans.position.x + sizeRanX), UnityEngine.Random.Range(midTableTrans.position.y - sizeRanY, midTableTrans.position.y + sizeRanY), midTableTrans.position.z);
            float rot = 0;
            if (combine.cards.Count < 3)
            {
                rot = rotationCards[UnityEngine.Random.Range(0, rotationCards.Count)];
            }
            for (int i = 0; i < combine.cards.Count; i++)
            {
                // Cards not found in the player's hand are skipped without error.
                var card = player.GetCardInfo(combine.cards[i]);
                if (card != null)
                {
                    if (player as TLMNOtherPlayer != null)
                    {
                        (player as TLMNOtherPlayer).RemoveCard(card);
                    }
                    else
                    {
                        player.RemoveCard(card);
                    }
                    card.RoundId = RoundId;
                    card.ShowCard(combine.cards[i]);
                    card.SetColor(Color.white);
                    actionDanhBai(card, new Vector3(posnew.x + i * 0.4f, posnew.y, midTableTrans.position.z), rot);
                    cardDanhs.Add(card);
                }
            }
        }
        // After the server confirms a local play, the selection empties, the hand closes its gaps
        // and the play and clear buttons disable.
        if (playerID.Equals(myPlayerId))
        {
            listCardChoose.Clear();
            myPlayer.UpdatePositionCards();
            UpdateStatusbuttonDanhbai();
        }
    }

    /// <summary>
    /// Moves the turn to playerID. It is deferred until room entry, and it stops any earlier turn
    /// timer first. If the Danhbai panel is inactive, all four action panels are shown.
    /// </summary>
    void ShowDuration(int playerID, uint duration)
    {
        if (!isEnterRoom)
        {
            waits_act.Add(() => { ShowDuration(playerID, duration);});
            return;
        }
        Utils.Logger.LogDebug("myPlayerId: " + myPlayerId, "playerID: " + playerID, "duration: " + duration);
        if (coroutineChangeTurn != null)
        {
            StopCoroutine(coroutineChangeTurn);
        }

        if (!DanhbaiPanel.activeInHierarchy)
        {
            ShowAllButton();
        }
        // On another player's turn the local hand locks at once. WaitToChangeTurn(0) repeats the
        // lock after a zero wait. On the local turn the hand unlocks, and the lock comes back
        // after duration seconds.
        if (!playerID.Equals(myPlayerId))
        {
            ReSetPositionListCardChoose();
            DisableButtons();
            myPlayer.SetEnableListCard(false);
            coroutineChangeTurn = StartCoroutine(WaitToChangeTurn(0f));
            Utils.Logger.LogDebug("myPlayer.SetEnableListCard(false);", "myPlayerId: " + myPlayerId, "playerID: " + playerID, "duration: " + duration);
        }
        else
        {
            coroutineChangeTurn = StartCoroutine(WaitToChangeTurn(duration));
            EnableButtons();
            myPlayer.SetEnableListCard(true);
            Utils.Logger.LogDebug("myPlayer.SetEnableListCard(true);", "myPlayerId: " + myPlayerId, "playerID: " + playerID, "duration: " + duration);
        }
        UpdateStatusbuttonDanhbai();
        // Only playerID shows a running turn with the duration; every other seat's turn display is
        // finished.
        foreach (var player in players)
        {
            if (player.playerInfos.playerId.Equals(playerID))
            {
                player.ShowPlayerTurn(duration);
            }
            else
            {
                player.FinishPlayerTurn();
            }
        }
       
    }

    /// <summary>
    /// Returns null when no seated player has the id.
    /// </summary>
    private TLMNPlayer GetPlayer(int idPlayer)
    {
        return players.Find(p => (p.playerInfos.playerId.Equals(idPlayer)));
    }


    public void SMOnActionFaild(CARDDEF.ACTION actionId, CARDDEF.ERROR_CODE errorCode)
    {
        if (errorCode != CARDDEF.ERROR_CODE.SUCCESS)
        {
            // The message id is the error code offset by 30000, so code 7 shows text 30007.
            // OnClickBochon then returns the rejected selection to the hand.
            ShowMessage(GameData.LanguageData.GetContent(30000 + (ushort)errorCode));
            OnClickBochon();
        }
    }

    /// <summary>
    /// Moves a card onto the table. As the last sibling it draws above the other table cards. It is
    /// scaled to 0.75 and tweened over 0.5 s, with the z parameter used as the target z rotation
    /// and desPos as the world position.
    /// </summary>
    void actionDanhBai(TLMNCardHandle  CardChoose, Vector3 desPos, float z)
    {
        CardChoose.transform.SetParent(midTableTrans);
        CardChoose.transform.SetAsLastSibling();
        CardChoose.transform.localScale = Vector3.one * 0.75f;
        CardChoose.transform.DORotate(new Vector3(CardChoose.transform.localEulerAngles.x, CardChoose.transform.localEulerAngles.y, z), 0.5f, RotateMode.Fast);
        CardChoose.transform.DOMove(desPos, 0.5f);
    }

    public void OnClickXaoBai()
    {
        myPlayer.SortCard();
    }

    public void OnClickBochon()
    {
        ReSetPositionListCardChoose();
    }

    /// <summary>
    /// Asks the server to skip and drops the local selection at once, without waiting for a reply.
    /// </summary>
    public void OnClickBoluot()
    {
        BSingleton<UIGameProcess>.Instance.SMSkipPhase();
        ReSetPositionListCardChoose();
    }

    public void OnPlayerShowMoneyFromTotal(int idPlayer, long money)
    {
        TLMNPlayer player = players.Find(o => o.playerInfos.playerId.Equals(idPlayer));
        if (player != null)
        {
            player.showPlusSubMoneyFromTotal(money);
        }
    }

    /// <summary>
    /// Shows one player's final result. data.stype packs two bytes: the high byte picks a special
    /// outcome, 2 or 3, and the low byte is a TLMNOPTION. For example 0x0205 gives stype1 2 and
    /// stype2 5.
    /// </summary>
    public void OnPlayerShowScore(SCORE_DATA data, List<CardInfo> lstcard)
    {
        string strActionResult = string.Empty;
        ShowMessage(GameData.LanguageData.GetContent(22007), 0);
        TLMNPlayer player = players.Find(o => o.playerInfos.playerId.Equals(data.playerId));
       
        if (player != null)
        {
            byte stype1 = (byte)(data.stype >> 8);
            byte stype2 = (byte)(data.stype & 0xFF);
            if (stype1 == 2)
            {
                strActionResult = "Thangtrang";
            }
            if (stype1 == 3)
            {
                strActionResult = "ThuaCong";
            }
            CARDDEF.TLMNOPTION op = (CARDDEF.TLMNOPTION)stype2;
            bool isThui = false;

            
            // Cards with cardnumber 2 set isThui. They stay white only when the score is nonzero;
            // all other cards are grayed first.
            for (int j = 0; j < player.cards.Count; j++)
            {
                if (player.cards[j].cardInfo.cardnumber == 2){ 
                    isThui = true;
                    if (data.score != 0)
                    {
                        player.cards[j].SetColor(Color.white); 
                    }
                    
                }
                else
                {
                    player.cards[j].SetColor(Color.gray);
                }
            }

            // The option then whitens the cards that form it. Any option not matched below reveals
            // and whitens the cards listed in lstcard.
            if (op == CARDDEF.TLMNOPTION.QUAD_THREE)
            {
                for (int j = 0; j < player.cards.Count; j++)
                {
                    if (player.cards[j].cardInfo.cardnumber == 3)
                    {
                        player.cards[j].SetColor(Color.white);
                    }
                }
            }
            else if (op == CARDDEF.TLMNOPTION.QUAD_TWO)
            {
                for (int j = 0; j < player.cards.Count; j++)
                {
                    if (player.cards[j].cardInfo.cardnumber == 2)
                    {
                        player.cards[j].SetColor(Color.white);
                    }
                }
            }
            else if (op == CARDDEF.TLMNOPTION.ROYAL_FLUSH || op == CARDDEF.TLMNOPTION.FLUSH)
            {
                for (int j = 0; j < player.cards.Count; j++)
                {
                    player.cards[j].SetColor(Color.white);
                }
            }
            else
            {
                for (int j = 0; j < lstcard.Count; j++)
                {
                    var card = player.GetCardInfo(lstcard[j]);
                    card.ShowCard(lstcard[j]);
                    card.SetColor(Color.white);
                }
            }


            // Without a special outcome the badge is chosen in this order: score 0 gives "Thang",
            // then holding a cardnumber 2 gives "Thui", otherwise "Thua".
            if (strActionResult.Equals(string.Empty))
            {
                if (data.score == 0)
                {
                    strActionResult = "Thang";
                }
                else if (isThui)
                {
                    strActionResult = "Thui";
                }
                else
                {
                    strActionResult = "Thua";
                }
            }
            player.ShowResult();
            // The badge is spawned under the player and recorded, so ResetRoom can despawn it.
            var badge = SingletonMonoBehaviour<ContentMgr>.Instance.GetItem(strActionResult, player.transform, Vector3.zero);
            listObjectPool.Add(badge);
        }
        // Runs even when the player is not found.
        DisableButtons();
    }


    /// <summary>
    /// Puts selected cards back in place, clears the selection and refreshes the buttons.
    /// ResetAllCardChoose does the same but leaves the buttons unchanged.
    /// </summary>
    private void ReSetPositionListCardChoose()
    {
        for (int i = 0; i < listCardChoose.Count; i++)
        {
            listCardChoose[i].SetNormalPosition();
            listCardChoose[i].EnableClickCard(false);
        }
        listCardChoose.Clear();
        UpdateStatusbuttonDanhbai();
    }

    /// <summary>
    /// Danhbai and Bochon are enabled exactly when at least one card is selected.
    /// </summary>
    public void UpdateStatusbuttonDanhbai()
    {
        var isunlock = listCardChoose.Count > 0;
        if (isunlock)
        {
            btnDanhbai.EnableButton();
            btnBochon.EnableButton();
        }
        else
        {
            btnDanhbai.DisableButton();
            btnBochon.DisableButton();
        }
    }

    public void OpenShowMenu()
    {
        if (ShowHideButtonPanel != null)
        {
            ShowHideButtonPanel.SetActive(true);
            ButtonShow.SetActive(false);
            ButtonHide.SetActive(true);
        }
    }

    public void OpenHideMenu()
    {
        if (ShowHideButtonPanel != null)
        {
            ShowHideButtonPanel.SetActive(false);
            ButtonShow.SetActive(true);
            ButtonHide.SetActive(false);
        }
    }

    public void HideImageInfo()
    {
        if (imagehuongdan != null)
        {
            imagehuongdan.gameObject.SetActive(false);
        }
    }

    public void OpenImageInfo()
    {
        if (imagehuongdan != null)
        {
            imagehuongdan.gameObject.SetActive(true);           
        }
    } 

    /// <summary>
    /// Relies on the card's clicked flag already holding its new state. A card turned on joins the
    /// selection; a card turned off leaves it.
    /// </summary>
    private void OnClickCardHandle(TLMNCardHandle card)
    {
        if (card.clicked)
        {
            listCardChoose.Add(card);
            card.EnableClickCard(true);
        }
        else
        {
            listCardChoose.Remove(card);
            card.EnableClickCard(false);
        }

        UpdateStatusbuttonDanhbai();
    }

    public void ResetAllCardChoose()
    {
        for (int i = 0; i < listCardChoose.Count; i++)
        {
            listCardChoose[i].SetNormalPosition();
            listCardChoose[i].EnableClickCard(false);
        }
        listCardChoose.Clear();
    }

    /// <summary>
    /// Clears one game's table: RoundId returns to 0, table cards and badges are despawned and each
    /// player is reset. The selection and waits_act are not touched here.
    /// </summary>
    public void ResetRoom()
    {
        RoundId = 0;
        foreach (var card in cardDanhs)
        {
            card.DeSpawn();
        }
        cardDanhs.Clear();

        foreach (var player in players)
        {
            player.ResetPlayer();
        }

        HideAllButton();
        for (int i = 0; i < listObjectPool.Count; i++)
        {
            SingletonMonoBehaviour<ContentMgr>.Instance.Despawn(listObjectPool[i]);
        }
        listObjectPool.Clear();
    }

    /// <summary>
    /// Affects only the Boluot button; Danhbai and Bochon follow the selection through
    /// UpdateStatusbuttonDanhbai.
    /// </summary>
    public void EnableButtons()
    {
        btnBoluot.EnableButton();
    }

    public void DisableButtons()
    {
        btnBoluot.DisableButton();
    }

    public void ShowAllButton()
    {
        DanhbaiPanel.SetActive(true);
        XaobaiPanel.SetActive(true);
        BochonPanel.SetActive(true);
        BoluotPanel.SetActive(true);
    }

    /// <summary>
    /// Hides only the show/hide menu panel; the four action panels stay as they are.
    /// </summary>
    public void HideAllButton()
    {
        ShowHideButtonPanel.SetActive(false);
    }

    /// <summary>
    /// Unsubscribing matters because the delegate is static and would otherwise keep calling this
    /// instance after it is disabled.
    /// </summary>
    private void OnDisable()
    {
        OnClickCard -= OnClickCardHandle;
    }


}
