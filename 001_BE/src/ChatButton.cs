/*
 * Opens and closes a chat panel that is created only when first needed. The first open loads the
 * "ChatUI" resource asynchronously, places it under ViewPos and keeps its ChatMgr in Mgr. Later
 * clicks reuse that instance and switch it on or off depending on whether it is currently active.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChatButton : MonoBehaviour
{
    /// <summary>
    /// fixChatId and maxLine are passed unchanged to ChatMgr.TurnOnChat every time the panel is
    /// opened.
    /// </summary>
    public int fixChatId;
    public int maxLine = 20;
    /// <summary>
    /// When true, each enable loads or reuses the panel, opens it and ticks the Toggle if there is
    /// one.
    /// </summary>
    public bool TurnOnStart = false;
    public Transform ViewPos;

    private Button chatButon;
    private Toggle chatToggle;

    private bool isOpen = false;
    /// <summary>
    /// Stays null until a load succeeds, and only the LoadChat callback sets it. Once it is set,
    /// LoadChat skips loading.
    /// </summary>
    private ChatMgr Mgr = null;

    void Awake()
    {
        // An existing PermitItem is left unchanged. Only a newly added one gets "charge" in
        // permitUsers.
        PermitItem permitItem = gameObject.GetComponent<PermitItem>();
        if (permitItem == null) {
            permitItem = gameObject.AddComponent<PermitItem>();
            permitItem.permitUsers.Add("charge");
        }

        chatButon = gameObject.GetComponent<Button>();
        chatToggle = gameObject.GetComponent<Toggle>();
    }

    // Use this for initialization
    void Start() { }
    // Update is called once per frame
    void Update() { }

    void OnEnable()
    {
        if (TurnOnStart)
        {
            LoadChat(OnLoadChat);
            if (chatToggle != null)
            {
                chatToggle.isOn = true;
            }
        }
    }

    void OnDisable()
    {
        if (Mgr != null) {
            Mgr.TurnOffChat();
        }
        if (chatToggle != null) {
            chatToggle.isOn = false;
        }
    }


    public void ChatClick()
    {
        // Whether the panel is open is read from the ChatMgr on each click rather than stored, so
        // it stays correct if the panel was closed some other way.
        isOpen = false;
        if (Mgr != null) {
            isOpen = Mgr.isActiveAndEnabled;
        }

        if (!isOpen) {
            if (Mgr != null) {
                Mgr.TurnOnChat(fixChatId, maxLine);
            }
            else {
                // OnLoadChat closes this wait panel on both success and failure.
                UIManager.ShowWaitPanel();
                LoadChat(OnLoadChat);
            }
        }
        else
        {
            if (Mgr != null)
            {
                Mgr.TurnOffChat();
            }
        }
    }

    private void LoadChat(System.Action<bool> finish)
    {
        if (Mgr != null) {
            // When the panel is already loaded, the callback runs at once with true and no load
            // starts.
            finish(true);
            return;
        }

        SingletonMonoBehaviour<LoadAssets>.Instance.LoadInstantiateResouce("ChatUI", (GameObject chatObj) => 
        {
            Utils.Logger.LogDebug("LoadInstantiateResouce", "ChatUI", chatObj != null);
            if (chatObj)
            {
                // Resets the position and scale after reparenting, so the panel sits at ViewPos's
                // origin at its normal size.
                chatObj.transform.SetParent(ViewPos);
                chatObj.transform.localPosition = Vector3.zero;
                chatObj.transform.localScale = Vector3.one;
                // Moves the panel last among the children of ViewPos, so it draws above them.
                chatObj.transform.SetAsLastSibling();
                Mgr = chatObj.GetComponent<ChatMgr>();

                finish(true);
            }
            else {
                finish(false);
            }
        });
    }

    private void OnLoadChat(bool loaded)
    {
        UIManager.CloseWaitPanel();
        if (loaded){
            Mgr.TurnOnChat(fixChatId, maxLine);
        }
    }
}
