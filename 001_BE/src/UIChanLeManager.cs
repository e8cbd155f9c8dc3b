/*
 * Table screen for this game: it runs a looping round timer on the client, places a seat for each
 * player from the server data, takes bet clicks, and passes leave-room requests on to the process
 * object. Start wires the buttons and starts the first round. Each round waits, opens betting,
 * draws four random discs and then starts the next 60-second round itself. Seats are kept in
 * PlayerChanLeManagerList and found by player id; the room, bet and leave callbacks all need the
 * matching seat to be in that list.
 */
using DG.Tweening;
using KBEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;




public class UIChanLeManager : BSingleton<UIChanLeManager>
{
    /// <summary>
    /// Round phase set by the countDown coroutine; bet clicks are taken only in Betting.
    /// </summary>
    enum ChanLeCase
    {
        WaitNewGame,
        Betting,
        Result

    }

    [SerializeField] Button chatButton;
    [SerializeField] Button exitGameTypeButton;
    [SerializeField] Transform[] playerPos;

    UIChanLeProcess process;


    int myPlayerId;
    /// <summary>
    /// Server slot of the local player; every other slot is converted to a screen position relative
    /// to it.
    /// </summary>
    int mySlot;
    int roomID;
    bool isPlay;
    int playsInBattle;
    int playerIDAnChuong;
    /// <summary>
    /// Flips on each accepted leave press: true sends a leave request and false sends a cancel.
    /// </summary>
    bool isRegisterLeaveRoom;

    public List<PlayerChanLeManager> PlayerChanLeManagerList = new List<PlayerChanLeManager>();
    /// <summary>
    /// Cleared when a leave or cancel request is sent and set again by the server's reply, so
    /// presses made before the reply are ignored.
    /// </summary>
    bool isServerResponse = true;

    [SerializeField] Button slotButtonDongViDo;
    [SerializeField] Button slotButtonDongViTrang;
    [SerializeField] Button slotButtonChan;
    [SerializeField] Button slotButtonLe;
    [SerializeField] Button slotButtonLeViDo;
    [SerializeField] Button slotButtonLeViTrang;

    [SerializeField] Button chipCuocSelected1k, chipCuocSelected5k, chipCuocSelected10k, chipCuocSelected50k, chipCuocSelected100k;

    int currentBetedSlotID;
    /// <summary>
    /// Stays at 1000 until a chip button is pressed.
    /// </summary>
    int currentSelectedBetMoney = 1000;


    void Start()
    {
        // The six bet slots get ids 1 to 6 in this order, and a click records the id in
        // currentBetedSlotID.
        slotButtonDongViDo.onClick.AddListener(() =>
        {
            ClickBienButton(slotButtonDongViDo, 1);
        });
        slotButtonDongViTrang.onClick.AddListener(() =>
        {
            ClickBienButton(slotButtonDongViTrang, 2);
        });
        slotButtonChan.onClick.AddListener(() =>
        {
            ClickBienButton(slotButtonChan, 3);
        });
        slotButtonLe.onClick.AddListener(() =>
        {
            ClickBienButton(slotButtonLe, 4);
        });
        slotButtonLeViDo.onClick.AddListener(() =>
        {
            ClickBienButton(slotButtonLeViDo, 5);
        });
        slotButtonLeViTrang.onClick.AddListener(() =>
        {
            ClickBienButton(slotButtonLeViTrang, 6);
        });

        chipCuocSelected1k.onClick.AddListener(() =>
        {
            onSelectChipButton(chipCuocSelected1k, 1000);
        });

        chipCuocSelected5k.onClick.AddListener(() =>
        {
            onSelectChipButton(chipCuocSelected5k, 5000);
        });

        chipCuocSelected10k.onClick.AddListener(() =>
        {
            onSelectChipButton(chipCuocSelected10k, 10000);
        });

        chipCuocSelected50k.onClick.AddListener(() =>
        {
            onSelectChipButton(chipCuocSelected50k, 50000);
        });

        chipCuocSelected100k.onClick.AddListener(() =>
        {
            onSelectChipButton(chipCuocSelected100k, 100000);
        });
        // LeaveRoom calls into this object, so a UIChanLeProcess must exist in the scene when
        // Start runs.
        process = FindObjectOfType<UIChanLeProcess>();
        exitGameTypeButton.onClick.AddListener(() =>
        {
            LeaveRoom();
        });
        // Starts the first 60-second round; each round starts the next one when it ends.
        onBetTimeCountdown(60);
    }


