/*
 * Works out where the client fetches its settings from and holds them once loaded. LocalConfig is
 * a Unity asset with the startup config address and asset bundle options; it also builds the
 * config URL and a platform-tagged CPID. SystemConfig.Init downloads the per-client config into
 * the shared instance, then the common config it points to into SysCom. Only after both downloads
 * do the address, port and resource properties have values to return. Android and iOS variants of
 * addresses are preferred where they are set.
 */
using RendaLia;
using System;
using System.Collections.Generic;
using UnityEngine;

public class LocalConfig : ScriptableObject {
    [SerializeField]
    public string configUrl = "http://cfg.config-host.example/";

    [SerializeField]
    public bool useAssetBunlde = true;

    [SerializeField]
    public string XMLDATA_FOLDER = "xml/";

    [SerializeField]
    public string GameDataAssetBunleName = "gamedataxml";

    [SerializeField]
    public int realCPID = 20001;

    [SerializeField]
    public string ClientKey = "YOUR_CLIENT_KEY";

    [SerializeField]
    public List<string> preloadAssetBundle;

    static LocalConfig _ins;

    /// <summary>
    /// Uses realCPID, or the logged-in user's CPID with its last two digits dropped, then appends a
    /// two-digit platform code; unlisted platforms get 00. For example, realCPID 20001 on Android
    /// with no user gives 2000101.
    /// </summary>
    public int CPID {
        get {
            string real = realCPID.ToString();
            if (ClientApp.Misrv != null && ClientApp.Misrv.user != null) {
                real = ClientApp.Misrv.user.CPID.ToString();
                real = real.Substring(0, real.Length - 2);
            }

            string platform = "00";
            switch (Application.platform) {
                case RuntimePlatform.Android:
                    platform = "01";
                    break;
                case RuntimePlatform.IPhonePlayer:
                case RuntimePlatform.OSXEditor:
                    platform = "02";
                    break;
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.WindowsPlayer:
                    platform = "03";
                    break;
                case RuntimePlatform.WebGLPlayer:
                    platform = "04";
                    break;
            }
            return int.Parse(real + platform);
        }
    }

    /// <summary>
    /// Loads the LocalConfig asset from Resources once. If there is none, a new instance carrying
    /// the field defaults above is cached instead.
    /// </summary>
    public static LocalConfig Ins {
        get {
            if (_ins == null) {
                _ins = Resources.Load<LocalConfig>("LocalConfig");
                if (_ins == null) {
                    _ins = ScriptableObject.CreateInstance<LocalConfig>();
                }
            }
            return _ins;
        }
    }

    /// <summary>
    /// An address without ".json" is treated as a folder: a slash is added if missing, then
    /// config/&lt;realCPID&gt;.json is appended. Each read appends a ?t= timestamp to the second,
    /// so reads in different seconds give different URLs.
    /// </summary>
    public static string ConfigUrl {
        get {
            string cfgUrl = Ins.configUrl;
            if (!cfgUrl.Contains(".json")) {
                if (!cfgUrl.EndsWith("/")) {
                    cfgUrl += "/";
                }
                cfgUrl += "config/" + Ins.realCPID + ".json";
            }
            cfgUrl += "?t=" + DateTime.Now.ToString("ddMMyyyyHHmmss");
            return cfgUrl;
        }
    }
}

[System.Serializable]
public class SystemConfig {
    #region Config
    /// <summary>
    /// Generic common-config address, returned when no platform-specific one applies.
    /// </summary>
    string _cfgcommon;
    static SystemConfig _ins;
    /// <summary>
    /// Cache behind lstGameTypeOff.
    /// </summary>
    List<GameData.GameButtonData.GameType> _removeGameType;

    /// <summary>
    /// On Android or iOS, the check-version address wins when isCheckVersion is true and that
    /// address is set; otherwise the platform address wins. Other platforms, or empty platform
    /// values, fall back to _cfgcommon.
    /// </summary>
    public string commonUrl {
        get {
            if (Application.platform == RuntimePlatform.Android ) {
                if (isCheckVersion && !string.IsNullOrEmpty(cfgCheckAndroid)) {
                    return cfgCheckAndroid;
                }
                if (!string.IsNullOrEmpty(cfgAndroid)) {
                    return cfgAndroid;
                }
            }
            
            else if (Application.platform == RuntimePlatform.IPhonePlayer) {
                if (isCheckVersion && !string.IsNullOrEmpty(cfgCheckIos)) {
                    return cfgCheckIos;
                }
                if (!string.IsNullOrEmpty(cfgIos)) {
                    return cfgIos;
                }
            }
            return _cfgcommon;
        }
        set { _cfgcommon = value; }
    }
    public string cfgAndroid { get; set; }

