/*
 * Keeps the client's copy of the mail list and links the mail tab to the server. Start registers
 * reply handlers with KBEngine.Event by method name, and the request methods send named calls
 * through ClientApp. Most replies update lstMails first, then pass the result on to HopthuTab.
 * Replies to list, read and new-mail messages are passed on only while isUIOpen is set, which
 * HopthuTab sets while it is enabled. Replies about captchas and attachments are passed on without
 * checking the flag.
 */
using System.Collections.Generic;
using System.Linq;
using KBEngine;
using UnityEngine;
using Utils;
using RendaLia;

public class MailMgr : SingletonMonoBehaviour<MailMgr>
{
    /// <summary>
    /// Replaced by each page fetched and sorted by ascending time; mail pushed later is appended at
    /// the end, so the list holds the last page plus new arrivals.
    /// </summary>
    public  List<MAIL_INFO> lstMails = new List<MAIL_INFO>();

    System.Action<MAIL_DETAIL, ushort> opencallback;
    /// <summary>
    /// Set by HopthuTab's OnEnable and cleared by its OnDisable.
    /// </summary>
    public bool isUIOpen = false;
    void Start()
    {
        registerEvent();
    }
    /// <summary>
    /// Handlers are bound by the string names, so each string must match a public method here
    /// exactly.
    /// </summary>
    public void registerEvent()
    {
        KBEngine.Event.registerOut(KBEngine.EventName.UI.MAIL.OnGetMailInfo, this, "OnGetMailInfo");
        KBEngine.Event.registerOut(KBEngine.EventName.UI.MAIL.MailReadResp, this, "MailReadResp");
        KBEngine.Event.registerOut(KBEngine.EventName.UI.MAIL.OnRecvMail, this, "OnRecvMail");
        KBEngine.Event.registerOut(KBEngine.EventName.UI.MAIL.OnMailRefreshCaptcha, this, "OnMailRefreshCaptcha");
        KBEngine.Event.registerOut(KBEngine.EventName.UI.MAIL.MailGetAttachInfoResp, this, "MailGetAttachInfoResp");
        KBEngine.Event.registerOut(KBEngine.EventName.UI.MAIL.MailRecvAttachResp, this, "MailRecvAttachResp");
    }

    public void deregisterEvent()
    {
        KBEngine.Event.deregisterOut(KBEngine.EventName.UI.MAIL.OnGetMailInfo, this, "OnGetMailInfo");
        KBEngine.Event.deregisterOut(KBEngine.EventName.UI.MAIL.MailReadResp, this, "MailReadResp");
        KBEngine.Event.deregisterOut(KBEngine.EventName.UI.MAIL.OnRecvMail, this, "OnRecvMail");
        KBEngine.Event.deregisterOut(KBEngine.EventName.UI.MAIL.OnMailRefreshCaptcha, this, "OnMailRefreshCaptcha");
        KBEngine.Event.deregisterOut(KBEngine.EventName.UI.MAIL.MailGetAttachInfoResp, this, "MailGetAttachInfoResp");
        KBEngine.Event.deregisterOut(KBEngine.EventName.UI.MAIL.MailRecvAttachResp, this, "MailRecvAttachResp");
    }

