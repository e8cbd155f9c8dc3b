/*
 * Runs the mail tab: a list view and a detail view that swap places, with page buttons and a
 * captcha-guarded way to receive a mail's attachment. Enabling it sets MailMgr.isUIOpen and
 * requests the current page. MailMgr handles each server reply and calls back into UpdateList,
 * ShowMailDetail and the captcha and attachment methods. Opening a mail with an unreceived
 * attachment requests the attachment info, whose reply loads a captcha id. NhanItem then sends the
 * typed captcha, and MailRecvAttachResp updates the rows and acts on the received items.
 * loadCaptCha and NhanItem read the mail id from itemDetail, so a detail must already be on
 * display.
 */
using System.Collections.Generic;
using System.Linq;
using Utils;
using KBEngine;
using UnityEngine;
using UnityEngine.UI;
using RendaLia;

public class HopthuTab : SingletonMonoBehaviour<HopthuTab>
{
    public GameObject prefabMailItem;
    [SerializeField]
    GameObject scrollView;
    [SerializeField]
    GameObject mailDetail;
    [SerializeField]
    GameObject contentList;
    [SerializeField]
    MailItemUI itemDetail;
    [SerializeField]
    Text txtDetail;
    [SerializeField]
    Button btnNhan;

    public CaptchaMgr captchaMgr;
    /// <summary>
    /// Kept while the tab is closed, so reopening requests the page last viewed.
    /// </summary>
    private int _page = 1; // default
    public List<PageNumberItem> lstPage;
    public int MaxItem = 100;
    private int nPage;
    private List<MailItemUI> lstMailItem = new List<MailItemUI>();
    private void OnEnable()
    {
        // The flag is set before the request, so MailMgr forwards the reply here.
        MailMgr.Instance.isUIOpen = true;
        GetMail();
        // The captcha control reloads through loadCaptCha, which requests a new captcha for the
        // mail now shown.
        captchaMgr.SetReload(loadCaptCha);
    }
    void OnDisable()
    {
        MailMgr.Instance.isUIOpen = false;
    }

    void GetMail()
    {
        MailMgr.Instance.MailGetInfoReq(_page);
    }
    public void ShowMailDetail(KBEngine.MAIL_DETAIL mailDetail, ushort errorCode)
    {
        // On an error nothing changes, so the list stays on screen.
        if (errorCode != 0) return;
        ShowMailList(false);
        itemDetail.SetMailDetail(mailDetail);
        txtDetail.text = mailDetail.text;
        // Only the two states with an attachment that has not been received show the receive
        // controls and request the attachment info.
        bool isNhan = mailDetail.state == (uint)MailMgr.MailState.textAndAttNoReadNoReceive || mailDetail.state == (uint)MailMgr.MailState.textAndAttReadNoReceive;
        btnNhan.gameObject.SetActive(isNhan);
        captchaMgr.gameObject.SetActive(isNhan);
        if (isNhan)
        {
            MailMgr.Instance.MailGetAttachInfoReq(mailDetail.mail_id);
        }

        // The matching list row is redrawn with the detail's state, so going back to the list
        // shows the mail as read.
        MailItemUI listItem = lstMailItem.Find(x => x.mail.mail_id == mailDetail.mail_id);
        if (listItem != null)
        {
            MAIL_INFO _old = listItem.mail;
            _old.state = mailDetail.state;
            listItem.SetMail(_old);
        }
    }
    /// <summary>
    /// Shows the first nPage buttons numbered from 1 and hides the rest, with the OpenPage handler
    /// attached once per button however often it runs.
    /// </summary>
    void UnitPage()
    {
        for (int i = 0; i < lstPage.Count; i++)
        {
            if (i < nPage)
            {
                lstPage[i].gameObject.SetActive(true);
                lstPage[i].SetActived(false);
                lstPage[i].OnClick -= OpenPage;
                lstPage[i].OnClick += OpenPage;
                lstPage[i].SetPage(i + 1);
            }
            else
            {
                lstPage[i].gameObject.SetActive(false);
            }
        }
    }

    public void UpdateList()
    {
        UpdateList(_page, nPage);
    }
    /// <summary>
    /// Rows are reused by position and new ones come from the pool only when more mail exists than
    /// rows; extra rows are hidden.
    /// </summary>
    public void UpdateList(int page, int maxPage)
    {
        if (nPage != maxPage)
        {
            nPage = maxPage;
            UnitPage();
        }
        int count = 0;

        // Only mails whose state is below 6 are listed.
        List<KBEngine.MAIL_INFO> mails = SingletonMonoBehaviour<MailMgr>.Instance.lstMails.Where(x => x.state < 6).ToList();
        // MailMgr keeps lstMails sorted by ascending time, so walking it backwards puts the newest
        // mail in the top row; for times t1 < t2 < t3 the rows read t3, t2, t1.
        for (int i = mails.Count - 1; i >= 0; i--)
        {
            if (count <= lstMailItem.Count - 1)
            {
                lstMailItem[count].gameObject.SetActive(true);
                lstMailItem[count].SetMail(mails[i]);
                mails[i].isNew = false;
            }
            else
            {
                MailItemUI newItem = CreateMailItem();
                newItem.SetMail(mails[i]);
                lstMailItem.Add(newItem);
            }
            count++;
        }
        // Rows left over from a longer page are hidden.
        for (int i = count; i < lstMailItem.Count; i++)
            lstMailItem[i].gameObject.SetActive(false);
        ShowMailList(true);
    }
    /// <summary>
    /// Takes a row from the LeanPool under contentList, with unit scale and zero position; the
    /// caller sets its mail.
    /// </summary>
    public MailItemUI CreateMailItem()
    {
        var obj = Lean.LeanPool.Spawn(prefabMailItem);
        obj.transform.SetParent(contentList.transform);
        obj.transform.localScale = Vector3.one;
        obj.transform.localPosition = Vector3.zero;
        return obj.GetComponent<MailItemUI>();
    }
    public void ShowMailList(bool isShow)
    {
        scrollView.SetActive(isShow);
        mailDetail.SetActive(!isShow);
    }