    public string cfgIos { get; set; }

    public string cfgCheckAndroid { get; set; }
    public string cfgCheckIos { get; set; }

    public string serverVersion { get; set; }
    public string androidUrl { get; set; }
    public string iosUrl { get; set; }
    public SystemConfigCommon SysCom { get; set; }


    public string AppSflyerDevKey { get; set; }

    public string AppSflyerAppId { get; set; }

    public string AppSflyerAndroidPackage { get; set; }

    public string GCMProjectNumber { get; set; }

    public string facebookAppId { get; set; }

    public string gameRemove { get; set; }

    public static SystemConfig Ins {
        get {
            if (_ins == null) {
                _ins = new SystemConfig();
            }
            return _ins;
        }
    }
    #endregion

    #region Download and Parse
    /// <summary>
    /// Runs two downloads in sequence: the client config, which replaces the shared instance, and
    /// then the common config named by its commonUrl. onFinished gets false if either download
    /// fails. It gets true only after SysCom is set and its MiBaseUrl and ResourceUrl end in a
    /// slash.
    /// </summary>
    public static void Init(System.Action<bool> onFinished, System.Action<float> progress = null) {
        Utils.Logger.Info("SystemConfig.Init: ", true);
        System.Action<SystemConfig> OnDownloadFinish = delegate (SystemConfig config) {
            _ins = config;
            // commonUrl is read from the freshly downloaded config, so the platform and version
            // choice uses that config's fields.
            MIUtils.DowndLoadUrl<SystemConfigCommon>(_ins.commonUrl + "?t=" + System.DateTime.Now.ToString("ddMMyyyyHHmmss"), delegate (bool comResult, SystemConfigCommon common) {
                if (comResult) {
                    _ins.SysCom = common;

                    if (!_ins.SysCom.MiBaseUrl.EndsWith("/")) {
                        _ins.SysCom.MiBaseUrl += "/";
                    }
                    if (!_ins.SysCom.ResourceUrl.EndsWith("/")) {
                        _ins.SysCom.ResourceUrl += "/";
                    }
                    onFinished.Invoke(true);
                }
                else {
                    onFinished.Invoke(false);
                }
            });

            // Facebook setup depends only on the client config, not on the result of the common
            // config download.
            if (!string.IsNullOrEmpty(_ins.facebookAppId)) {
                List<string> lstAppids = new List<string>() { _ins.facebookAppId };
                Facebook.Unity.Settings.FacebookSettings.AppIds = lstAppids;
                Facebook.Unity.FB.Init(() => {
                }, null, null);
            }
        };

        string configUrl = LocalConfig.ConfigUrl;
        MIUtils.DowndLoadUrl<SystemConfig>(configUrl, delegate (bool bResult, SystemConfig config) {
            Utils.Logger.LogDebug("DowndLoadUrl", configUrl, bResult);
            if (bResult) {
                OnDownloadFinish(config);
                return;
            }
            else {
                onFinished.Invoke(false);
            }
        });
    }

    public class SystemConfigCommon {
        string _gameIp;
        string _ResourceUrl;
        public SystemConfigCommon() {
            this.domainMaps = new Dictionary<string, string>();
        }

