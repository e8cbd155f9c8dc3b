/*
 * Wraps HTTP calls to a game backend through BestHTTP: account creation, login, profile and
 * password changes, captcha images, game configuration and billing. Each public call builds a
 * payload, usually JSON from a DBUsersInput, and names the operation by the MD5 of a fixed string.
 * It then hands both to PostRequest, which encodes the body by EncrypType, signs it and parses the
 * reply into an OutputResult before calling back asynchronously. The user field is set only by a
 * successful UserLogin, and UserUpdateInfo and ChangePass answer -1 without a request until it is
 * set, so login must come first. GetUID derives a device id once and caches its hash in
 * PlayerPrefs.
 */
using System;
using UnityEngine;
using BestHTTP;
using System.Text;
using Utils;

namespace RendaLia
{
    public sealed class RendaLiaSrv
    {
        private static string MiServiceUrl;

        /// <summary>
        /// Rebuilt on every read from SystemConfig.Ins.MiBaseUrl with plain concatenation, so the
        /// base URL must already end with a slash; a base of "X/" yields "X/miloginsrv.aspx?v=1".
        /// </summary>
        private string AccountSrvUrl
        {
            get
            {
                return string.Format("{0}miloginsrv.aspx?v=1", SystemConfig.Ins.MiBaseUrl);
            }
        }


        private string GameSrvUrl
        {
            get
            {
                return string.Format("{0}migamesrv.aspx?v=1", SystemConfig.Ins.MiBaseUrl);
            }
        }

        private string BillingSrvUrl
        {
            get
            {
                return string.Format("{0}BillingSrv.aspx?v=1", SystemConfig.Ins.MiBaseUrl);
            }
        }


        /// <summary>
        /// Assigned only inside a successful UserLogin callback; UserUpdateInfo and ChangePass test
        /// it for null and read accountId and AccountType from it.
        /// </summary>
        public DBUsers user;

        /// <summary>
        /// Formats the Application.platform enum value by name, so an Android build sends
        /// "Android"; CreateAccount and UserLogin put this in the platform field.
        /// </summary>
        public static string Getplatform()
        {
            return string.Format("{0}", Application.platform);

        }
        /// <summary>
        /// Created by the constructor; UnitFistTime sends its ToString() as the payload, while
        /// UserLogin reads operatingSystem from ClientApp.Misrv.gameInfo instead of from this
        /// field.
        /// </summary>
        public GameInfo gameInfo;

        public RendaLiaSrv()
        {
            gameInfo = new GameInfo();
        }

       
        /// <summary>
        /// Sends a GET and forwards the response object unchanged, including a null one, so the
        /// callback must handle a missing response itself.
        /// </summary>
        private void GetRequest(string url, Action<HTTPResponse> callback)
        {
            HTTPRequest request;
            request = new HTTPRequest(new Uri(url));
            request.Callback = (originalRequest, response) => callback.Invoke(response);
            request.Send();
        }

        static Action<OutputResult> funcCACHE;

        /// <summary>
        /// All POSTs go through here: the operation name travels in the miType header, the
        /// EncrypType as its integer in encrypt, and AuthenKey's signature in authentype. The
        /// signature is taken over the unencoded Data, while the body carries the encoded form as
        /// ASCII bytes.
        /// </summary>
        private void PostRequest(string url, string FunctionName, string Data, EncrypType encryptype, Action<OutputResult> callback)
        {
            HTTPRequest request;
            request = new HTTPRequest(new Uri(url));
            request.SetHeader("Content-Type", "application/octet-stream;charset=utf-8");
            request.SetHeader("X-Requested-With", "RendaLiaRequest");
            request.AddHeader("Accept", "application/json,application/octet-stream");
            request.AddHeader("miType", FunctionName);
            request.AddHeader("encrypt", ((int)encryptype).ToString());
            request.AddHeader("authentype", AuthenKey(FunctionName, Data));
            request.MethodType = HTTPMethods.Post;
            // plaintext and json are sent as-is; base64 and crypto go through the MIUtils encoders
            // first. A value outside the four cases leaves RawData unset.
            switch(encryptype)
            {
                case EncrypType.plaintext:
                case EncrypType.json:
                    request.RawData = Encoding.ASCII.GetBytes(Data);
                    break;
                case EncrypType.base64:
                    request.RawData = Encoding.ASCII.GetBytes(MIUtils.Base64.Encode(Data));
                    break;
                case EncrypType.crypto:
                    request.RawData = Encoding.ASCII.GetBytes(MIUtils.crypto.Encode(Data));
                    break;
            }

            // The result starts as code -99 with "Json Error"; it stays that way when isJsonValid
            // returns empty, and when parsing throws, Desc is replaced by the exception text.
            // Either way the caller's callback is invoked with a result.
            request.Callback = (originalRequest, response) =>
            {
                OutputResult result = new OutputResult();
                result.Code = -99;
                result.Desc = "Json Error";
                try
                {
                    string json= response.isJsonValid();
                    if(!string.IsNullOrEmpty(json))
                    {
                        result = json.JsonParse<OutputResult>();
                    }
                }
                catch(Exception ex)
                {
                    Debug.Log(ex.ToString());
                    result.Desc = ex.ToString();
                }

                callback.Invoke(result);
            };
            request.Send();
        }