    public void BackToList()
    {
        ShowMailList(true);
    }

    public void NhanItem()
    {
        // The captcha is checked locally by CaptChaIsValid with bounds 1 and 10 before anything is
        // sent; a failed check only shows a popup.
        if (MIUtils.Validator.CaptChaIsValid(captchaMgr.captcha, 1, 10))
        {
            SingletonMonoBehaviour<MailMgr>.Instance.MailRecvAttachReq(itemDetail.detail.mail_id, captchaMgr.captcha);
        }
        else
        {
            MessageMgr.ShowPopupMess("mail", 209);
        }
    }

    public void loadCaptCha()
    { 
        SingletonMonoBehaviour<MailMgr>.Instance.MailRefreshCaptchaReq(itemDetail.detail.mail_id);
    }

    /// <summary>
    /// Reply to a captcha refresh; an error hides the captcha and the receive button, so no further
    /// attempt can be made on this detail.
    /// </summary>
    public void OnMailRefreshCaptcha(long mail_id, long captcharId, ushort errorCode)
    {
        if (errorCode == 0)
            captchaMgr.LoadCaptCha(captcharId);
        else
        {
            MessageMgr.ShowPopupMess("mail", errorCode);
            captchaMgr.SetActive(false);
            btnNhan.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Reply to the attachment-info request from ShowMailDetail; success loads the captcha, and an
    /// error hides the receive controls and shows the message.
    /// </summary>
    public void MailGetAttachInfoResp(MAIL_INFO mail,long captcharId, ushort errorCode)
    {
        if (errorCode == 0)
            captchaMgr.LoadCaptCha(captcharId);
        else
        {
            captchaMgr.SetActive(false);
            btnNhan.gameObject.SetActive(false);
            MessageMgr.ShowPopupMess("mail", errorCode);
        }
    }
    public void MailRecvAttachResp(MAIL_INFO mail, ushort errorCode)
    {
        // On error code 2003 a new captcha is also requested, so the user can try again.
        if (errorCode != 0)
        {
            MessageMgr.ShowPopupMess("mail", errorCode);
            if (errorCode == 2003)
            {
                SingletonMonoBehaviour<MailMgr>.Instance.MailRefreshCaptchaReq(mail.mail_id);
            }
            return;
        }
        bool isNhan = false;
        btnNhan.gameObject.SetActive(isNhan);
        captchaMgr.gameObject.SetActive(isNhan);
        // On success the detail and its list row both show the new attachment state.
        itemDetail.SetAttState((MailMgr.MailState)mail.state);

        MailItemUI listItem = lstMailItem.Find(x => x.mail.mail_id == mail.mail_id);
        if (listItem != null)
        {
            listItem.SetAttState((MailMgr.MailState)mail.state);
        }

        Utils.Logger.LogDebug(MIUtils.JsonGet(mail));
        // attach.id and attach.held are read as parallel lists, so the item at index i comes with
        // held[i] as its count.
        for (int i = 0; i < mail.attach.id.Count; i++)
        {
            uint id = mail.attach.id[i];
            uint count = mail.attach.held[i];
            ProcessItemNotice((int)id, (int)count); 
        }

    }

    /// <summary>
    /// Only item id 5 acts here: its count is the key for a SpinData record. When found, that
    /// record's spin count is added to its pool and an OkCancel popup offers to open the pool.
    /// Choosing Ok, value 0, closes the tab popup and opens the pool.
    /// </summary>
    private void ProcessItemNotice(int itemid, int itemCount)
    {
        switch (itemid)
        {
            case 1:
                break;
            case 2:
                break;
            case 3:
                break;
            case 4:
                break;
            case 5:
                var spinData = GameData.AsData<GameData.Roulette.SpinData>.Get(itemCount);
                if (spinData != null)
                {
                    ObraNor.RouletteMgr.Instance.AddCount(spinData.pool_id, spinData.count);
                    MessageMgr.ShowPopup(20008, 20020, null,
                        MessageMgr.MsgType.OkCancel,
                        (int ok) =>
                        {
                            if (ok == 0)
                            {
                                PopupTabManager.Instance.ClosePopup();
                                ObraNor.RouletteMgr.Instance.OpenPool(spinData.pool_id);
                            }
                        });
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Unlike NextPage and PrePage, this sends a request even for the page already shown.
    /// </summary>
    public void OpenPage(int page)
    {
        _page = page;
        GetMail();
    }

    public void NextPage()
    {
        if (_page < nPage)
        {
            _page++;
            GetMail();
        }
    }

    public void PrePage()
    {
        if (_page > 1)
        {
            _page--;
            GetMail();
        }
    }
}
