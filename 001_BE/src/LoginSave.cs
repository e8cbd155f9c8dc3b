/*
 * Keeps the login state in PlayerPrefs and runs the two-stage login. ReLogin checks the saved
 * state and, if it is complete, calls Login with the saved or freshly obtained password. Login
 * hashes the password, asks ClientApp.Misrv.UserLogin for an account token, then either logs into
 * the game server through ClientApp.Ins.login or puts the credentials into the KBEngine app and
 * fires "reloginBaseapp". SocialId and AuthenName both depend on AccountType, so AccountType has
 * to be stored before they are read or written.
 */
using System;
using RendaLia;
using static RendaLia.MIUtils;
using UnityEngine;

/// <summary>
/// Login save.
/// </summary>
public sealed class LoginSave
{
    /// <summary>
    /// The name of the user.
    /// </summary>
    /// <value>The name of the user.</value>
    public static string UserName
    {
        get
        {
            return PlayerPrefs.GetString("login_userName", string.Empty);
        }

        set
        {
            PlayerPrefs.SetString("login_userName", value);
        }
    }

    /// <summary>
    /// The saved password, kept as the MD5 that the login sends, never as typed.
    /// </summary>
    /// <value>The saved password's MD5.</value>
    public static string Password
    {
        get
        {
            return PlayerPrefs.GetString("login_password", string.Empty);
        }

        set
        {
            PlayerPrefs.SetString("login_password", value);
        }
    }

    /// <summary>
    /// The type of the account.
    /// </summary>
    /// <value>The type of the account.</value>
    public static loginType AccountType
    {
        get
        {
            // Nothing saved reads as 0, which is the RendaLia account type.
            return (loginType)PlayerPrefs.GetInt("login_accountType", 0);
        }

        set
        {
            PlayerPrefs.SetInt("login_accountType", (int)value);
        }
    }

    /// <summary>
    /// The save pass.
    /// </summary>
    /// <value><c>true</c> if save pass; otherwise, <c>false</c>.</value>
    public static bool SavePass
    {
        get
        {
            // Any nonzero stored value reads as true.
            return PlayerPrefs.GetInt("login_savePass", 0) == 0 ? false : true;
        }

        set
        {
            PlayerPrefs.SetInt("login_savePass", value ? 1 : 0);
        }
    }

    /// <summary>
    /// The fb user identifier.
    /// </summary>
    /// <value>The fb user identifier.</value>
    public static string fb_userId
    {
        get
        {
            return PlayerPrefs.GetString("fb_userId", string.Empty);
        }

        set
        {
            PlayerPrefs.SetString("fb_userId", value);
        }
    }

    /// <summary>
    /// The gg user identifier.
    /// </summary>
    /// <value>The gg user identifier.</value>
    public static string gg_userId
    {
        get
        {
            return PlayerPrefs.GetString("gg_userId", string.Empty);
        }

        set
        {
            PlayerPrefs.SetString("gg_userId", value);
        }
    }

    /// <summary>
    /// The ios user identifier.
    /// </summary>
    /// <value>The ios user identifier.</value>
    public static string ios_userId
    {
        get
        {
            return PlayerPrefs.GetString("ios_userId", string.Empty);
        }

        set
        {
            PlayerPrefs.SetString("ios_userId", value);
        }
    }

