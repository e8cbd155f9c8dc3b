/*
 * Boots the Unity client, then handles the account lifecycle over KBEngine. Start chains
 * asynchronous steps through callbacks: network check, SystemConfig, an optional loading
 * background, maintenance and new-version gates, asset and game-data init, downloads and the game
 * config. After that, initBase starts the engine and loads the Login scene. Loading progress is
 * pushed into LoadingPanel along the way. Login, character creation, entering the game, kicks and
 * reconnects arrive as engine events bound by method name in installEvents and end in the MainMenu
 * scene or back at Login. Shared flags such as IsLogin, disconnnect and currentScence decide which
 * popups later events show.
 */
using KBEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Event = KBEngine.Event;

public class ClientApp : KBEMain
{
    /// <summary>
    /// Set in Start, together with Misrv; both stay null until Start has run.
    /// </summary>
    public static ClientApp Ins;
    [HideInInspector]
    public KBEngine.Account account;
    [HideInInspector]
    public string language = "vn";
    [HideInInspector]
    public string currentScence = string.Empty;
    /// <summary>
    /// Set true on entering the game or on a successful base relogin, and cleared by BackToLogin;
    /// the login timeout and onDisableConnect read it.
    /// </summary>
    [HideInInspector]
    public bool IsLogin;
    [HideInInspector]
    public bool isInit;
    [HideInInspector]
    public System.Action<int> LoginCallBack;
    [HideInInspector]
    public Sprite avatarSpite = null;
    [HideInInspector]
    public Sprite onlineBgLoading;
    public static RendaLia.RendaLiaSrv Misrv;
    public static AvatarProxy thePlayer;
    public static RendaLia.DBGameConfig gameConfig;
    private bool bTryToInit;
    private bool LoadingConfig = true;
    /// <summary>
    /// Names of scenes with a load in flight, so ChangeScene ignores a second request for the same
    /// scene until the first completes.
    /// </summary>
    private List<string> scenceLoadings = new List<string>();
    /// <summary>
    /// Icon picked on the create-character panel, held from a successful create result until
    /// onEnterGameSuccessfully applies it; 0 means none.
    /// </summary>
    private uint AvatarIconCreate;
    /// <summary>
    /// Id of the login timeout timer, reset to 0 when a login handler cancels it.
    /// </summary>
    private uint LoginTimeId;
    private string preScence;
    /// <summary>
    /// Set when the connection drops while logged in or a base relogin fails, cleared by a
    /// successful relogin, and checked when the app resumes.
    /// </summary>
    private bool disconnnect;

    public static class ScenceName
    {
        public static readonly string Login = "Login";
        public static readonly string MainMenu = "MainMenu";
    }

    void Start()
    {
        Misrv = new RendaLia.RendaLiaSrv();
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Application.runInBackground = true;
        print("clientapp::start()");
        ClientApp.Ins = this;
        installEvents();
        // Drives both timer heaps every 0.02 seconds after a one-second delay; every TimerHeap
        // callback in this class, including Invoke and the login timeout, fires from here.
        InvokeRepeating("Tick", 1f, 0.02f);
        //Start config
        language = PlayerPrefs.GetString("lang", "vn");
        DefaultLanguageData.Init(language);
        TryToInit();
    }
    void Tick()
    {
        Utils.TimerHeap.Tick();
        Utils.FrameTimerHeap.Tick();
    }

