/*
 * Shows and sends chat messages for one chat service, keeping a local list of messages and
 * rendering the newest ones into a single text field. TurnOnChat registers for chat events and
 * subscribes to the service through UIGameMgr, which returns the channel used for sending;
 * OnDisable undoes both. Incoming history replaces the list, single messages are appended, and
 * each change re-renders through ShowMessage, which filters by the selected view channel. The view
 * switches between the game view, which shows channels 4 and 5, and channel 7, where typing is
 * disabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using KBEngine;
using System.Text;
using GameData;

public class ChatMgr : MonoBehaviour
{
    public InputField inputMessage;
    [HideInInspector]
    public int fixChatId = 0;

    /// <summary>
    /// text display
    /// </summary>
    public Text txtContent;
    /// <summary>
    /// scroll
    /// </summary>
    public Scrollbar scroll;
    [HideInInspector]
    public int maxLine = 20;

    /// <summary>
    /// Channel used when sending; replaced by the value AddChatListener returns.
    /// </summary>
    byte channelId = 5;
    /// <summary>
    /// Channel used for display filtering; 0 means the game view.
    /// </summary>
    byte curChannelId = 0;
    class MsgText {
        public byte channelId {
            get;
            set;
        }
        public ushort serviceId {
            get;
            set;
        }
        public string charName {
            get;
            set;
        }
        public string msg {
            get;
            set;
        }
        public uint time {
            get;
            set;
        }

        /// <summary>
        /// Get message format
        /// system message，can neither override nor repress  
        /// self message
        /// others
        /// </summary>
        public string GetText(byte chId = 0) {
            // Take into consider the system and GM 
            if(charName == "GM")
            {
                return LanguageData.GetContent(2361, charName, msg);
            }

            // GM messages pass every filter. A non-zero view channel shows only that exact
            // channel; with view 7, for example, a channel-5 message returns empty and ShowMessage
            // skips it.
            if (chId > 0 && channelId != chId)
                return string.Empty;

            /// only normal and server channel in normal conditions
            if (chId == 0 && channelId != 4 && channelId != 5)
                return string.Empty;

            // Matching on the player's name picks the self template over the one used for others.
            if (charName == ClientApp.thePlayer.name)
                return LanguageData.GetContent(2362, charName, msg);

            return LanguageData.GetContent(2360, charName, msg);
        }
    }

    List<MsgText> lstMsg = new List<MsgText>();
    int FontSize = 28;

    RectTransform recObj;
    Vector2 maxSize;
    Vector2 minSize;

    void Awake()
    {
        recObj = gameObject.GetComponent<RectTransform>();
        minSize = new Vector2(0f, 0f);
        // The panel's full size is captured as the target of the open animation; the closed size
        // is zero.
        maxSize = new Vector2(recObj.sizeDelta.x, recObj.rect.height);

        /// permitted by all users to charge 
        PermitItem permitItem = gameObject.GetComponent<PermitItem>();
        // The permit component is only added when absent; an existing one keeps its own user list.
        if (permitItem == null) {
            permitItem = gameObject.AddComponent<PermitItem>();
            permitItem.permitUsers.Add("charge");
        }
    }

    void OnDisable()
    {
        KBEngine.Event.deregisterOut(EventName.UI.MSG.OnChat, this, "OnChat");
        KBEngine.Event.deregisterOut(EventName.UI.MSG.AddChatListenerResp, this, "AddChatListenerResp");
        KBEngine.Event.deregisterOut(EventName.UI.MSG.RemoveChatListenerResp, this, "RemoveChatListenerResp");

        if(BSingleton<UIGameMgr>.Instance != null)
            BSingleton<UIGameMgr>.Instance.RemoveChatListener((ushort)fixChatId);
    }

    // Use this for initialization
    void Start()
    {
        txtContent.text = string.Empty;
    }

    public void TurnOnChat(int fixChatId, int maxline = 20)
    {
        inputMessage.text = string.Empty;
        this.fixChatId = fixChatId;
        maxLine = maxline;

        KBEngine.Event.registerOut(EventName.UI.MSG.OnChat, this, ("OnChat"));
        KBEngine.Event.registerOut(EventName.UI.MSG.AddChatListenerResp, this, ("AddChatListenerResp"));
        KBEngine.Event.registerOut(EventName.UI.MSG.RemoveChatListenerResp, this, ("RemoveChatListenerResp"));

        channelId = BSingleton<UIGameMgr>.Instance.AddChatListener((ushort)fixChatId);
        // A fixed service always sends on channel 5, overriding the channel the listener returned.
        if(fixChatId > 0)
        {
            channelId = 5;
        }
        Utilities.animOpen(recObj, minSize, maxSize);
    }

    public void TurnOffChat()
    {
        if (recObj != null)
        {
            // Closing only animates; event handlers stay registered until the object is disabled.
            Utilities.animClose(recObj, minSize);
        }
    }

    void ClearMessage(bool DestroyOnly = false)
    {
        // DestroyOnly keeps the stored messages and just blanks the text.
        if (!DestroyOnly)
        {
            lstMsg.Clear();
        }
        if (txtContent != null)
        {
            txtContent.text = string.Empty;
        }
    }

    public void ShowMessage(bool isClear = false)
    {
        sb = new StringBuilder();
        int shown = 0;
        // Walks from the newest message backward, counting only lines that pass the channel
        // filter, so maxLine limits visible lines, not scanned messages. With 25 visible messages
        // and maxLine 20, indices 24 down to 5 are taken, then written oldest first.
        int i = lstMsg.Count - 1;
        List<string> lines = new List<string>();
        while (true)
        {
            if (i < 0) break;
            if (shown == maxLine) break;
            string text = lstMsg[i].GetText(curChannelId);
            if (!string.IsNullOrEmpty(text))
            {
                lines.Add(text);
                shown++;
            }
            i--;
        }
        if (lines.Count > 0)
        {
            for (int j = lines.Count - 1; j >= 0; j--)
            {
                sb.AppendLine(lines[j]);
            }
        }
        // Two trailing blank lines pad the bottom of the text.
        sb.AppendLine();
        sb.AppendLine();
        txtContent.text = sb.ToString();
        // The scrollbar position is reset on every render.
        scroll.value = 0;
    }

    StringBuilder sb = new StringBuilder();

    public void SendMsg()
    {
        /// chat server return chat for server to avoid delay (one bug could be caused in this circumstance when mutiple clients are connected to chat server)
        if (!string.IsNullOrEmpty(inputMessage.text))
        {
            Chat(channelId, inputMessage.text);
            // The input is cleared right after the text is handed to UIGameMgr, whatever the
            // outcome of the send.
            inputMessage.text = string.Empty;
        }
    }

    public void SizeIncrease()
    {
        // FontSize starts at 28 and is applied to the text on each step.
        FontSize++;
        txtContent.fontSize = FontSize;
    }

    public void SizeDecrease()
    {
        FontSize--;
        txtContent.fontSize = FontSize;
    }

    public void SetGameChennal()
    {
        curChannelId = 0;
        ShowMessage(true);
        inputMessage.interactable = true;
    }

    public void SetWordChannel()
    {
        // The channel 7 view is read-only: the input is disabled while it is shown.
        curChannelId = 7;
        ShowMessage(true);
        inputMessage.interactable = false;
    }

    public void Chat(byte channelId,string message)
    {
        BSingleton<UIGameMgr>.Instance.Chat(channelId, (ushort)fixChatId, message);
    }

    public void OnChat(byte channelId, ushort serviceId, string charName, string msg, uint time)
    {
        if (fixChatId > 0 && fixChatId != serviceId) return; // return if the channel is not this same as subscribed channel
        lstMsg.Add(new MsgText() { channelId = channelId, serviceId = serviceId, charName = charName, msg = msg, time = time });
        ShowMessage();
    }

    public void AddChatListenerResp(ushort serviceId,List<CHAT_HISTORY> history,uint rowNum,uint lastTimeChat,
        List<CHAT_HISTORY> lstWorlds, uint worldNum, uint worldlastTimeChat)
    {
        if (fixChatId > 0 && fixChatId != serviceId) return;
        // History replaces the whole list, so earlier messages are dropped before re-rendering.
        lstMsg.Clear();
        foreach (CHAT_HISTORY h in history)
        {
            lstMsg.Add(new MsgText() { channelId = h.channelID, serviceId = serviceId, charName = h.name, msg = h.msg, time = h.time });
        }
        ShowMessage(true);
    }

    public void RemoveChatListenerResp(ushort serviceId)
    {
        if (fixChatId > 0 && fixChatId != serviceId) return;
        // Unsubscribing from the matching service clears both the stored list and the text.
        ClearMessage();
    }
}