    /// <summary>
    /// Each social account type keeps its own id under a separate key; this property reads or
    /// writes the one chosen by the current AccountType, and for RendaLia the getter returns empty
    /// and the setter does nothing.
    /// </summary>
    public static string SocialId
    {
        get
        {
            switch (AccountType)
            {
                case loginType.RendaLia:
                    return string.Empty;
                case loginType.Apple:
                    return ios_userId;
                case loginType.Facebook:
                    return fb_userId;
                case loginType.Google:
                    return gg_userId;
                default:
                    return string.Empty;
            }
        }
        set
        {
            switch (AccountType)
            {
                case loginType.RendaLia:
                    break;
                case loginType.Apple:
                    ios_userId = value;
                    break;
                case loginType.Facebook:
                    fb_userId = value;
                    break;
                case loginType.Google:
                    gg_userId = value;
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Server-side login name: RendaLia uses the user name as is, social types add a prefix and
    /// CPID, e.g. with CPID 7 and user name abc a Google account gives "gg7abc".
    /// </summary>
    public static string AuthenName
    {
        get
        {
            switch (AccountType)
            {
                case loginType.RendaLia:
                    return UserName;
                case loginType.Facebook:
                    return string.Format("fb{0}{1}", LocalConfig.Ins.CPID, UserName);
                case loginType.Google:
                    return string.Format("gg{0}{1}", LocalConfig.Ins.CPID, UserName);
                case loginType.Apple:
                    return string.Format("ios{0}{1}", LocalConfig.Ins.CPID, UserName);
                default:
                    return UserName;
            }
        }
    }

    /// <summary>
    /// Same as ReLogin, but the result goes to the KBEngine base-app relogin instead of
    /// ClientApp.Ins.login.
    /// </summary>
    public static void ReloginBase(Action<int> callback)
    {
        ReLogin(callback, true);
    }

    /// <summary>
    /// Every early return below skips the callback, so callers get no answer when saved data is
    /// incomplete.
    /// </summary>
    public static void ReLogin(Action<int> callback, bool reloginBase = false)
    {
        Utils.Logger.LogDebug(AccountType, SocialId, UserName);

        if (string.IsNullOrEmpty(UserName))
        {
            return;
        }

        if (AccountType == loginType.RendaLia)
        {
            // A RendaLia relogin also needs the save-password flag.
            if (string.IsNullOrEmpty(Password) || !SavePass)
            {
                return;
            }
        }

        if (AccountType != loginType.RendaLia
            && string.IsNullOrEmpty(SocialId))
        {
            return;
        }

        // Every account type needs a saved password, including Facebook, whose password is then
        // replaced by the one the SDK returns.
        if (string.IsNullOrEmpty(Password))
        {
            return;
        }

        switch (AccountType)
        {
            case loginType.Facebook:
                // Facebook logs in through the SDK again, and the id and account name it returns
                // overwrite the saved ones before logging in.
                FacebookLogin.Instance.Login((fbId, accountname, pass, passverify) =>
                {
                    if (!string.IsNullOrEmpty(fbId))
                    {
                        SocialId = fbId;
                        UserName = accountname;
                        Login(pass, passverify, string.Empty, callback, reloginBase);
                    }
                });
                break;

            case loginType.Google:
            case loginType.Apple:
                // Google and Apple reuse the saved password; it is the 32-character MD5, so Login
                // sends it without hashing again.
                Login(Password, string.Empty, string.Empty, callback, reloginBase);
                break;

            default:
                if (SavePass)
                {
                    Login(Password, string.Empty, string.Empty, callback, reloginBase);
                }
                break;
        }
    }

    public static void Login(string strpass, string passVerify, string captcha, Action<int> callback, bool reloginBase = false)
    {
        Utils.Logger.LogDebug(AccountType, SocialId, UserName, captcha);

        // The saved password (a relogin, or the Login page's refilled field) is already the MD5, 32
        // characters long; one saved as typed by an earlier version is shorter and is hashed here.
        string md5 = strpass == LoginSave.Password && strpass.Length == 32 ? strpass : Md5.String(strpass);

        // Second stage, run with the token's account name and password; inside this lambda
        // Password is the parameter, not the saved property.
        Action<string, string> accLogin = new Action<string, string>((mi_acc, Password) =>
        {
            if (!reloginBase)
            {
                ClientApp.Ins.login(mi_acc, Password, (int errorCode) =>
                {
                    // The callback runs only for code 0, which is passed on as 1, the success code
                    // that callers check for; the password is saved only then.
                    if (errorCode == 0)
                    {
                        if (SavePass)
                        {
                            LoginSave.Password = md5;
                        }
                        else
                        {
                            LoginSave.Password = string.Empty;
                        }

                        callback(1);
                    }
                });
            }
            else
            {
                // The base-app relogin path stores the credentials in the KBEngine app and never
                // calls the callback.
                KBEngine.KBEngineApp.app.username = mi_acc;
                KBEngine.KBEngineApp.app.password = Password;

                KBEngine.Event.fireIn("reloginBaseapp");
            }
        });
        // First stage: the account type is sent as a short, using the enum's number.
        ClientApp.Misrv.UserLogin(SocialId, AuthenName, (short)AccountType, md5, captcha, (token) =>
        {
            Utils.Logger.LogDebug(string.Format("acc: {0}, ", token.AccountName) + "errorCode: " + token.errorCode);

            // Token code 1 is success; when no verify password was given, the password in the
            // token is used for the second stage.
            if (token.errorCode == 1)
            {
                if (string.IsNullOrEmpty(passVerify))
                {
                    passVerify = token.Password;
                }

                accLogin(token.AccountName, passVerify);
            }
            else
            {
                // Any other code goes to the callback unchanged.
                callback(token.errorCode);
            }
        });
    }

    /// <summary>
    /// These numbers are stored in PlayerPrefs and sent to the server, so renumbering them changes
    /// how saved and sent values are read.
    /// </summary>
    public enum loginType
    {
        /// <summary>
        /// RendaLia
        /// </summary>
        RendaLia = 0,
        /// <summary>
        /// Facebook
        /// </summary>
        Facebook = 1,
        /// <summary>
        /// Google
        /// </summary>
        Google = 2,
        /// <summary>
        /// Apple
        /// </summary>
        Apple = 3,
    }
}