    private void OnDestroy()
    {
        exitGameTypeButton.onClick.RemoveAllListeners();
        slotButtonDongViDo.onClick.RemoveAllListeners();
        slotButtonDongViTrang.onClick.RemoveAllListeners();
        slotButtonChan.onClick.RemoveAllListeners();
        slotButtonLe.onClick.RemoveAllListeners();
        slotButtonLeViDo.onClick.RemoveAllListeners();
        slotButtonLeViTrang.onClick.RemoveAllListeners();
        chipCuocSelected1k.onClick.RemoveAllListeners();
        chipCuocSelected5k.onClick.RemoveAllListeners();
        chipCuocSelected10k.onClick.RemoveAllListeners();
        chipCuocSelected50k.onClick.RemoveAllListeners();
        chipCuocSelected100k.onClick.RemoveAllListeners();

        
    }

    /// <summary>
    /// Bets are taken only while betting is open; every bet is shown on the local player's seat,
    /// and the chip value is taken off that seat's total at once.
    /// </summary>
    void ClickBienButton(Button buttonSlot, int slotID)
    {
        if (currentCase != ChanLeCase.Betting)
            return;
        currentBetedSlotID = slotID;
        // Find returns null when the local player has no seat, so OnRoomEnter must have placed it
        // before betting opens.
        var mySeat = this.PlayerChanLeManagerList.Find(x => x.playerID == myPlayerId);
        mySeat.FlyMoney(buttonSlot.transform);
        // The selected chip value is taken off the total as a negative amount; with the 5000 chip,
        // 5000 is subtracted.
        mySeat.showPlusSubMoneyFromTotal(-currentSelectedBetMoney);
    }

    void onSelectChipButton(Button buttonChip, int money)
    {
        currentSelectedBetMoney = money;
    }


    public Animation animXocDia;
    public Animation animMobat;
    public Sprite[] spriteDia;
    public Image[] DiaImageList;
    [SerializeField] Text timerText;

    public void onBetTimeCountdown(float time=60)
    {
        StartCoroutine(countDown(time));
    }
    /// <summary>
    /// Before the first reset this holds the first enum value, WaitNewGame.
    /// </summary>
    ChanLeCase currentCase ;

    int[] resultArr;

    public void resetChanLe()
    {
        currentCase = ChanLeCase.WaitNewGame;
        timerText.text = "00:00";
        currentBetedSlotID = 0;
        // Four discs per round; DiaImageList needs at least four images and spriteDia needs at
        // least two sprites.
        resultArr = new int[4];
    }

   

    void ShowMessage(string mess, float time = 5)
    {
        BSingleton<UIGameMgr>.Instance.ShowMessage(mess, time);
    }
    /// <summary>
    /// Phases are set by whole seconds since the start; with 60 seconds the shake plays at 55,
    /// betting opens at 52 and the result comes at 40, which leaves a 12-second betting window.
    /// </summary>
    IEnumerator countDown(float time = 40, int result = 0)
    {
        resetChanLe();
        float originTime = time;
        ShowMessage("CHỜ VÁN MỚI BẮT ĐẦU", 5f);
        while (time > 0)
        {
            // Shows whole minutes and seconds, for example 7 as "00:07" and 60 as "01:00".
            timerText.text = string.Format("{0:00}:{1:00}", (int)time / 60, (int)time % 60);

            yield return new WaitForSeconds(1);
            time--;

            // The checks follow the one-second wait and the decrement, so the first of them can
            // match only after 5 ticks.
            if (time == originTime - 5)
            {
                animXocDia.Play("Xocdia");
            }



            if (time == originTime - 8)
            {
                currentCase = ChanLeCase.Betting;
                ShowMessage("ĐẶC CƯỢC", 5f);
            }
            if (time == originTime - 20)
            {
                currentCase = ChanLeCase.Result;

                for (int i = 0; i < resultArr.Length; i++)
                {
                    // Each disc is 0 or 1 with even odds, drawn here on the client, and the value
                    // picks its sprite.
                    int discValue = UnityEngine.Random.value < 0.5 ? 0 : 1;
                    resultArr[i] = discValue;
                    DiaImageList[i].sprite = spriteDia[discValue];

                }                
                animMobat.Play("Mobat");


                ShowMessage("KẾT QUẢ", 5f);
            }
        }
        // A new coroutine runs the next round, and this one ends after the call.
        onBetTimeCountdown(60);
    }



