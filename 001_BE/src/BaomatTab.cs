/*
 * Edits the account's security details (name, ID number, email, phone and the OTP delivery
 * choice), gated by a captcha. Enabling the panel copies the cached user fields into the inputs
 * and loads a fresh captcha. UpdateInfo checks the inputs in a fixed order, stops at the first
 * failure with a mapped message, and only then sends them to the server. The cached user is
 * overwritten only after the server answers with code 1.
 */
using UnityEngine;
using UnityEngine.UI;
using KBEngine;
using GameData;
using static RendaLia.MIUtils;

public class BaomatTab : MonoBehaviour
{
    [SerializeField]
    InputField inputName;
    [SerializeField]
    InputField inputCMND;
    [SerializeField]
    InputField inputEmail;
    [SerializeField]
    InputField inputTel;
    [SerializeField]
    Text txtAccount;
    [SerializeField]
    Text txtMsg;
    [SerializeField]
    Toggle otpMail;
    [SerializeField]
    Toggle otpPhone;
    [SerializeField]
    DoimatkhauTab changePass;
    

    public CaptchaMgr captchaMgr;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    void OnEnable()
    {
        // Both the app and a logged-in user must exist before any field is read.
        if (!ClientApp.Ins.isInit) return;
        if (ClientApp.Misrv.user == null)
            return;
        txtAccount.text = ClientApp.Misrv.user.AccountName;
        inputName.text = ClientApp.Misrv.user.FullName;
        inputCMND.text = ClientApp.Misrv.user.CMND;
        inputEmail.text = ClientApp.Misrv.user.Email;
        inputTel.text = ClientApp.Misrv.user.Tel;
        // OTPType 0 selects mail and 1 selects phone.
        otpMail.isOn = ClientApp.Misrv.user.OTPType == 0;
        otpPhone.isOn = ClientApp.Misrv.user.OTPType == 1;
        loadCaptCha();
    }

    public void UpdateInfo()
    {
        string FullName = inputName.text;
        string cmnd = inputCMND.text;
        string email = inputEmail.text;
        string tel = inputTel.text;
        // Always sent as "0"; this panel has no input for it.
        string question = "0";
 
        if (!Validator.NameIsValid(FullName))
        {
            //Error Name
            ShowMess(ErrorMaps.GetDesc("updateinfo", 205));
            return;
        }

        // The ID number and later the phone are checked against the length bounds passed to the
        // validator.
        if (!Validator.PassportIsValid(cmnd,9,12))
        {
            //Error MembershipId
            ShowMess(ErrorMaps.GetDesc("updateinfo", 206));
            return;
        }

        if (!Validator.EmailIsValid(email))
        {
            //Error email
            ShowMess(ErrorMaps.GetDesc("updateinfo", 207));
            return;
        }

        string telError = Validator.MobileIsValid(tel, 10, 11);
        if(string.IsNullOrEmpty(telError))
        {
            //Error Tel
            ShowMess(ErrorMaps.GetDesc("updateinfo", 208));
            return;
        }

        if (!Validator.CaptChaIsValid(captchaMgr.captcha, 4, 10))
        {
            //Error Captcha
            ShowMess(ErrorMaps.GetDesc("updateinfo", 209));
            return;
        }
        // If both toggles are on, the phone check runs last and OTPType ends as 1.
        short OTPType = 0;
        if (otpMail.isOn)
            OTPType = 0;
        if (otpPhone.isOn)
            OTPType = 1;

        ClientApp.Misrv.UserUpdateInfo(FullName, cmnd, email, tel, OTPType, question,
            captchaMgr.captcha, delegate(int errcode)
            {
                // Code 1 is success; the local copy is updated so reopening the panel shows the
                // saved values, since OnEnable reads only the cached user.
                if (errcode == 1)
                {               
                    ShowMess(2186);
                    ClientApp.Misrv.user.FullName = FullName;
                    ClientApp.Misrv.user.CMND = cmnd;
                    ClientApp.Misrv.user.Email = email;
                    ClientApp.Misrv.user.OTPType = OTPType;
                    ClientApp.Misrv.user.Tel = tel;
                }
                else
                {
                    ShowMess(ErrorMaps.GetDesc("updateinfo",errcode));
                    // A new captcha is loaded after any server-side failure so the next attempt
                    // does not reuse the old one.
                    loadCaptCha();
                }
            });
    }

    /// <summary>
    /// Resolves a language ID with format arguments into text for the message label.
    /// </summary>
    void ShowMess(int LangId, params object[] args)
    {
        ShowMess(LanguageData.GetContent(LangId, args));
    }

    void ShowMess(string text)
    {
        if (txtMsg != null)
        {
            txtMsg.text = text;
        }
    }

    public void ShowChangePass()
    {
        gameObject.SetActive(false);
        changePass.SetParrent(gameObject);
    }

    public void loadCaptCha()
    {
        captchaMgr.LoadCaptCha();
    }

}
