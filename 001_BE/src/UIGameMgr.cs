/*
 * Routes server game and chat events from the KBEngine event bus to whichever UIGameProcess is
 * registered for the event's service id, and sends the player's outgoing game and chat requests
 * back onto that bus. SetGameType picks the game and its scene name, EnterService asks the server
 * to join, and OnEnterRoom stores the room data and loads that scene. The scene's UIGameProcess
 * then registers through UIGameProcess_Enable. Several events that arrive before that registration
 * are queued per service and replayed once the process appears. Other events are dropped when no
 * process is registered.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using BE;
using UnityEngine;
using KBEngine;
using static KBEngine.CARDDEF;
using GameData;
using Utils;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;
using Event = KBEngine.Event;
using Logger = Utils.Logger;

public class UIGameMgr : BSingleton<UIGameMgr>
{
    /// <summary>
    /// Stays None until SetGameType accepts an enabled game, and goes back to None in
    /// OnLeaveService; EnterService does nothing while it is None.
    /// </summary>
    public GameType gameType = GameType.None;
    public GameInfos gameInfo;
    public MONEY moneyType;
    /// <summary>
    /// These temp fields cache the last room entered (set in RoomEnter) so the newly loaded scene
    /// can read them; SetGameType clears them.
    /// </summary>
    public ushort tempServiceId = 0;
    public ushort temproomNo = 0;
    public Int32 tempmainHand = 0;
    public List<PLAYER_INFOS> tempPlayerinfos = null;
    private string tempScenceName;
    /// <summary>
    /// Active game process per service id; the key is the service id carried by every incoming
    /// event, and at most one process is held per id.
    /// </summary>
    public Dictionary<ushort, UIGameProcess> processRunning = new Dictionary<ushort, UIGameProcess>();
    /// <summary>
    /// Deferred event handlers per service id, filled by AddWait while no process is registered and
    /// drained by UIGameProcess_Enable.
    /// </summary>
    Dictionary<ushort, List<Action>> waits = new Dictionary<ushort, List<Action>>();
    void Start()
    {
        // Keeping this object alive across scene loads keeps the handlers below registered while
        // ChangeScene swaps the game scenes.
        DontDestroyOnLoad(transform.gameObject);
        installEvents();
    }
    /// <summary>
    /// Each handler is bound by its method name as a string, so renaming a handler or changing its
    /// parameters breaks the binding without a compile error.
    /// </summary>
    public void installEvents()
    {
        Event.registerOut(EventName.UI.MSG.ShowTextID     , this, "ShowTextID");
        Event.registerOut(EventName.UI.MSG.ShowTextIDWithArgs, this, "ShowTextIDWithArgs");
        Event.registerOut(EventName.UI.MSG.OnChat         , this, "OnChat");
        Event.registerOut(EventName.UI.MSG.AddChatListenerResp, this, "AddChatListenerResp");
        Event.registerOut(EventName.UI.MSG.RemoveChatListenerResp, this, "RemoveChatListenerResp");
        Event.registerOut(EventName.UI.Base.OnEnterService , this, "OnEnterService");
        Event.registerOut(EventName.UI.Base.OnEnterRoom    , this, "OnEnterRoom");
        Event.registerOut(EventName.UI.Base.OnPlayerEnterRoom, this, "OnPlayerEnterRoom");
        Event.registerOut(EventName.UI.Base.OnLeaveService , this, "OnLeaveService");
        Event.registerOut(EventName.UI.Base.OnPlayerLeaveRoom, this, "OnPlayerLeaveRoom");
        Event.registerOut(EventName.UI.Base.OnLeaveRoom    , this, "OnLeaveRoom");
        Event.registerOut(EventName.UI.Base.OnBattlePrepared , this, "OnBattlePrepared");
        Event.registerOut(EventName.UI.Base.OnBattleStop   , this, "OnBattleStop");
        Event.registerOut(EventName.UI.Base.OnScoreGame    , this, "OnScoreGame");
        Event.registerOut(EventName.UI.Base.OnCancelLeaveRoom   , this, "OnCancelLeaveRoom");
        Event.registerOut(EventName.UI.Base.OnRegisterLeaveRoom   , this, "OnRegisterLeaveRoom");
        Event.registerOut(EventName.UI.Base.SMOnSyncPhase    , this, "SMOnSyncPhase");
        Event.registerOut(EventName.UI.Base.OnGetMatchData    , this, "OnGetMatchData");
        Event.registerOut(EventName.UI.Base.SMOnGetHandData , this, "SMOnGetHandData");
        Event.registerOut(EventName.UI.Base.SMOnGetHandList , this, "SMOnGetHandList");
        Event.registerOut(EventName.UI.Base.SMOnSyncMain      , this, "SMOnSyncMain");
        Event.registerOut(EventName.UI.Base.SMOnActionFaild   , this, "SMOnActionFaild");
    }
    /// <summary>
    /// Opens the message page first so MessageMgr has a visible page when the text and display time
    /// (seconds, default 5) are set.
    /// </summary>
    public void ShowMessage(string mess, float time = 5)
    {
        SingletonMonoBehaviour<UIManager>.Instance.ShowPage("MessagePage");
        BSingleton<MessageMgr>.Instance.SetMessage(mess, time);
    }
    public void ShowMessage(int messageID, float time = 5, object[] args = null)
    {
        SingletonMonoBehaviour<UIManager>.Instance.ShowPage("MessagePage");
        string message = LanguageData.GetContent(messageID, args);
        BSingleton<MessageMgr>.Instance.SetMessage(message, time);
    }
    /// <summary>
    /// A second Enable for an id that is already registered is ignored, so the first process stays
    /// bound. The process is added before the queue is replayed, so each replayed handler finds it
    /// and dispatches directly instead of queueing itself again. The queue is then discarded.
    /// </summary>
    public void UIGameProcess_Enable(ushort serviceId, UIGameProcess proc)
    {
        if (!this.processRunning.ContainsKey(serviceId))
        {
            this.processRunning.Add(serviceId, proc);

            if (waits.ContainsKey(serviceId))
            {
                foreach (Action act in waits[serviceId])
                {
                    act();
                }
            }
            waits.Remove(serviceId);
        }
    }
    /// <summary>
    /// Creates the list on first use, so handlers for one service replay in arrival order.
    /// </summary>
    void AddWait(ushort serviceId, Action act)
    {
        if (!waits.ContainsKey(serviceId))
        {
            waits[serviceId] = new List<Action>();
        }
        waits[serviceId].Add(act);
    }
    /// <summary>
    /// Removing an unknown id is a no-op; queued waits for the id are left untouched.
    /// </summary>
    public void UIGameProcess_Disable(ushort serviceId)
    {
        if (this.processRunning.ContainsKey(serviceId))
        {
            this.processRunning.Remove(serviceId);
        }
    }
    public void SetMoneyType(MONEY moneyType)
    {
        this.moneyType = moneyType;
    }
    /// <summary>
    /// Clears all cached room and scene state before the lookup, so a rejected type also leaves
    /// nothing from the previous game.
    /// </summary>
    public void SetGameType(int type)
    {
        tempServiceId = 0;
        temproomNo = 0;
        tempmainHand = 0;
        tempPlayerinfos = null;
        gameType = GameType.None;
        moneyType = MONEY.Gold_Xu_Bac;
        tempScenceName = string.Empty;
        gameInfo = GameInfos.Get((ushort)type);
        // A missing or disabled game shows a popup and leaves gameType as None, which blocks
        // EnterService.
        if (gameInfo == null || gameInfo.enable == 0)
        {
            MessageMgr.ShowPopup(30000, 1103, null, MessageMgr.MsgType.Ok);
            gameInfo = null;
            return;
        }

        // The cast is unchecked, so only the low 16 bits of type are used, matching the lookup
        // above.
        gameType = (GameType)(ushort)type;
        switch (gameType)
        {
            case GameType.None:
                break;
            case GameType.BACAY:
                SingletonMonoBehaviour<UIManager>.Instance.ShowPage("MilestonePage");
                tempScenceName = "BaCayScene";
                break;
            case GameType.XOCDIA:
                SingletonMonoBehaviour<UIManager>.Instance.ShowPage("MilestonePage");
                tempScenceName = "ChanLeScene";
                break;
            // Slot leaves tempScenceName empty, so RoomEnter never changes scene for it; slot
            // scenes load through SlotEnter instead.
            case GameType.SLOT:
                //Goto Slot Game
                SingletonMonoBehaviour<UIManager>.Instance.ShowPage("SlotGameMenuPage");
                break;
            // Both Tien Len variants share the TLMN scene.
            case GameType.TLMN:
            case GameType.TLMNSOLO:
                //Goto Tien Len Game
                SingletonMonoBehaviour<UIManager>.Instance.ShowPage("MilestonePage");
                tempScenceName = "TLMN";
                break;
            case GameType.LIENG:
                //Goto Liêng Game
                SingletonMonoBehaviour<UIManager>.Instance.ShowPage("MilestonePage");
                tempScenceName = "LiengScene";
                break;
            default:
                break;
        }

    }
    /// <summary>
    /// Convert.ToUInt16 throws OverflowException for negative ids or ids above 65535, and it runs
    /// before the gameType check.
    /// </summary>
    public void EnterService(int serviceId, long goldMoney=0 , long cashMoney = 0, int userArg =0)
    {
        ushort tempserviceId = Convert.ToUInt16(serviceId);
        if (gameType == GameType.None) return;
        SingletonMonoBehaviour<UIManager>.Instance.ShowPage("WaitResponsePage");
        // The join request is fired only for a positive id; the result comes back through
        // OnEnterService and OnEnterRoom.
        if (serviceId > 0)
        {
            Event.fireIn(EventName.Avatar.EnterService, tempserviceId, goldMoney, cashMoney, userArg);
        }
    }
    public List<RoomServices> GetRoomList(MONEY moneyType)
    {
        return RoomServices.GetList(gameType, moneyType);
    }
    /// <summary>
    /// Falls back from the given id to the current room's service, then to the game type's numeric
    /// value. Example: sid 0, tempServiceId 12 gives 12; sid 0, tempServiceId 0 and a chosen game
    /// give (ushort)gameType. A result of 0 means there is no chat target, and callers then send
    /// nothing.
    /// </summary>
    ushort ChatServiceId(ushort sid)
    {
        if (sid > 0) return sid;
        if (tempServiceId > 0) return tempServiceId;
        if (gameType != GameType.None) return (ushort)gameType;
        return 0;
    }
    public void Chat(byte channelId, ushort serviceId, string message)
    {
        ushort chatServiceId = ChatServiceId(serviceId);
        if (chatServiceId == 0) return;
        Event.fireIn(EventName.Avatar.ChatReq, channelId, chatServiceId, message);
    }
    public byte AddChatListener(ushort serviceId)
    {
        ushort chatServiceId = ChatServiceId(serviceId);
        if (chatServiceId == 0) return 0;
        // PlayerPrefs stores ints, so the saved timestamps are cast back to UInt32; a missing key
        // yields 0.
        UInt32 serviceLastTime = ((UInt32)PlayerPrefs.GetInt("lastTimeChat" + chatServiceId.ToString(), 0));
        UInt32 worldLastTime = ((UInt32)PlayerPrefs.GetInt("worldlastTimeChat" + chatServiceId.ToString(), 0));
        Logger.LogDebug(chatServiceId, serviceLastTime, worldLastTime, "Infor: ", serviceId, tempServiceId, (ushort)gameType);
        Event.fireIn(EventName.Avatar.AddChatListenerReq, chatServiceId, serviceLastTime, worldLastTime);

        // The reported list type depends only on whether a room's service is cached, not on which
        // id resolved above.
        if (tempServiceId > 0)
            return (byte)SERVICELISTTYPE.SERVICE;

        return (byte)SERVICELISTTYPE.GLOBAL;
    }
    public void RemoveChatListener(ushort serviceId)
    {
        ushort chatServiceId = ChatServiceId(serviceId);
        if (chatServiceId == 0) return;
        Event.fireIn(EventName.Avatar.RemoveChatListenerReq, chatServiceId);
    }
    public void ShowTextID(byte channelId, UInt32 textId)
    {
        // Unknown ids are logged and dropped, so no notification is shown for them.
        if (GameData.GameData<LanguageData>.dataMap.ContainsKey((Int32)textId) == false)
        {
            Logger.Debug("ShowTextID : " + channelId + ",textId: " + textId + " not exists!");
            return;
        }

        string msg = LanguageData.GetContent((Int32)textId);

        Logger.Debug("ShowTextID : " + channelId + ",textId: " + textId + ", text: " + msg);

        if (MessageMgr.Instance != null)
        {
            MessageMgr.Instance.AddNotificationMsg(msg);
        }
    }
    public void ShowTextIDWithArgs(byte channelId, UInt32 textId, List<object> Args)
    {
        // Phát tin show popup
        if (channelId == 8)
        {
            ShowPopupEvent(Args);
            return;
        }


        string msg = string.Empty;
        // A non-zero id must exist in the language table; id 0 means Args already hold the text.
        if (textId > 0 && GameData.GameData<LanguageData>.dataMap.ContainsKey((Int32)textId) == false)
        {
            Logger.Debug("ShowTextIDWithArgs : " + channelId + ",textId: " + textId + " not exists!");
            return;
        }

        if (textId == 0)
        {
            // Each argument is appended with a leading space, e.g. Args ["Win", 500] give " Win
            // 500".
            foreach (var item in Args)
            {
                msg += " " + item.ToString();
            }
        }
        else if (textId > 0)
        {
            msg = LanguageData.GetContent((Int32)textId, Args.ToArray());
        }

        Logger.Debug("ShowTextIDWithArgs : " + channelId + ",textId: " + textId + ", text: " + msg);

        // An empty result, e.g. id 0 with no Args, shows nothing.
        if (MessageMgr.Instance != null && string.IsNullOrEmpty(msg) == false)
        {
            MessageMgr.Instance.AddNotificationMsg(msg);
        }
    }
    public void OnChat(byte channelId, ushort serviceId, string charName, string msg, UInt32 time)
    {
        // Channels 0 and 7 become notifications and channel 8 opens the popup with the message as
        // its only argument; other channels are ignored here.
        if (channelId == 0 || channelId == 7)
        {
            MessageMgr.Instance.AddNotificationMsg(msg);
        }
        else if (channelId == 8)
        {
            ShowPopupEvent(new List<object>() { msg });
        }
    }

    /// <summary>
    /// Accepts one argument (the URL) or two (a number, then the URL). With three or more
    /// arguments, or a URL not starting with "http", nothing is shown.
    /// </summary>
    private void ShowPopupEvent(List<object> args)
    {
        if (args == null || args.Count == 0)
        {
            return;
        }

        int maxPopupGame = 0;
        string url = string.Empty;

        if (args.Count == 1)
        {
            url = args[0].ToString();
        }

        if (args.Count == 2)
        {
            // A value that does not parse leaves maxPopupGame at 0.
            int.TryParse(args[0].ToString(), out maxPopupGame);
            url = args[1].ToString();
        }

        if (string.IsNullOrEmpty(url) || url.StartsWith("http") == false)
        {
            return;
        }

        // The current popup is closed before the image panel loads, so the two popups are not open
        // at once.
        BSingleton<PopupTabManager>.Instance.ClosePopup();
        SingletonMonoBehaviour<UIManager>.Instance.LoadPanel("ViewEventImage", UIManager.UIModuleType.Popup, (result, panel) =>
        {
            if (result)
            {
                // The image is requested only after the panel reports it is visible, so the load
                // goes into a shown panel.
                panel.SetVisible(true, false, (state) =>
                {
                    if (state)
                    {
                        BSingleton<ViewEventImage>.Instance.LoadImage(url);
                    }
                });
            }
        });
    }

    public void AddChatListenerResp(UInt16 serviceId, List<CHAT_HISTORY> His, UInt32 rowNum, UInt32 lastTimeChat, List<CHAT_HISTORY> lstWorlds, UInt32 worldNum, UInt32 worldlastTimeChat)
    {

    }
    public void RemoveChatListenerResp(UInt16 serviceId)
    {

    }
    public void OnEnterService(UInt16 serviceId, UInt16 errorCode)
    {
        // SUCCESS needs no UI because OnEnterRoom follows. NOTDEF shows a generic popup with the
        // service id, the call name and the raw code. Any other code is shown by its own message.
        switch(CARDDEF.getErrorCode(errorCode))
        {
            case ERROR_CODE.SUCCESS:
                break;
            case ERROR_CODE.NOTDEF:
                MessageMgr.ShowPopup(30000,65535, new object[] { serviceId, "EnterService", errorCode });
                break;
            default:
                MessageMgr.ShowPopup(errorCode);
                break;
        }
    }
    public void OnEnterRoom(ushort serviceId, ushort roomNo, int mainHand, List<PLAYER_INFOS> infos)
    {
        Debug.LogWarningFormat("MenuUIGame OnEnterRoom: {0}  {1}  {2}", roomNo, mainHand, infos.Count.ToString());
        RoomEnter(serviceId, roomNo, mainHand, infos);
    }

    /// <summary>
    /// The room data is cached before the scene checks, so a scene that is already loaded, or a
    /// game without a scene, still sees the latest room. The scene changes only when a name was set
    /// by SetGameType and differs from the active scene.
    /// </summary>
    private void RoomEnter(ushort serviceId, ushort roomNo, int mainHand, List<PLAYER_INFOS> infos)
    {
        tempServiceId = serviceId;
        temproomNo = roomNo;
        tempmainHand = mainHand;
        tempPlayerinfos = infos;
        if (string.IsNullOrEmpty(tempScenceName)) return;
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == tempScenceName) return;
        StartCoroutine(ClientApp.Ins.ChangeScene(tempScenceName, null));
    }

    /// <summary>
    /// The machine must exist and have at least one slot and one service; otherwise a popup names
    /// the scene and finish(false) is called at once.
    /// </summary>
    public void SlotEnter(string sceneName, System.Action<bool> finish, Action<int, float> progress = null)
    {
        GameData.Slot.Machine info = GameData.Slot.Machine.GetItem(sceneName);

        if (info != null && info.Slots.Count > 0 && info.ServicesCount > 0)
        {
            // Input is switched off during the load. It is switched back on here only when the
            // load fails, so on success the new scene's event system takes over. finish runs in
            // both cases after that.
            Behaviour eventSystem = EventSystem.current;
            eventSystem.enabled = false;
            StartCoroutine(ClientApp.Ins.ChangeScene(sceneName, result =>
            {
                if (result)
                {
                    SceneSlotGame.Instance.SetSlotData(info);
                }
                else
                {
                    eventSystem.enabled = true;
                }
                finish(result);
            }
            , progress));
        }
        else
        {
            MessageMgr.ShowPopup(20008, 20009, new object[] { sceneName });
            finish(false);
        }

    }


    /// <summary>
    /// Queued if the room's process is not yet registered, since the player may join before the
    /// scene has finished loading.
    /// </summary>
    public void OnPlayerEnterRoom(ushort serviceId, ushort roomNo, PLAYER_INFOS info)
    {
        Debug.Log("MenuUIGame OnPlayerEnterRoom:" + serviceId);
        if (this.processRunning.ContainsKey(serviceId))
        {
            this.processRunning[serviceId].OnPlayerEnterRoom(roomNo, info);
        }
        else
        {
            AddWait(serviceId, () => { OnPlayerEnterRoom(serviceId, roomNo, info); });
        }
    }
    /// <summary>
    /// The process is told first and then unregistered. gameType is reset even if no process was
    /// found, so SetGameType must run again before the next EnterService.
    /// </summary>
    public void OnLeaveService(ushort serviceId, int money, byte unit, UInt16 errorCode)
    {
        Debug.Log("MenuUIGame OnLeaveService:" + errorCode);
        if (this.processRunning.ContainsKey(serviceId))
        {
            this.processRunning[serviceId].OnLeaveService(errorCode);
            processRunning.Remove(serviceId);
        }
        this.gameType = GameType.None;
    }
    /// <summary>
    /// Leave-room, cancel-leave and register-leave events are not queued, so they are lost when no
    /// process is registered.
    /// </summary>
    public void OnPlayerLeaveRoom(ushort serviceId, ushort roomNo, Int32 playerID)
    {
        if (this.processRunning.ContainsKey(serviceId))
        {
            this.processRunning[serviceId].OnPlayerLeaveRoom(roomNo, playerID);
        }
    }
    public void OnLeaveRoom(UInt16 serviceId, UInt16 roomNo)
    {
        if (this.processRunning.ContainsKey(serviceId))
        {
            this.processRunning[serviceId].OnLeaveRoom(roomNo);
        }
    }
    /// <summary>
    /// The battle, phase, match, score, hand and main-player events that follow queue themselves
    /// while the process is missing, keeping their order for the replay.
    /// </summary>
    public void OnBattlePrepared(UInt16 serviceId, UInt16 roomNo)
    {
        if (this.processRunning.ContainsKey(serviceId))
        {
            this.processRunning[serviceId].OnBattlePrepared(roomNo);
        }
        else
        {
            AddWait(serviceId, () => { OnBattlePrepared(serviceId, roomNo); });
        }
    }
    public void OnBattleStop(UInt16 serviceId, UInt16 roomNo)
    {
        if (this.processRunning.ContainsKey(serviceId))
        {
            this.processRunning[serviceId].OnBattleStop(roomNo);
        }
        else
        {
            AddWait(serviceId, () => { OnBattleStop(serviceId, roomNo); });
        }
    }
    public void OnCancelLeaveRoom(UInt16 serviceId, Int32 playerid, UInt16 errorCode)
    {
        if (this.processRunning.ContainsKey(serviceId))
        {
            this.processRunning[serviceId].OnCancelLeaveRoom(playerid, errorCode);
        }
    }
    public void OnRegisterLeaveRoom(UInt16 serviceId, Int32 playerID, UInt16 errorCode)
    {
        if (this.processRunning.ContainsKey(serviceId))
        {
            this.processRunning[serviceId].OnRegisterLeaveRoom(playerID, errorCode);
        }
    }
    public void SMOnSyncPhase(ushort serviceId, int playerid, byte phase, uint duration)
    {
        Logger.LogInfo("MenuUIGame SMOnSyncPhase : ", serviceId, playerid, phase, duration);
        if (this.processRunning.ContainsKey(serviceId))
        {
            // The byte from the server is cast straight to PHASE without a range check.
            this.processRunning[serviceId].SMOnSyncPhase(playerid, (PHASE)phase, duration);
        }
        else
        {
            AddWait(serviceId, () => { SMOnSyncPhase(serviceId, playerid, phase, duration); });
        }
    }
    public void OnGetMatchData(UInt16 serviceId, MATCH_DATA match_data)
    {
        Logger.LogInfo("MenuUIGame OnGetMatchData : ", serviceId);
        if (this.processRunning.ContainsKey(serviceId))
        {
            this.processRunning[serviceId].OnGetMatchData(match_data);
        }
        else
        {
            AddWait(serviceId, () => { OnGetMatchData(serviceId, match_data); });
        }
    }
    public void OnScoreGame(ushort serviceId, List<SCORE_DATA> scores)
    {
        Logger.LogInfo("MenuUIGame OnScoreGame : ", serviceId);
        if (this.processRunning.ContainsKey(serviceId))
        {
            this.processRunning[serviceId].OnScoreGame(scores);
        }
        else
        {
            AddWait(serviceId, () => { OnScoreGame(serviceId, scores); });
        }
    }
    public void SMOnGetHandData(ushort serviceId, List<UInt16> lstcard)
    {
        Logger.LogInfo("MenuUIGame SMOnGetHandData : ", serviceId);
        if (this.processRunning.ContainsKey(serviceId))
        {
            this.processRunning[serviceId].SMOnGetHandData(lstcard);
        }
        else
        {
            AddWait(serviceId, () => { SMOnGetHandData(serviceId, lstcard); });
        }
    }
    public void SMOnGetHandList(ushort serviceId, List<Int32> lstplayerid)
    {
        Logger.LogInfo("MenuUIGame SMOnGetHandList : ", serviceId);
        if (this.processRunning.ContainsKey(serviceId))
        {
            this.processRunning[serviceId].SMOnGetHandList(lstplayerid);
        }
        else
        {
            AddWait(serviceId, () => { SMOnGetHandList(serviceId, lstplayerid); });
        }
    }
    public void SMOnSyncMain(ushort serviceId, Int32 playerid)
    {
        Logger.LogInfo("MenuUIGame SMOnSyncMain : ", serviceId, playerid);
        if (this.processRunning.ContainsKey(serviceId))
        {
            this.processRunning[serviceId].SMOnSyncMain(playerid);
        }
        else
        {
            AddWait(serviceId, () => { SMOnSyncMain(serviceId, playerid); });
        }
    }
    /// <summary>
    /// Not queued: with no process the error code is shown directly as a popup.
    /// </summary>
    public void SMOnActionFaild(UInt16 serviceId, CARDDEF.ACTION actionId, ERROR_CODE errorCode)
    {
        if (this.processRunning.ContainsKey(serviceId))
        {
            this.processRunning[serviceId].SMOnActionFaild(serviceId, actionId, errorCode);
        }
        else
        {
            MessageMgr.ShowPopup((int)errorCode);
        }
    }
}