    #region public Events   





    public void OnRoomEnter(ushort roomId, List<PLAYER_INFOS> infos)
    {

        myPlayerId = ClientApp.thePlayer.playerId;
        // The local player must be in infos, because Find returns null otherwise and reading slot
        // throws.
        mySlot = infos.Find(x => x.playerId == myPlayerId).slot;
        roomID = roomId;
        foreach (var playerInfo in infos)
        {
            // The converted position both indexes playerPos and names the pooled item; position 2,
            // for example, takes "Player2".
            int pos = playerInfo.slot.ConvertPosFromServer(mySlot);
            Debug.Log("Player" + pos);
            var seat = SingletonMonoBehaviour<ContentMgr>.Instance.GetItem<PlayerChanLeManager>("Player" + pos);
            seat.Init(playerInfo);
            seat.transform.SetParent(playerPos[pos]);
            // Scale and position are reset after reparenting, so the seat sits exactly on its
            // anchor.
            seat.transform.localScale = Vector3.one;
            seat.transform.localPosition = Vector3.zero;
            PlayerChanLeManagerList.Add(seat);
        }
        isPlay = false;
    }

    

    /// <summary>
    /// Places a late joiner the same way as OnRoomEnter, and depends on mySlot having been set
    /// there.
    /// </summary>
    public void OnPlayerEnterRoom(PLAYER_INFOS info)
    {
        int pos = info.slot.ConvertPosFromServer(mySlot);
        var seat = SingletonMonoBehaviour<ContentMgr>.Instance.GetItem<PlayerChanLeManager>("Player" + pos);
        seat.Init(info);
        seat.transform.SetParent(playerPos[pos]);
        seat.transform.localScale = Vector3.one;
        seat.transform.localPosition = Vector3.zero;
        PlayerChanLeManagerList.Add(seat);
    }

    public void onPlayerLeaveRoom(int playerID)
    {
        foreach (var playerChanLeManager in PlayerChanLeManagerList)
        {
            // Seats that were never given player data are skipped.
            if (playerChanLeManager.playerInfos == null)
                continue;
            if (playerChanLeManager.playerInfos.playerId == playerID)
            {
                // The loop breaks right after Remove, because going on with foreach over the
                // changed list would throw.
                PlayerChanLeManagerList.Remove(playerChanLeManager);
                SingletonMonoBehaviour<ContentMgr>.Instance.Despawn(playerChanLeManager.gameObject);
                break;
            }
        }
    }

    public void ShowMoneyPlayer(int playerId, int moneyType, float money)
    {
        foreach (var playerChanLeManager in PlayerChanLeManagerList)
        {
            if (playerChanLeManager.playerInfos.playerId == playerId)
                break;
        }
    }

    public void OnBattlePrepared()
    {
        // Clears the per-round player count and the dealer id before the next battle.
        playsInBattle = 0;
        playerIDAnChuong = 0;
        ShowMessage("CHỜ VÁN MỚI BẮT ĐẦU", 5f);
        isPlay = true;
    }
    public void onGetHandInfo(List<uint> playerIDs)
    {
        playsInBattle = playerIDs.Count;
    }

    public void OnBattleStop()
    {
        // Only state is reset here, not the countdown coroutine, which keeps running and rewrites
        // the timer text on its next tick.
        resetChanLe();
        foreach (var playerChanLeManager in PlayerChanLeManagerList)
        {
            playerChanLeManager.OnBattleStop();
        }

        isPlay = false;
    }

