/*
 * Shows the game's messages. The one-line message and the notification queue are handled each
 * frame in Update, through the scene's MessageMgr instance. The static ShowMess and ShowPopup
 * overloads turn language ids or error codes into text and pass it on. A popup goes straight to a
 * live MessagePopup. Otherwise the call is saved in MessagePopup._show and the popup panel is
 * loaded through UIManager, so the popup can run it once it starts.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using GameData;

/// <summary>
/// The game's messages: a one-line message (form errors, table notices), a queue of scrolling
/// notifications, and modal popups through MessagePopup. Texts come from LanguageData / ErrorMaps.
/// </summary>
public class MessageMgr : BSingleton<MessageMgr>
{
    public enum MsgType
    {
        None = 0,
        Ok = 1,
        OkCancel = 2
    }

    /// <summary>The panel (prefab) that holds MessagePopup.</summary>
    public const string PopupPanel = "MessagePopup";

    public Text textMessage;
    public Text textNotification;
    public float notificationSeconds = 5f;

    readonly Queue<string> notifications = new Queue<string>();
    /// <summary>
    /// A value of 0 keeps the message up. Any other value is the Time.time at which Update clears
    /// it.
    /// </summary>
    float messageHideAt;
    float notificationEndAt;

    #region instance
    /// <summary>Shows message; time &gt; 0 hides it after that many seconds, 0 keeps it.</summary>
    public void SetMessage(string message, float time)
    {
        if (textMessage == null)
            return;
        textMessage.text = message ?? string.Empty;
        textMessage.gameObject.SetActive(!string.IsNullOrEmpty(message));
        // For example, time 3 at Time.time 10 gives 13. Update then blanks and hides the message.
        messageHideAt = time > 0 ? Time.time + time : 0f;
    }

    public void AddNotificationMsg(string message)
    {
        if (!string.IsNullOrEmpty(message))
            notifications.Enqueue(message);
    }

    void Update()
    {
        if (messageHideAt > 0f && Time.time >= messageHideAt)
            SetMessage(string.Empty, 0f);

        // Each notification stays up for notificationSeconds before the next one is dequeued.
        // While notificationEndAt is still ahead, Update does nothing more.
        if (textNotification == null || Time.time < notificationEndAt)
            return;
        // Once the queue is empty, the last notification is blanked and hidden one time. After
        // that this branch does nothing.
        if (notifications.Count > 0)
        {
            textNotification.text = notifications.Dequeue();
            textNotification.gameObject.SetActive(true);
            notificationEndAt = Time.time + notificationSeconds;
        }
        else if (textNotification.gameObject.activeSelf)
        {
            textNotification.text = string.Empty;
            textNotification.gameObject.SetActive(false);
        }
    }
    #endregion

    #region one-line message
    public static void ShowMess(string message, float time = 0f)
    {
        // The message is logged even when no MessageMgr is live, in which case nothing is shown.
        Utils.Logger.LogInfo("MessageMgr.ShowMess", message);
        if (Instance != null)
            Instance.SetMessage(message, time);
    }

    public static void ShowMess(int langId, float time = 0f)
    {
        ShowMess(LanguageData.GetContent(langId), time);
    }

    /// <summary>The ErrorMaps text of a web or server error; an empty function clears the message.</summary>
    public static void ShowMess(string function, int errorCode)
    {
        ShowMess(string.IsNullOrEmpty(function) ? string.Empty : ErrorMaps.GetDesc(function, errorCode), 0f);
    }
    #endregion

    #region popup
    public static void ShowPopup(string title, string content, MsgType type = MsgType.Ok, UnityAction<int> callback = null)
    {
        Utils.Logger.LogInfo("MessageMgr.ShowPopup", title, content, type);
        if (MessagePopup.instance != null)
        {
            MessagePopup.instance._Show(title, content, type, callback);
            return;
        }
        // The popup runs _show in its Start once it has been loaded or activated.
        MessagePopup._show = () => MessagePopup.instance._Show(title, content, type, callback);
        UIManager ui = UIManager.Instance;
        // With no UIManager, the popup is only saved in _show and no panel is loaded.
        if (ui == null)
            return;
        ui.LoadPanel(PopupPanel, UIManager.UIModuleType.Popup, (ok, panel) =>
        {
            // The panel is made visible only if it loaded.
            if (ok)
                panel.SetVisible(true, true, null);
        });
    }

    public static void ShowPopup(int titleId, int contentId, object[] args, MsgType type, UnityAction<int> callback = null)
    {
        ShowPopup(LanguageData.GetContent(titleId), LanguageData.GetContent(contentId, args), type, callback);
    }

    public static void ShowPopup(int titleId, int contentId, MsgType type, UnityAction<int> callback)
    {
        ShowPopup(titleId, contentId, null, type, callback);
    }

    public static void ShowPopup(int titleId, int contentId, params object[] args)
    {
        ShowPopup(titleId, contentId, args, MsgType.Ok, null);
    }

    public static void ShowPopup(int contentId)
    {
        // The ThongBaoId text is used as the title.
        ShowPopup(LanguageData.FixMessID.ThongBaoId, contentId, null, MsgType.Ok, null);
    }

    public static void ShowPopupError(string content)
    {
        ShowPopup(LanguageData.GetContent(LanguageData.FixMessID.ThongBaoId), content, MsgType.Ok, null);
    }

    public static void ShowPopupMess(string function, int errorCode)
    {
        // The ErrorMaps description of the error becomes the popup's content, under the same title
        // as ShowPopupError.
        ShowPopupError(ErrorMaps.GetDesc(function, errorCode));
    }

    public static void ClosePopup()
    {
        if (MessagePopup.instance != null)
            MessagePopup.instance.Hide();
    }
    #endregion
}