        public string baseDomain { get; set; }
        /// <summary>
        /// Each read first copies domainMaps into KBEngine.TCPSocket's static domainMaps, then
        /// passes the stored IP and GamePort to VerifyIP and returns the Host it produces.
        /// </summary>
        public string GameIP {
            get {
                KBEngine.TCPSocket.domainMaps = this.domainMaps;
                KBEngine.TCPSocket ipSend = KBEngine.TCPSocket.VerifyIP(_gameIp, GamePort);
                return ipSend.Host;
            }
            set {
                _gameIp = value;
            }
        }
        public int GamePort { get; set; }
        public string MiBaseUrl { get; set; }
        public Dictionary<string, string> domainMaps { get; set; }
        public string NoticeUrl { get; set; }
        public string ResourceUrl {
            get {
                // A platform's address gets the slash the setter gives the generic one, so that
                // SystemConfig.Init never writes a platform's address over the generic one.
                if (Application.platform == RuntimePlatform.Android && !string.IsNullOrEmpty(this.AndroidResourceUrl)) {
                    return this.AndroidResourceUrl.EndsWith("/") ? this.AndroidResourceUrl : this.AndroidResourceUrl + "/";
                }
                if (Application.platform == RuntimePlatform.IPhonePlayer && !string.IsNullOrEmpty(this.IosResourceUrl)) {
                    return this.IosResourceUrl.EndsWith("/") ? this.IosResourceUrl : this.IosResourceUrl + "/";
                }
                return _ResourceUrl;
            }
            set {
                _ResourceUrl = value;
                if (!_ResourceUrl.EndsWith("/"))
                    _ResourceUrl += "/";
            }
        }
        public string AndroidResourceUrl { get; set; }
        public string IosResourceUrl { get; set; }
        public int ResourceVersion { get; set; }
        public bool Maintenance { get; set; }
        public string gameDatafile { get; set; }
        public string smsFormat { get; set; }
    }

    #endregion

    /// <summary>
    /// True when the server version, as MIUtils.GetInt reads it, is above the app version.
    /// </summary>
    public bool isNewVersion {
        get {
            int uiVersion = MIUtils.GetInt(Application.version);
            int serVersion = MIUtils.GetInt(this.serverVersion);
            return serVersion > uiVersion;
        }
    }

    /// <summary>
    /// True when the app is ahead of the server, which makes commonUrl prefer the check-version
    /// addresses. Equal versions make both this and isNewVersion false.
    /// </summary>
    public bool isCheckVersion {
        get {
            int uiVersion = MIUtils.GetInt(Application.version);
            int serVersion = MIUtils.GetInt(this.serverVersion);
            return serVersion < uiVersion;
        }
    }

    /// <summary>
    /// These pass-throughs read SysCom, which stays null until Init's second download succeeds.
    /// </summary>
    public string GameIP {
        get {
            return this.SysCom.GameIP;
        }
    }

    public int GamePort {
        get {
            return this.SysCom.GamePort;
        }
    }

    public string MiBaseUrl {
        get {
            return this.SysCom.MiBaseUrl;
        }
    }

    public string NoticeUrl {
        get {
            return this.SysCom.NoticeUrl;
        }
    }

    public string ResourceUrl {
        get {
            return this.SysCom.ResourceUrl;
        }
    }

    public int ResourceVersion {
        get {
            return this.SysCom.ResourceVersion;
        }
    }
    public bool Maintenance {
        get { return this.SysCom.Maintenance; }
    }

    /// <summary>
    /// A gameDatafile starting with http is used as is. Otherwise it is appended to ResourceUrl,
    /// which ends in a slash, so res/ and data.bin give res/data.bin.
    /// </summary>
    public string gameDataUrl {
        get {
            if (SysCom.gameDatafile.StartsWith("http")) {
                return SysCom.gameDatafile;
            }
            return string.Format("{0}{1}", this.SysCom.ResourceUrl, this.SysCom.gameDatafile);
        }

    }

    public string smsFormat {
        get {
            return SysCom.smsFormat;
        }
    }

    /// <summary>
    /// Built on first read from gameRemove and cached for this instance. Entries are split on
    /// commas, and non-numbers and negative values are dropped, so "2,x,-1,5" gives types 2 and 5.
    /// </summary>
    public List<GameData.GameButtonData.GameType> lstGameTypeOff {
        get {
            if (_removeGameType == null) {
                _removeGameType = new List<GameData.GameButtonData.GameType>();
                if (!string.IsNullOrEmpty(this.gameRemove)) {
                    string[] strTypes = this.gameRemove.Split(new char[] { ',' });
                    foreach (var s in strTypes) {
                        int type = -1;
                        if (int.TryParse(s, out type)) {
                            if (type > -1) {
                                _removeGameType.Add((GameData.GameButtonData.GameType)type);
                            }
                        }
                    }
                }
            }
            return _removeGameType;
        }
    }

    public string baseDomain {
        get {
            if (string.IsNullOrEmpty(SysCom.baseDomain)) {
                return string.Empty;
            }
            if (SysCom.baseDomain.StartsWith("http"))
                return SysCom.baseDomain;

            return "http://" + SysCom.baseDomain;
        }
    }
}