    public void onGetMatchData(MATCH_DATA matchdata)
    {
        Debug.LogWarningFormat("onGetMatchData {0} hans count {1}", matchdata.serviceID, matchdata.hands.Count);
        foreach (var handata in matchdata.hands)
        {
            Debug.LogWarningFormat("handata {0}   {1}", handata.playerId, handata.phase);
        }

        // The number of players in the battle is taken from the number of hands in the match data.
        playsInBattle = matchdata.hands.Count;
    }


    public void onChangeRoom(ushort oldroomID, ushort newroomID)
    {
        Debug.LogWarningFormat("onChange Room {0}   {1}", oldroomID, newroomID);
        // Only a move from a nonzero room to room 0 sends the client back to the main menu.
        if (newroomID == 0 && oldroomID > 0)
        {      
            StartCoroutine(OnLeaveRoom());
        }
    }

    IEnumerator OnLeaveRoom()
    {    
        // Waits one frame before starting the scene change.
        yield return null;
        StartCoroutine(ClientApp.Ins.ChangeScene("MainMenu", null, null));
    }

    public void onChangeHall(ushort oldhallID, ushort newhallID)
    {
        Debug.LogWarningFormat("onChangeHall {0}   {1}", oldhallID, newhallID);
    }

    public void onCancelLeaveRoom(int playerID, int error_code)
    {
        // The server has answered, so LeaveRoom accepts a new press.
        isServerResponse = true;
        Debug.LogWarningFormat("onCancelLeaveRoom {0}  {1}", playerID, error_code);
        if (playerID == myPlayerId)
        {
            ShowMessage("Bạn đã đăng huỷ đăng ký rời ", 5);
        }
        // The player must have a seat in the list, because Find returns null otherwise and the
        // call throws.
        this.PlayerChanLeManagerList.Find(x => x.playerID == playerID).ShowExitIcon(false);
    }

    public void onRegisterLeaveRoom(int playerID, int error_code)
    {
        isServerResponse = true;
        Debug.LogWarningFormat("OnRegister leaveRoom {0}  {1}", playerID, error_code);
        if (playerID == myPlayerId)
        {
            ShowMessage("Bạn đã đăng ký rời phòng, Ấn lần nữa để huỷ thoát", 5);
        }
        this.PlayerChanLeManagerList.Find(x => x.playerID == playerID).ShowExitIcon(true);
    }

    #endregion

    public void ExitGameType()
    {

        StartCoroutine(ClientApp.Ins.ChangeScene("MainMenu", null, null));
    }

    #region ** On BET **


    public void ON_BET_TO_ERROR()
    {
        Debug.LogWarningFormat("ON_BET_TO_ERROR ");
    }

    public void ON_BET_TO_SUCCESS(int playerID, int toPlayer, int money)
    {
    }




    public void ON_BET_TO_REJECT(int toPlayerId)
    {
        Debug.LogWarningFormat("ON_BET_TO_REJECT "+toPlayerId);
    }

    public void ON_BET_CLEAR(int fromPlayerId, int toPlayerId, float money, int errorCode)
    {
        // The amount is applied only when errorCode is 0.
        if (errorCode == 0)
        {
            // The cast drops any fraction, so 1500.7 is applied as 1500.
            this.PlayerChanLeManagerList.Find(x => x.playerID == fromPlayerId).showPlusSubMoneyFromTotal((int)money);
        }
    }

  

    public void ON_BET_WIN(int winPlayerID, int losePlayerID, int money)
    {
    }


    #endregion

    public void LeaveRoom()
    {
        if (isServerResponse)
        {
            // Each press toggles between registering to leave and cancelling that registration.
            isRegisterLeaveRoom = !isRegisterLeaveRoom;
            if (isRegisterLeaveRoom)
            {
                process.LeaveService();
            }
            else
            {
                process.CancelLeaveRoom();
            }
            // Further presses are ignored until onRegisterLeaveRoom or onCancelLeaveRoom sets the
            // flag again, whatever error code that reply carries.
            isServerResponse = false;
        }
    }

}