    int getMailIndex(long mail_id)
    {
        // Returns -1 when the mail is not in the current list, which callers check before
        // indexing.
        return lstMails.FindIndex(x => x.mail_id == mail_id);
    }
    public void OnGetMailInfo(List<MAIL_INFO> lstmail, int index, int maxPage)
    {
        Utils.Logger.LogDebug(lstmail.Count, index, maxPage, " HopthuTab: ", isUIOpen);
        lstMails = lstmail;
        // OrderBy is stable, so mails with equal times keep the server's order.
        lstMails = lstMails.OrderBy(x => x.time).ToList();
        if (isUIOpen && HopthuTab.Instance != null)
        {
            HopthuTab.Instance.UpdateList(index, maxPage);
        }
    }
    public void MailReadResp(MAIL_DETAIL detail, ushort errorCode)
    {
        int index = getMailIndex(detail.mail_id);
        // The stored detail and state change only on success, but the reply is forwarded either
        // way and HopthuTab ignores errors.
        if (index > -1 && errorCode == 0)
        {
            lstMails[index].detail = detail;
            lstMails[index].state = detail.state;
        }
        if (isUIOpen && HopthuTab.Instance != null)
        {
            HopthuTab.Instance.ShowMailDetail(detail, errorCode);
        }
    }
    public void OnRecvMail(MAIL_INFO info)
    {
        info.isNew = true;
        // Appended without sorting; UpdateList walks the list backwards, so this mail takes the
        // top row.
        lstMails.Add(info);
        if (isUIOpen && HopthuTab.Instance != null)
        {
            HopthuTab.Instance.UpdateList();
        }
    }
    /// <summary>
    /// Numbered upward from 1000, so NOT_EXIST is 1000 and CAPTCHA_WRONG is 1005.
    /// </summary>
    enum MAIL_ERROR
    {
        NOT_EXIST = 1000,
        ATTACH_GOT,
        ATTACH_NOATTACH,
        CAPTCHA_MAX_FAIL,
        CAPTCHA_EXPIRED,
        CAPTCHA_WRONG
    }
    public void OnMailRefreshCaptcha(long mail_id, long captcharId, ushort errorCode)
    {
        SingletonMonoBehaviour<HopthuTab>.Instance.OnMailRefreshCaptcha(mail_id, captcharId, errorCode);
    }
    public void MailGetAttachInfoResp(long mail_id, ATTACHMENT attachment, long captcharId, ushort errorCode)
    {
        Utils.Logger.LogDebug(mail_id, MIUtils.JsonGet(attachment), captcharId, errorCode);
        int index = getMailIndex(mail_id);
        // A reply for mail no longer in the list (a list fetched since replaced it) is dropped.
        if (index > -1)
        {
            lstMails[index].attach = attachment;
            SingletonMonoBehaviour<HopthuTab>.Instance.MailGetAttachInfoResp(lstMails[index], captcharId, errorCode);
        }
    }

    public void MailRecvAttachResp(long mail_id, ushort errorCode)
    {
        int index = getMailIndex(mail_id);
        // Only success marks the mail as received; the reply still reaches HopthuTab on error so
        // it can show the message.
        if (index > -1 && errorCode == 0)
        {
            lstMails[index].state = (uint)MailState.textAndAttReadReceive;
        }
        if (index > -1)
            SingletonMonoBehaviour<HopthuTab>.Instance.MailRecvAttachResp(lstMails[index], errorCode);
    }
    public void MailGetInfoReq(int index)
    {
        ClientApp.Ins.CallToServer("MailGetInfoReq", index);
    }

    public void MailRefreshCaptchaReq(long mail_id)
    {
        ClientApp.Ins.CallToServer("MailRefreshCaptchaReq", mail_id);
    }

    public void MailGetAttachInfoReq(long mail_id)
    {
        ClientApp.Ins.CallToServer("MailGetAttachInfoReq", mail_id);
    }
    public void MailRecvAttachReq(long mail_id, string captchaInput)
    {
        ClientApp.Ins.CallToServer("MailRecvAttachReq", mail_id, captchaInput);
    }

    public void OpenMailDetail(long mail_id)
    {
        ClientApp.Ins.CallToServer("MailReadReq", mail_id);
    }
    /// <summary>
    /// Values run 0 to 4 by order, and the uint state fields of mails are compared against them by
    /// cast.
    /// </summary>
    public enum MailState
    {
        textOnlyNoread,
        textOnleyRead,
        textAndAttNoReadNoReceive,
        textAndAttReadNoReceive,
        textAndAttReadReceive,
    }

}
