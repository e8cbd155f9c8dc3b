/*
 * Login screen that collects credentials and hands them to LoginSave. Start fits the screen to the
 * platform and, for RendaLia accounts, refills the saved user name, password and checkbox.
 * OnEnable tries an automatic relogin unless a session already exists. Every manual path (user
 * name and password, account creation, Facebook, device-id login, Game Center) ends in Login,
 * which checks network and input, writes LoginSave state and starts LoginSave.Login; a result code
 * of 1 means success and any other code is shown as a message.
 */
using System.Collections;
using RendaLia;
using static RendaLia.MIUtils;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class LoginPanelMgr : BSingleton<LoginPanelMgr>
{
    [SerializeField]
    private GameObject objnormalLogin;
    [SerializeField]
    private GameObject objReSocialLogin;

    [SerializeField]
    Button btnPlayGame;

    [SerializeField]
    private Button btnReFacebook;

    [SerializeField]
    private Button btnReLogin;

    [SerializeField]
    private InputField username;

    [SerializeField]
    private InputField password;

    public Toggle chkSavePass;

    public Text textSocialName;

    // Use this for initialization
    void Start()
    {
        // The play-game button is shown only in Android and iOS players and hidden on every other
        // platform.
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
            case RuntimePlatform.IPhonePlayer:
                btnPlayGame.gameObject.SetActive(true);
                break;
            default:
                btnPlayGame.gameObject.SetActive(false);
                break;
        }

        // Only RendaLia accounts refill the fields; the password field gets the stored MD5, which
        // LoginSave.Login recognises and sends without hashing it again.
        if (LoginSave.AccountType == LoginSave.loginType.RendaLia)
        {
            username.text = LoginSave.UserName;
            password.text = LoginSave.Password;
            chkSavePass.isOn = LoginSave.SavePass;
        }

        textSocialName.text = LoginSave.UserName;

        // The Facebook re-login button is hidden when no Facebook app id is configured.
        btnReFacebook.gameObject.SetActive(!string.IsNullOrEmpty(SystemConfig.Ins.facebookAppId));
    }

    private void OnEnable()
    {
        MessageMgr.ShowMess(string.Empty, 0);

        // An existing session skips the automatic relogin.
        if (ClientApp.Ins != null && ClientApp.Ins.IsLogin)
        {
            return;
        }

        // Code 1 is success; when LoginSave.ReLogin returns early for missing saved data it never
        // calls back, so nothing is shown.
        LoginSave.ReLogin((int errorCode) =>
        {
            if (errorCode != 1)
            {
                MessageMgr.ShowMess("accountlogin", errorCode);
            }
        });
    }

    public void OtherLogin()
    {
        objnormalLogin.SetActive(true);
        objReSocialLogin.SetActive(false);
    }

    public void ReSocialLogin()
    {
        SocialLogin();
    }

    public void RendaLiaLogin()
    {
        Login(LoginSave.loginType.RendaLia, string.Empty, username.text, password.text, string.Empty, string.Empty);
    }
    /// <summary>
    /// Set by CreateAccount and consumed by the very next Login, which then reports its result as
    /// an account creation.
    /// </summary>
    System.Action<int> Createcallback;
    public void CreateAccount(string struser, string strpass, string captcha, System.Action<int> callback)
    {
        Createcallback = callback;
        Login(LoginSave.loginType.RendaLia, string.Empty, struser, strpass, string.Empty, captcha);
    }
    
    public void Login(LoginSave.loginType accType, string SocialId, string struser, string strpass, string passVerify, string captcha)
    {
        // Taken for this login only, so a later login never answers as an account creation.
        System.Action<int> createcallback = Createcallback;
        Createcallback = null;
        // Both checks below close the wait panel that a coroutine login may have opened before
        // returning.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            UIManager.CloseWaitPanel();

            MessageMgr.ShowMess(2012, 0);
            return;
        }

        if (string.IsNullOrEmpty(struser) || string.IsNullOrEmpty(strpass))
        {
            UIManager.CloseWaitPanel();

            MessageMgr.ShowMess(1108, 5);
            return;
        }

        MessageMgr.ShowMess(string.Empty, 0);

        // Social logins always save their password; a RendaLia login saves it only when the
        // checkbox is on.
        LoginSave.SavePass = (chkSavePass.isOn && accType == LoginSave.loginType.RendaLia) || accType != LoginSave.loginType.RendaLia;
        // AccountType must be written before SocialId, because the SocialId setter picks its
        // storage key from AccountType; UserName must be set before LoginSave.Login, since
        // AuthenName is built from it.
        LoginSave.AccountType = accType;
        LoginSave.SocialId = SocialId;
        LoginSave.UserName = struser;
        LoginSave.Login(strpass, passVerify, captcha, (int errorCode) =>
        {
            if (errorCode == 1)
            {
                MessageMgr.ShowMess(string.Empty, 0);
            }
			// On the creation path the caller gets every code, success included, and the
			// create-account message is shown with it instead of the login message.
			if(createcallback != null){
				createcallback(errorCode);
				ShowCreateAccountError(errorCode);
			}
			else if(errorCode != 1)
			{
				MessageMgr.ShowMess("accountlogin", errorCode);
			}
            // The wait panel is closed on every result that reaches this callback.
            UIManager.CloseWaitPanel();
        });
    }
	
	public void ShowCreateAccountError(int errcode)
	{
		MessageMgr.ShowMess("createaccount", errcode);
	}

    /// <summary>
    /// Facebook login
    /// </summary>
    public void LoginFacebook()
    {
        FacebookLogin.Instance.Login((fbId, accountname, pass, passverify) =>
        {
            // An empty Facebook id means the SDK login gave no identity, so nothing is sent.
            if (!string.IsNullOrEmpty(fbId))
            {
                Login(LoginSave.loginType.Facebook, fbId, accountname, pass, passverify, string.Empty);
            }
        });
    }

    /// <summary>
    /// Login Social
    /// </summary>
    public void SocialLogin()
    {
        StartCoroutine(LoginGoogle());
    }

    /// <summary>
    /// Google login
    /// </summary>
    /// <returns></returns>
    public IEnumerator LoginGoogle()
    {
        //wait
        UIManager.ShowWaitPanel();

        // The device identifier serves as social id and account name, and its first 10 characters
        // as password, so it must be at least 10 characters long.
        string socialId = ClientApp.Misrv.gameInfo.deviceUniqueIdentifier;
        string accountName = socialId;
        string password = socialId.Substring(0, 10);
        string passverify = string.Empty;

        Login(LoginSave.loginType.Google, socialId, accountName, password, passverify, string.Empty);

        // The coroutine yields once, after Login has already started.
        yield return new WaitForSeconds(0.01f);
    }

    /// <summary>
    /// Upper bound on Game Center authentication passes in IosLogin.
    /// </summary>
    private int MaxLoop = 10;
    /// <summary>
    /// ios login
    /// </summary>
    /// <returns></returns>
    public IEnumerator IosLogin()
    {
        //wait
        UIManager.ShowWaitPanel();

        bool isDone = false;
        int i = 0;

        // Authenticate is requested again on each pass; isDone is set from its callback once a
        // user name is present, or by the pass limit below.
        while (!isDone)
        {
            Social.localUser.Authenticate((bool success) =>
            {
                if (success)
                {
                    if (!string.IsNullOrEmpty(Social.localUser.userName))
                    {
                        isDone = true;
                    }
                }
                else
                {
                    Debug.LogError("Authenticate false ");
                }
            });

            yield return new WaitForSeconds(1f);

            //count limit login
            i++;
            // The test is i > MaxLoop, so with MaxLoop 10 the loop stops after 11 passes, about 11
            // seconds.
            if (i > MaxLoop)
            {
                isDone = true;
            }
        }

        if (!string.IsNullOrEmpty(Social.localUser.userName))
        {
            string logString = "Authentication successful " + "Username: " + Social.localUser.userName + "\nUser ID: " + Social.localUser.id + "\nIsUnderage: " + Social.localUser.underage;
            Utils.Logger.LogDebug(logString);

            string socialId = Social.localUser.id;
            string accountName = Social.localUser.userName;
            // The first 5 characters of the Game Center id become the password, so the id must be
            // at least 5 characters long.
            string password = socialId.Substring(0, 5);

            Login(LoginSave.loginType.Apple, socialId, accountName, password, string.Empty, string.Empty);
        }
        else
        {
            Utils.Logger.LogDebug("Authentication false");

            // On failure the message is shown and the wait panel opened at the start is closed.
            MessageMgr.ShowMess(1119, 0.0f);

            UIManager.CloseWaitPanel();
        }
    }
}