    void initBase()
    {
        // Guards against a second engine init, so repeated calls after the first do nothing.
        if (isInit)
        {
            return;
        }

        initKBEngine();
        isInit = true;
        StartCoroutine(ChangeScene(ScenceName.Login));
    }
    public override void installEvents()
    {
        Event.registerOut(EventName.UI.Base.onKicked, this, "onKicked");
        Event.registerOut(EventName.UI.Base.onDisableConnect, this, "onDisableConnect");
        Event.registerOut(EventName.UI.Base.onConnectStatus, this, "onConnectStatus");
        Event.registerOut(EventName.UI.Base.onLoginSuccessfully, this, "onLoginSuccessfully");
        Event.registerOut(EventName.UI.Base.onLoginFailed, this, "onLoginFailed");
        Event.registerOut(EventName.UI.Base.onVersionNotMatch, this, "onVersionNotMatch");
        Event.registerOut(EventName.UI.Base.onScriptVersionNotMatch, this, "onScriptVersionNotMatch");
        Event.registerOut(EventName.UI.Base.onLoginBaseapp, this, "onLoginBaseapp");
        Event.registerOut(EventName.UI.Base.onLoginBaseappFailed, this, "onLoginBaseappFailed");
        Event.registerOut(EventName.UI.Base.onReloginBaseappSuccessfully, this, "onReloginBaseappSuccessfully");
        Event.registerOut(EventName.UI.Base.onReloginBaseappFailed, this, "onReloginBaseappFailed");
        Event.registerOut(EventName.UI.Base.Loginapp_importClientMessages, this, "Loginapp_importClientMessages");
        Event.registerOut(EventName.UI.Base.Baseapp_importClientMessages, this, "Baseapp_importClientMessages");
        Event.registerOut(EventName.UI.Base.Baseapp_importClientEntityDef, this, "Baseapp_importClientEntityDef");
        Event.registerOut(EventName.UI.Base.onCreateAvatarResult, this, "onCreateAvatarResult");
        Event.registerOut(EventName.UI.Base.onEnterGameSuccessfully, this, "onEnterGameSuccessfully");
        Event.registerOut(EventName.Avatar.Propety.setProfileAvatar, this, "OnProfileAvatar");
    }
    #region LoadConfig

    /// <summary>
    /// Adds a share of the bar, scaling fper by Total percent: AddProgress(0.3f, 10f) adds 0.3 × 10
    /// / 100 = 0.03.
    /// </summary>
    void AddProgress(float fper, float Total)
    {
        if (LoadingPanel.Instance != null)
        {
            LoadingPanel.Instance.AddProgress(fper * Total / 100f);
        }
    }

    /// <summary>
    /// Maps progress so that 0.9 already fills the bar: 0.45 becomes 0.5, and anything from 0.9 up
    /// becomes 1.
    /// </summary>
    void UpdateProgress(float progress, bool force = false)
    {
        if (LoadingPanel.Instance != null)
        {
            LoadingPanel.Instance.UpdateProgress(Mathf.Clamp01(progress / 0.9f), force);
        }

    }

    #endregion
    /// <summary>
    /// Queues the action on TimerHeap with zero delay, so it runs on the next Tick rather than
    /// inside the caller's callback; OnGameDataComplete uses it to start initBase.
    /// </summary>
    public static void Invoke(Action action)
    {
        Utils.TimerHeap.AddTimer(0, 0, action);
    }
    #region INIT LOAD NEW
    /// <summary>
    /// Also serves as the retry action of the network and config error dialogs, so each retry
    /// restarts the whole StartInit coroutine.
    /// </summary>
    public void TryToInit()
    {
        StartCoroutine(StartInit());
    }

    public IEnumerator StartInit()
    {
        // Polls once a second until the loading panel exists, since every later step writes to it.
        while (LoadingPanel.Instance == null)
        {
            yield return new WaitForSeconds(1f);
        }

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            LoadingPanel.Instance.ShowErrorDesc(DefaultLanguageData.GetContent(10), DefaultLanguageData.GetContent(15), TryToInit);
            yield break;
        }

        // A failure to read the device id is only logged and does not stop startup.
        try
        {
            string uid = RendaLia.RendaLiaSrv.GetUID();
            Utils.Logger.Info("Device id: " + uid, true);
        }
        catch (Exception ex)
        {
            Utils.Logger.Critical(ex, true);
        }

        Dbg.debugLevel = DEBUGLEVEL.DEBUG;
        Utils.Logger.CurrentLogLevels = Utils.Logger.LogLevel.INFO | Utils.Logger.LogLevel.WARNING | Utils.Logger.LogLevel.ERROR | Utils.Logger.LogLevel.EXCEPT | Utils.Logger.LogLevel.CRITICAL;

        LoadingPanel.Instance.SetActive(true);
        UpdateProgress(0.01f, true);

