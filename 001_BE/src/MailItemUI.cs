/*
 * Renders one mail row, either from the list summary in SetMail or from a fetched detail in
 * SetMailDetail, and asks MailMgr to open the detail when its button is clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using RendaLia;

public class MailItemUI : MonoBehaviour {
    [SerializeField]
    Image imgnewMail;
    [SerializeField]
    Image imgOldMail;

    [SerializeField]
    Image attMail;

    [SerializeField]
    Text txtTitle;
    [SerializeField]
    Text txtNguoiGui;
    [SerializeField]
    Text txtNgayGui;
    [SerializeField]
    Button btnOpenMail;

    public KBEngine.MAIL_INFO mail;
    public KBEngine.MAIL_DETAIL detail;

    public void SetMail(KBEngine.MAIL_INFO minfo)
    {
        mail = minfo;
        imgnewMail.gameObject.SetActive(minfo.isNew);
        imgOldMail.gameObject.SetActive(!minfo.isNew);
        if (attMail != null)
        {
            // The attachment icon shows only for the two states with an attachment not yet
            // received.
            attMail.gameObject.SetActive(minfo.state == (uint)MailMgr.MailState.textAndAttNoReadNoReceive || minfo.state == (uint)MailMgr.MailState.textAndAttReadNoReceive);
        }
        
        // States 4 and above hide the open button.
        btnOpenMail.gameObject.SetActive(minfo.state<4);
        txtTitle.text = minfo.title;
        txtNguoiGui.text = minfo.from;
        // time is cast to int before being formatted as day/month/year and 24-hour time.
        txtNgayGui.text = MIUtils.GetTime((int)minfo.time, "dd/MM/yyyy HH:mm:ss");
    }

    public void SetMailDetail(KBEngine.MAIL_DETAIL mdetail)
    {
        detail = mdetail;
        // A detail is shown as read: the old-mail icon replaces the new one and the open button is
        // hidden.
        imgnewMail.gameObject.SetActive(false);
        imgOldMail.gameObject.SetActive(true);

        btnOpenMail.gameObject.SetActive(false);

        if (attMail != null)
        {
            attMail.gameObject.SetActive(mdetail.state == (uint)MailMgr.MailState.textAndAttNoReadNoReceive || mdetail.state == (uint)MailMgr.MailState.textAndAttReadNoReceive);
        }

        txtTitle.text = mdetail.title;
        
        txtNguoiGui.text = mdetail.from;
        txtNgayGui.text = MIUtils.GetTime((int)mdetail.time, "dd/MM/yyyy HH:mm:ss");

    }

    public void SetAttState(MailMgr.MailState state)
    {
        if (attMail != null)
        {
            attMail.gameObject.SetActive(state == MailMgr.MailState.textAndAttNoReadNoReceive || state == MailMgr.MailState.textAndAttReadNoReceive);
        }
    }

    /// <summary>
    /// Uses mail_id from the last SetMail call, so the row must have been filled by SetMail for
    /// this to open the right mail.
    /// </summary>
    public void OpenDetail()
    {
        if (SingletonMonoBehaviour<MailMgr>.Instance != null)
        {
            SingletonMonoBehaviour<MailMgr>.Instance.OpenMailDetail(mail.mail_id);
        }
    }

    void Awake()
    {
        // Wired in Awake, once per instance.
        btnOpenMail.onClick.AddListener(() => this.OpenDetail());
    }
    // Use this for initialization
    void Start ()
    {
	
	}
	
	// Update is called once per frame
	void Update ()
    {
	
	}
}
