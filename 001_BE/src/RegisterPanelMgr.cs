/*
 * Checks a registration form and passes it on for account creation. Awake wires the OK button to
 * CreateAccount. OnEnable clears the fields and loads a new captcha each time the panel is shown.
 * The result callback loads another captcha for one error code.
 */
using static RendaLia.MIUtils;
using UnityEngine;
using UnityEngine.UI;

public class RegisterPanelMgr : MonoBehaviour
{
    public Button OkButton;

    public InputField username;

    public InputField password;

    public InputField passwordverify;

    public CaptchaMgr captchaMgr;

    // Use this for initialization
    void Awake()
    {
        // Removes listeners added from code first, so CreateAccount is the only one this script
        // attaches.
        OkButton.onClick.RemoveAllListeners();
        OkButton.onClick.AddListener(CreateAccount);
    }

    public void CreateAccount()
    {
        // The checks run in order and stop at the first failure, showing one message id each; the
        // request goes out only when all four pass.
        if (!Validator.AccountIsValid(username.text, 6, 16))
        {
            MessageMgr.ShowMess(1110, 0f);
            return;
        }

        if (!Validator.PasswordIsValid(password.text, 6, 16))
        {
            MessageMgr.ShowMess(1111, 0f);
            return;
        }

        if (password.text != passwordverify.text)
        {
            MessageMgr.ShowMess(1112, 0f);
            return;
        }

        if (!Validator.CaptChaIsValid(captchaMgr.captcha, 4, 10))
        {
            MessageMgr.ShowMess(1113, 0f);
            return;
        }

        // OnCreateAccount is passed as the callback that receives the result code.
        BSingleton<LoginPanelMgr>.Instance.CreateAccount(username.text, password.text, captchaMgr.captcha, OnCreateAccount);
    }

    public void OnCreateAccount(int errcode)
    {
        // Only -202 loads a new captcha; any other code leaves the form unchanged.
        if (errcode == -202)
        {
            loadCaptCha();
        }
    }

    void OnEnable()
    {
        username.text = string.Empty;
        password.text = string.Empty;
        passwordverify.text = string.Empty;

        loadCaptCha();

        if (captchaMgr != null)
        {
            // The captcha manager gets loadCaptCha as its reload action, so its own reload goes
            // through the same call.
            captchaMgr.SetReload(loadCaptCha);
        }

        MessageMgr.ShowMess(string.Empty, 0f);
    }

    void loadCaptCha()
    {
        captchaMgr.LoadCaptCha(false, string.Empty);
    }
}
