/*
 * Changes the account password after checking the inputs and a captcha, then returns to whichever
 * panel opened it. A caller passes itself to SetParrent, which stores it and shows this tab; Back
 * reactivates the stored panel and hides this one, so SetParrent must come before Back. Enabling
 * fills or unlocks the account field depending on the login type and loads a captcha, also
 * registering the same loader as the captcha's reload action.
 */
using UnityEngine;
using UnityEngine.UI;
using KBEngine;
using GameData;
using static RendaLia.MIUtils;

public class DoimatkhauTab : MonoBehaviour
{
    [SerializeField]
    InputField taikhoan;
    [SerializeField]
    InputField oldPass;
    [SerializeField]
    InputField password;
    [SerializeField]
    InputField passwordverify;
    public Text msgText;
    public CaptchaMgr captchaMgr;

    /// <summary>
    /// Panel restored on Back; set only by SetParrent.
    /// </summary>
    GameObject parrent;
	
	// Use this for initialization
	void Start ()
    {

    }
	
	// Update is called once per frame
	void Update ()
    {
	  
	}
    void ShowMess(int LangId, params object[] args)
    {
        ShowMess(LanguageData.GetContent(LangId, args));
    }

    void ShowMess(string message)
    {
        if(msgText != null)
        {
            msgText.text = message;
        }
    }

    void OnEnable()
    {
        if (!ClientApp.Ins.isInit) return;
        if (taikhoan != null)
        {
            // For this login type the name comes from the cached user and cannot be edited; for
            // the others it starts blank for the player to type.
            if(LoginSave.AccountType == LoginSave.loginType.RendaLia)
            {
                taikhoan.text = ClientApp.Misrv.user.AccountName;
                taikhoan.interactable = false;
            }
            else
            {
                taikhoan.text = string.Empty;
                taikhoan.interactable = true;
            }
        }
        loadCaptCha();
        captchaMgr.SetReload(loadCaptCha);
    }
    
    public void UpdatePass()
    {
        if (taikhoan != null)
        {
            // The typed account name is validated only for other login types, and its error goes
            // through MessageMgr rather than this tab's label.
            if(LoginSave.AccountType != LoginSave.loginType.RendaLia && !Validator.AccountIsValid(taikhoan.text, 6, 16))
            {
                //Error user
                MessageMgr.ShowMess(1110, 0);
                return;
            }
        }

        // Checks run in order and stop at the first failure; both passwords are checked against
        // the 6 and 16 bounds passed to the validator.
        if (!Validator.PasswordIsValid(oldPass.text, 6, 16))
        {
            //Error pass
            ShowMess(2180);
            return;
        }
        else if (!Validator.PasswordIsValid(password.text,6,16))
        {
            //Error pass
            ShowMess(1111);
            return;
        }
        else if (password.text != passwordverify.text)
        {
            //Error re pass
            ShowMess(1112);
            return;
        }
        else if (!Validator.CaptChaIsValid(captchaMgr.captcha, 4, 10))
        {
            //Error Captcha
            ShowMess(1113);
            return;
        }

        ClientApp.Misrv.ChangePass(oldPass.text, password.text, captchaMgr.captcha, delegate (int errcode)
        {
            if (errcode == 1)
            {
                // When the login is remembered, the stored value is replaced with the MD5 hash of
                // the new password.
                if (LoginSave.SavePass) LoginSave.Password = Md5.String(password.text);
                Back();
            }
            else
            {
                // Code -202 shows the captcha message and any other code a generic failure text;
                // both reload the captcha.
                if (errcode == -202)
                {
                    ShowMess(1113);
                    loadCaptCha();
                }
                else
                {
                    ShowMess(2181);
                    loadCaptCha();
                }
            }
        });
    }

    public void loadCaptCha()
    {
        captchaMgr.LoadCaptCha();
    }

    public void SetParrent(GameObject obj)
    {
        parrent = obj;
        gameObject.SetActive(true);
    }

    public void Back()
    {
        parrent.SetActive(true);
        gameObject.SetActive(false);
    }

}