        /// <summary>
        /// MD5 of "FunctionName*Data-ClientKey"; for FunctionName "f", Data "d" and ClientKey "k"
        /// the hashed text is "f*d-k". Changing this format changes every authentype header.
        /// </summary>
        private string AuthenKey(string FunctionName, string Data)
        {
            return MIUtils.Md5.String(string.Format("{0}*{1}-{2}", FunctionName, Data, LocalConfig.Ins.ClientKey));
        }

        /// <summary>
        /// Returns the cached PlayerPrefs "uid" when present and non-empty; otherwise it derives a
        /// raw id, stores its MD5 under "uid" and returns that hash.
        /// </summary>
        public static string GetUID()
        {
            string uid = string.Empty;
            if (PlayerPrefs.HasKey("uid"))
            {
                uid = PlayerPrefs.GetString("uid");
            }
            if (string.IsNullOrEmpty(uid))
            {
                // The Android bridge works on Android only; elsewhere the device id is the id.
                string str_id = Application.platform == RuntimePlatform.Android ? string.Empty : UnityEngine.SystemInfo.deviceUniqueIdentifier;
                
                // On Android the id is empty here, so the JNI lookups run in order: android_id,
                // then the Wi-Fi MAC address, then deviceUniqueIdentifier as the last fallback.
                if (string.IsNullOrEmpty(str_id))
                {
                    AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                    AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                    AndroidJavaObject contentResolver = currentActivity.Call<AndroidJavaObject>("getContentResolver");
                    AndroidJavaClass secure = new AndroidJavaClass("android.provider.Settings$Secure");
                    str_id = secure.CallStatic<String>("getString", contentResolver, "android_id");
                    if (string.IsNullOrEmpty(str_id))
                    {
                        AndroidJavaObject wifiManager;
                        using (AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity"))
                        {
                            wifiManager = activity.Call<AndroidJavaObject>("getSystemService", "wifi"); // Call the method returning the WifiManager type
                        }
                        str_id = wifiManager.Call<AndroidJavaObject>("getConnectionInfo").Call<string>("getMacAddress"); // Call the method returning the String wich is the Mac Address
                    }
                    if (string.IsNullOrEmpty(str_id))
                    {
                        str_id = string.Format("{0}", UnityEngine.SystemInfo.deviceUniqueIdentifier);

                    }
                }
                // Only the MD5 of the raw id is kept and sent, so a device yields the same uid
                // across calls; clearing PlayerPrefs forces a new lookup.
                uid = MIUtils.Md5.String(str_id);
                Debug.LogWarning("UID str_id 3: " + str_id + ",UID: " + uid);
                PlayerPrefs.SetString("uid", uid);
            }
            return uid;
        }

        /// <summary>
        /// Posts gameInfo base64-encoded to the game service and, on code 1, records PlayerPrefs
        /// "unitedgame" = 1; any other result is ignored and there is no callback.
        /// </summary>
        public void UnitFistTime()
        {
            string strFunc = MIUtils.Md5.String("UnitFistTime");
            string Data = gameInfo.ToString();
            PostRequest(GameSrvUrl, strFunc, Data, EncrypType.base64, (reOut) =>
            {
                if (reOut.Code == 1)
                {
                    PlayerPrefs.SetInt("unitedgame", 1);
                }

            });

        }

        /// <summary>
        /// The integer values are what PostRequest sends in the encrypt header, so they must match
        /// what the server expects.
        /// </summary>
        public enum EncrypType
        {
            plaintext = 0,
            json = 1,
            base64 = 2,
            crypto = 3
        }

        /// <summary>
        /// Hashes the plain Password here before sending with crypto encoding; the callback
        /// receives the server code and, only on code 1, the long from GetDataLong, else 0.
        /// </summary>
        public void CreateAccount(long accountId, string UserName, string Password, string captcha, short AccountType, Action<int, long> createCallback)
        {
            string strFunc = MIUtils.Md5.String("CreateAccount");
            DBUsersInput UserInfo = new DBUsersInput
            {
                accountId = accountId,
                AccountName = UserName,
                AccountType = AccountType,
                Password = MIUtils.Md5.String(Password),
                PhoneKeyMd5 = RendaLiaSrv.GetUID(),
                captCha = captcha,
                platform = RendaLiaSrv.Getplatform(),
                CPID = LocalConfig.Ins.CPID
            };
            string Data = UserInfo.GetJson();
            PostRequest(AccountSrvUrl, strFunc, Data, EncrypType.crypto, (reOut) =>
           {
               long id = 0;
               if (reOut.Code == 1)
               {
                   id = reOut.GetDataLong;
               }
               createCallback(reOut.Code, id);
           });
        }

        /// <summary>
        /// Forwards Password unchanged into the md5Password parameter, with empty SocialId and
        /// captcha and AccountType 0.
        /// </summary>
        public void UserLogin(string UserName,string Password, Action<MiToken> loginBack)
        {
            UserLogin(string.Empty, UserName, 0, Password, string.Empty, loginBack);
        }

        /// <summary>
        /// Expects an already-hashed password. On code 1 it parses reOut.Data as DBUsersInput,
        /// copies id, token and AccountType into the MiToken and replaces this.user; otherwise it
        /// logs. loginBack always receives a token whose errorCode is the server code, or -99 on a
        /// parse failure.
        /// </summary>
        public void UserLogin(string SocialId, string UserName, short AccountType, string md5Password, string captchar, Action<MiToken> loginBack)
        {
            string strFunc = MIUtils.Md5.String("UserLogin");
            DBUsersInput UserInfo = new DBUsersInput
            {
                SocialId = SocialId,
                AccountName = UserName,
                AccountType = AccountType,
                Password = md5Password,
                PhoneKeyMd5 = RendaLiaSrv.GetUID(),
                platform = RendaLiaSrv.Getplatform(),
                CPID = LocalConfig.Ins.CPID,
                captCha = captchar,
                operatingSystem = ClientApp.Misrv.gameInfo.operatingSystem
            };
            string Data = UserInfo.GetJson();
            PostRequest(AccountSrvUrl, strFunc, Data, EncrypType.crypto, (reOut) =>
            {
                MiToken reToken = new MiToken();
                reToken.errorCode = reOut.Code;
                if (reOut.Code == 1)
                {
                    DBUsersInput user = reOut.Data.JsonParse<DBUsersInput>();
                    reToken.id = user.accountId;
                    reToken.token = user.token;
                    reToken.AccountType = user.AccountType;
                    this.user = new DBUsers(user);

                }
                else
                {
                    Utils.Logger.LogError(string.Format("ERROR: {0}, Desc:{1}", reOut.Code, reOut.Desc));
                }
                loginBack(reToken);

            });
        }

        /// <summary>
        /// A non-empty param wins over isSaveKey and is appended raw, so it must carry its own "?";
        /// isSaveKey alone adds "?k=" plus the device uid. A null response yields null. LoadImage
        /// resizes the 300x75 texture to the decoded image. Nothing runs when onFinished is null.
        /// </summary>
        public void loadCaptcha(Action<Texture2D> onFinished,bool isSaveKey = false, string param = "")
        {
            string url = SystemConfig.Ins.MiBaseUrl + "GenerateCaptcha.aspx";
            if (!string.IsNullOrEmpty(param))
            {
                url += param;
            }
            else if(isSaveKey)
            {
                url += "?k=" + RendaLiaSrv.GetUID();
            }
            HTTPRequest request;
            request = new HTTPRequest(new Uri(url));
            request.Callback = (originalRequest, response) =>
            {
                if (onFinished != null)
                {
                    Debug.Log("loadCaptcha Callback");
                    if (response == null)
                    {
                        onFinished(null);
                        return;
                    }
                    var img = new Texture2D(300, 75);
                    img.LoadImage(response.Data);
                    onFinished(img);
                }
            };
            request.Send();
        }

        /// <summary>
        /// Answers -1 without contacting the server when no login has set user; otherwise it sends
        /// the profile with the password hashed, and callback gets the server code.
        /// </summary>
        public void UserUpdateInfo(string FullName,string CMND,string Email,string Tel, short OTPType, string Passwrod, string captcha, Action<int> callback)
        {
            if (user == null)
            {
                if (callback != null)
                {
                    callback.Invoke(-1);
                }
                return;
            }
            string strFunc = MIUtils.Md5.String("UserUpdateInfo");
            DBUsersInput UserInfo = new DBUsersInput
            {
                accountId = user.accountId,
                FullName  = FullName,
                Password = MIUtils.Md5.String(Passwrod),
                CMND = CMND,
                Email = Email,
                Tel = Tel,
                OTPType = OTPType,
                captCha= captcha
            };
            string Data = UserInfo.GetJson();
            PostRequest(AccountSrvUrl, strFunc, Data, EncrypType.crypto, (reOut) =>
            {
                
                callback(reOut.Code);

            });
        }


        /// <summary>
        /// Needs a prior login, as UserUpdateInfo does. Both passwords are hashed here, SocialId
        /// comes from LoginSave, and the payload is serialized with MIUtils.JsonGet rather than
        /// GetJson.
        /// </summary>
        public void ChangePass(string oldPass, string newPasss, string captcha, Action<int> callback)
        {
            if (user == null)
            {
                if (callback != null)
                {
                    callback.Invoke(-1);
                }
                return;
            }
            string strFunc = MIUtils.Md5.String("UserUpdatePass");
            DBUsersInput UserInfo = new DBUsersInput
            {
                accountId = user.accountId,
                SocialId=LoginSave.SocialId,
                AccountType = user.AccountType,
                oldPass = MIUtils.Md5.String(oldPass),
                Password = MIUtils.Md5.String(newPasss),
                captCha = captcha,
                PhoneKeyMd5= RendaLiaSrv.GetUID()
            };
            string Data = MIUtils.JsonGet<DBUsersInput>(UserInfo);
            PostRequest(AccountSrvUrl, strFunc, Data, EncrypType.crypto, (reOut) =>
            {
                callback(reOut.Code);
            });
        }

        /// <summary>
        /// Sends only the CPID as plaintext; on any code other than 1 the callback gets a freshly
        /// constructed DBGameConfig instead of null.
        /// </summary>
        public void GetGameConfig(Action<DBGameConfig> callback)
        {
            string strFunc = MIUtils.Md5.String("GetGameConfig");
            string Data = LocalConfig.Ins.CPID.ToString();
            PostRequest(GameSrvUrl, strFunc, Data, EncrypType.plaintext, (reOut) =>
            {
                DBGameConfig gameConfig = new DBGameConfig();
                if (reOut.Code == 1)
                {
                    gameConfig = reOut.Data.JsonParse<DBGameConfig>();
                }
                callback(gameConfig);

            });
        }

        /// <summary>
        /// T needs a public parameterless constructor because Activator.CreateInstance builds the
        /// default result inside the response callback; on code 1 it is replaced by
        /// reOut.GetData&lt;T&gt;(), and the callback gets the code and that value.
        /// </summary>
        public void BillingRequest<T>(BillingInput inputdata, Action<int, T> callback)
        {
            string strFunc = MIUtils.Md5.String("billingrequest");
            string Data = inputdata.ToJson();
            PostRequest(BillingSrvUrl, strFunc, Data, EncrypType.crypto, (reOut) =>
            {
                T outnput = Activator.CreateInstance<T>();
                if (reOut.Code == 1)
                {
                    outnput = reOut.GetData<T>();
                }
                callback(reOut.Code, outnput);

            });
        }

      
    }
}