        SystemConfig.Init(result =>
        {
            AddProgress(0.3f, 10f);

            if (result)
            {
                // The socket base is replaced only when the config gives a non-empty domain.
                if (!string.IsNullOrEmpty(SystemConfig.Ins.baseDomain))
                {
                    TCPSocket.SetIPBase(SystemConfig.Ins.baseDomain);
                }

                // ip and port are the inherited engine fields; they are set here so they are in
                // place before initBase calls initKBEngine at the end of the chain.
                ip = SystemConfig.Ins.GameIP;
                port = SystemConfig.Ins.GamePort;
                // The timestamp query, formatted to the second, makes the URL differ between
                // requests; the path uses the platform name and realCPID.
                string bgUrl = string.Format("{0}bgloading/{1}/{2}.jpg?t={3}", SystemConfig.Ins.ResourceUrl, AssetBundles.Utility.GetPlatformName(), LocalConfig.Ins.realCPID, DateTime.Now.ToString("yyyyMMddHHmmss"));
                // Startup continues whether or not the background loads; the panel background is
                // replaced only by a loaded, non-null texture.
                RendaLia.MIUtils.DowndLoadTexture2D(bgUrl, (loaded, texture) =>
                {
                    Utils.Logger.LogDebug("DowndLoadTexture2D", bgUrl, loaded);
                    if (loaded && texture != null)
                    {
                        onlineBgLoading = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                        LoadingPanel.Instance.SetBackGround(onlineBgLoading);
                    }

                    AddProgress(0.7f, 10f);
                    OnSystemConfigInited();
                });
            }
            else
            {
                // When the config fails, the dialog offers a retry through TryToInit.
                LoadingPanel.Instance.ShowErrorDesc(DefaultLanguageData.GetContent(12), DefaultLanguageData.GetContent(15), TryToInit);
            }
        });
    }

    public void ChangeLang(string lang)
    {
        // Null or empty input is ignored; the preference is saved and ChangeLanguage fired only
        // when SetLanguage reports success.
        if (!string.IsNullOrEmpty(lang))
        {
            GameData.LanguageData.SetLanguage(lang, result =>
            {
                if (result)
                {
                    PlayerPrefs.SetString("lang", lang);
                    Event.fireOut(EventName.UI.UIUpdate.ChangeLanguage);
                }
            });
        }
    }


    void OnSystemConfigInited()
    {
        // Maintenance ends startup, because the only dialog action quits the application.
        if (SystemConfig.Ins.Maintenance)
        {
            LoadingPanel.Instance.ShowErrorDesc(DefaultLanguageData.GetContent(11), DefaultLanguageData.GetContent(16), Application.Quit);
        }
        else
        {
            AddProgress(0.3f, 10f);
            Utils.Logger.LogInfo("Application.version: ", Application.version);
            // A newer version also stops startup. The dialog opens the store URL on Android or
            // iPhone and does nothing on other platforms, where Url stays empty.
            if (SystemConfig.Ins.isNewVersion)
            {
                string Url = string.Empty;
                if (Application.platform == RuntimePlatform.Android)
                {
                    Url = SystemConfig.Ins.androidUrl;
                }
                else if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    Url = SystemConfig.Ins.iosUrl;
                }
                LoadingPanel.Instance.ShowErrorDesc(DefaultLanguageData.GetContent(13), DefaultLanguageData.GetContent(14), () =>
                {
                    if (!string.IsNullOrEmpty(Url))
                    {
                        Application.OpenURL(Url);
                    }
                });
                return;
            }

            // Game-data init starts only after asset init finishes. Its progress adds done/total
            // of 30 percent, so 5 of 10 done adds 0.15.
            StartCoroutine(LoadAssets.Instance.DoInit(() =>
            {
                GameData.LanguageData.Language = language;
                GameData.GameDataControler.Init((int done, int total) =>
                {
                    AddProgress((float)done / total, 30f);
                }, OnGameDataComplete);
            }));
            Misrv.UnitFistTime();
        }
    }

    /// <summary>
    /// Starts the download step. On failure the dialog retries this method itself; on success the
    /// game config is fetched, the last 0.1 of progress is added and initBase is deferred through
    /// Invoke.
    /// </summary>
    void OnGameDataComplete()
    {
        LoadingPanel.Instance.ShowDesc(GameData.LanguageData.GetContent(2001));
        GameData.DownLoadControler.Ins.Init(
            (dresult, ErrorDesc) =>
            {
                if (dresult)
                {
                    Misrv.GetGameConfig(config =>
                    {
                        gameConfig = config;
                        AddProgress(1f, 10f);
                        LoadingConfig = false;
                        Invoke(initBase);
                    });
                }
                else
                {
                    LoadingPanel.Instance.ShowErrorDesc(GameData.LanguageData.GetContent(1102),
                        DefaultLanguageData.GetContent(15), OnGameDataComplete);
                }
            },         //Callen khi dowlon xong
            (fper) =>
            {
                AddProgress(fper, 50f);
            });
        // These run once DownLoadControler.Init returns, not from its result callback.
        UnitAppsFlyer();
        if (LocalConfig.Ins.preloadAssetBundle != null && LocalConfig.Ins.preloadAssetBundle.Count > 0)
        {
            foreach (var assetbundle in LocalConfig.Ins.preloadAssetBundle)
            {
                LoadAssets.Instance.PreDownload(LocalConfig.Ins.preloadAssetBundle.ToArray(),
                    (result) =>
                    {
                    },
                    (type, per) =>
                    {
                    });
            }
        }
    }

    void UnitAppsFlyer()
    {
        // The component is added only when the config carries a non-empty dev key.
        if (!string.IsNullOrEmpty(SystemConfig.Ins.AppSflyerDevKey))
        {
            gameObject.AddComponent<AppsFlyerInit>();
        }
    }
    #endregion

    /// <summary>
    /// Logout is fired into the engine and IsLogin cleared only if the Login scene loads; a failed
    /// load leaves both unchanged.
    /// </summary>
    public void BackToLogin()
    {
        StartCoroutine(ChangeScene(ScenceName.Login, result =>
        {
            if (result)
            {
                Event.fireIn(EventName.Avatar.Logout);
                IsLogin = false;
            }
        }));
    }
    public void err(String s)
    {
        Utils.Logger.Error(s, true);
    }
    public void info(String s)
    {
        Utils.Logger.Info(s, true);
    }

    /// <summary>
    /// Shows the wait panel and arms a 30000 timeout. If neither login handler cancels the timer
    /// and IsLogin is still false when it fires, the panel closes and message 102003 shows.
    /// </summary>
    public void login(string stringAccount, string stringPasswd, System.Action<int> loginSuccess)
    {
        LoginCallBack = loginSuccess;
        UIManager.ShowWaitPanel();
        info("connect to server...()");
        // The request goes into the engine as an event; results come back through the handlers
        // registered in installEvents.
        Event.fireIn("login", stringAccount, stringPasswd, RendaLia.GameInfo.GetInfo());
        LoginTimeId = Utils.TimerHeap.AddTimer(30000, 0, () =>
        {
            if (!IsLogin)
            {
                UIManager.CloseWaitPanel();
                MessageMgr.ShowMess(102003);
            }
        });
    }
    public void ChangeProfileAvatar(uint iconID)
    {
        CallToServer("ChangeProfileAvatarReq", iconID);
    }

    public void CallToServer(string functionName, params object[] args)
    {
        // Each server call travels as a BaseCall event carrying the method name and its argument
        // array.
        Event.fireIn(EventName.Avatar.BaseCall, functionName, args);
    }

    public void OpenURL(string url)
    {
        // The WebView panel is made visible before the URL is loaded into it.
        UIManager.Instance.SetPanelVisible("WebView", true, true, null);
        CardWebView.Instance.LoadUrl(url);
    }

    #region EVENT
    /// <summary>
    /// Cancels the login timeout. An account with avatardbid of 0 or below is sent to the
    /// CreateCharacter page; otherwise nothing more happens here.
    /// </summary>
    public void onLoginSuccessfully(KBEngine.Account accountEntity)
    {
        Utils.TimerHeap.DelTimer(LoginTimeId);
        LoginTimeId = 0;
        info("login is successfully!()");

        account = accountEntity;
        if (accountEntity.avatardbid <= 0)
        {
            UIManager.Instance.ShowPage("CreateCharacter");
        }
    }
    public void CreateCharacter(string character, uint iconId)
    {
        Utils.Logger.LogDebug(character, iconId, LocalConfig.Ins.CPID);
        UIManager.ShowWaitPanel();
        // CPID is sent as a string alongside the name and icon; the result comes back in
        // onCreateAvatarResult.
        Event.fireIn(EventName.Account.CreateCharacter, character, iconId, LocalConfig.Ins.CPID.ToString());
    }

    public void onEnterGameSuccessfully(AvatarProxy avatarEntity)
    {
        thePlayer = avatarEntity;
        Debug.LogWarningFormat("Avar onentergamesucess {0}  {1}  {2} {3} {4}", thePlayer.id, thePlayer.playerId, thePlayer.name, thePlayer.gold, thePlayer.cash);
        // Reports success to the caller of login as 0.
        if (LoginCallBack != null)
        {
            LoginCallBack(0);
        }

        // A picked icon that differs from the server's is sent to the server and then cleared, so
        // it applies once: picked 3 with avatarIcon 1 sends 3 and skips the local sprite load.
        // Otherwise the current icon's sprite is loaded directly.
        if (AvatarIconCreate > 0 && AvatarIconCreate != thePlayer.avatarIcon)
        {
            ChangeProfileAvatar(AvatarIconCreate);
            AvatarIconCreate = 0;
        }
        else
        {
            OnProfileAvatar(thePlayer.avatarIcon);
        }

        StartCoroutine(ChangeScene(ScenceName.MainMenu));
        ObraNor.RouletteMgr.Instance.GetEventRouletteSpinBagReq(0);
        // Cancels the login timeout if an id is still held.
        if (LoginTimeId > 0)
        {
            Utils.TimerHeap.DelTimer(LoginTimeId);
        }
        IsLogin = true;
    }

    /// <summary>
    /// A nonzero retcode is shown through the createavatar message. Zero only records the selected
    /// icon, which onEnterGameSuccessfully applies.
    /// </summary>
    public void onCreateAvatarResult(UInt16 retcode)
    {
        UIManager.CloseWaitPanel();
        if (retcode != 0)
        {
            err("Error creating avatar, errcode=" + retcode);

            MessageMgr.ShowMess("createavatar", retcode);
        }
        else
        {
            if (CreateCharacterPanelMgr.Instance != null && CreateCharacterPanelMgr.Instance.SelectedIcon > 0)
            {
                AvatarIconCreate = CreateCharacterPanelMgr.Instance.SelectedIcon;
            }
        }
    }

    /// <summary>
    /// Also bound to the setProfileAvatar event. A null sprite falls back to the ava0 resource, and
    /// ChangeAvatar is fired in both cases.
    /// </summary>
    public void OnProfileAvatar(int icon)
    {
        LoadAssets.Instance.LoadSprite(GameData.AvatarIcon.Get(icon, 0),
            sp =>
            {
                if (sp != null)
                {
                    avatarSpite = sp;
                }
                else
                {
                    avatarSpite = Resources.Load<Sprite>("ava0");
                }
                Event.fireOut(EventName.UI.UIUpdate.ChangeAvatar);
            });
    }

    /// <summary>
    /// currentScence is updated before the duplicate check, so an ignored repeat request still sets
    /// it.
    /// </summary>
    public IEnumerator ChangeScene(string sceneName, System.Action<bool> finished = null, System.Action<int, float> progress = null)
    {
        preScence = sceneName;
        currentScence = sceneName;

        if (scenceLoadings.Contains(sceneName))
            yield break;
        scenceLoadings.Add(sceneName);
        // Without a caller progress callback, the Loading page and its description are shown and
        // progress feeds LoadingPanel.
        if (progress == null)
        {
            UIManager.Instance.ShowPage("Loading");
            LoadingPanel.Instance.ShowDesc(GameData.NameDescData.GetLoadingDesc(sceneName));
        }

        // Maps load stages onto one bar: type 0 fills 0.8 × pro, type 1 adds 0.2 × pro on top of
        // 0.8, type 3 uses pro, and other types stay at 0.8. Each value is divided by 0.9 and
        // clamped, then UpdateProgress divides by 0.9 again. For example, type 0 with pro 0.5
        // gives 0.4 / 0.9 ≈ 0.444, shown as about 0.49.
        Action<int, float> actionProgress = (type, pro) =>
        {
            if (progress != null)
            {
                progress(type, pro);
            }
            else if (type == 3)
            {
                UpdateProgress(Mathf.Clamp01(pro / 0.9f));
            }
            else
            {
                float precent = type == 0 ? 0.8f * pro : 0.8f;
                float loading = type == 1 ? 0.2f * pro : 0;
                UpdateProgress(Mathf.Clamp01((precent + loading) / 0.9f));
            }
        };


        // Waits for the load; the completion callback reports the result first, then frees the
        // scene name for later requests.
        yield return StartCoroutine(LoadAssets.Instance.LoadSceneAsyn(sceneName, false, result =>
        {
            if (finished != null)
            {
                finished(result);
            }
            scenceLoadings.Remove(sceneName);
            if (!result)
            {
                currentScence = preScence;
            }
        }, actionProgress));
    }
    #endregion

    public void onConnectStatus(bool success)
    {
        // A failed connection closes the wait panel and shows message 1104; the login timeout is
        // not cancelled here.
        if (!success)
        {
            UIManager.CloseWaitPanel();
            err("connect(" + KBEngine.KBEngineApp.app.getInitArgs().ip + ":" + KBEngine.KBEngineApp.app.getInitArgs().port + ") is error! ()");
            MessageMgr.ShowMess(1104);
        }
        else
        {
            info("connect successfully, please wait...()");
        }
    }

    public void onLoginFailed(UInt16 failedcode)
    {
        Utils.TimerHeap.DelTimer(LoginTimeId);
        LoginTimeId = 0;
        UIManager.CloseWaitPanel();
        MessageMgr.ShowMess("servererror", failedcode);
        // For code 20, the server's extra data is decoded as ASCII and added to the log line.
        if (failedcode == 20)
        {
            err("login is failed(), err=" + KBEngine.KBEngineApp.app.serverErr(failedcode) + ", " + System.Text.Encoding.ASCII.GetString(KBEngine.KBEngineApp.app.serverdatas()));
        }
        else
        {
            err("login is failed(), err=" + KBEngine.KBEngineApp.app.serverErr(failedcode));
        }

        // The caller of login receives the raw failure code.
        if (LoginCallBack != null)
        {
            LoginCallBack(failedcode);
        }
    }

    public void onVersionNotMatch(string verInfo, string serVerInfo)
    {
        err("onVersionNotMatch:" + verInfo + ", " + serVerInfo);
    }

    public void onScriptVersionNotMatch(string verInfo, string serVerInfo)
    {
        err("onScriptVersionNotMatch:" + verInfo + ", " + serVerInfo);
    }

    public void onLoginBaseappFailed(UInt16 failedcode)
    {
        err("loginBaseapp is failed(), err=" + KBEngine.KBEngineApp.app.serverErr(failedcode));
        // Hands off to LoginSave.ReloginBase; its callback closes the wait panel whatever code it
        // returns.
        LoginSave.ReloginBase(errorcode =>
        {
            UIManager.CloseWaitPanel();
        });
    }

    public void onLoginBaseapp()
    {
        info("connect to loginBaseapp, please wait...()");
    }

    public void onReloginBaseappSuccessfully()
    {
        info("connect to onReloginBaseappSuccessfully");
        disconnnect = false;
        IsLogin = true;
    }

    public void onReloginBaseappFailed(UInt16 failedcode)
    {
        err("onReloginBaseappFailed, reason=" + KBEngine.KBEngineApp.app.serverErr(failedcode));
        // Marks the link as down so that resuming the app also shows the error popup, then offers
        // a return to Login.
        disconnnect = true;
        OnLoginBaseError();
    }

    public void onKicked(UInt16 failedcode)
    {
        err("kick, disconnect!, reason=" + KBEngine.KBEngineApp.app.serverErr(failedcode));
        // On the Login scene a kick is only logged.
        if (currentScence != ScenceName.Login)
        {
            MessageMgr.ShowPopup(GameData.LanguageData.FixMessID.ThongBaoId, 2009, null, MessageMgr.MsgType.Ok, new UnityEngine.Events.UnityAction<int>((ok) =>
            {
                BackToLogin();
            }));
        }

    }

    public void Loginapp_importClientMessages()
    {
        info("Loginapp_importClientMessages ...");
    }

    public void Baseapp_importClientMessages()
    {
        info("Baseapp_importClientMessages ...");
    }

    public void Baseapp_importClientEntityDef()
    {
        info("importClientEntityDef ...");
    }

    public void onDisableConnect()
    {
        // Outside Login, a popup offers the way back. The flag is set only when logged in, and
        // OnApplicationPause reacts to it.
        if (currentScence != ScenceName.Login)
        {
            ReLoginBase();
        }
        if (IsLogin)
        {
            disconnnect = true;
        }
        err("onDisableConnect");
    }

    void ReLoginBase()
    {
        MessageMgr.ShowPopup(GameData.LanguageData.FixMessID.ThongBaoId, 2015, null, MessageMgr.MsgType.Ok, new UnityEngine.Events.UnityAction<int>((ok) =>
        {
            BackToLogin();
        }));
    }

    void OnLoginBaseError()
    {
        MessageMgr.ShowPopup(GameData.LanguageData.FixMessID.ThongBaoId, 2013, null, MessageMgr.MsgType.Ok, new UnityEngine.Events.UnityAction<int>((ok) =>
      {
          BackToLogin();
      }));
    }


    void Update()
    {
    }
    void OnApplicationPause(bool pauseStatus)
    {
        // pauseStatus false means the app has resumed; a known drop or missing network then shows
        // the popup leading back to Login.
        if (!pauseStatus)
        {
            if (disconnnect || Application.internetReachability == NetworkReachability.NotReachable)
            {
                OnLoginBaseError();
            }
        }
    }
}
