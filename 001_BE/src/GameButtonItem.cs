/*
 * Drives one game tile in a game list. SetData copies a GameButtonData record into the tile,
 * localizes its texts and loads its sprite, and once that load reports back it parents and orders
 * the tile under the given transform. The tile's overlays follow three states set by SetState.
 * When asset bundles are in use and the game's bundle is not cached, the tile shows the download
 * prompt and listens for the DownloadDone event, which OnDestroy deregisters. OpenGame either
 * starts the bundle download or hands off to the manager for the game type, and both paths report
 * back through LoadingProgress and finishedLoad.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using static GameData.GameButtonData;
using UnityEngine.UI;

public class GameButtonItem : MonoBehaviour
{
    /// <summary>
    /// Overlay states: Normal hides both overlays, downloading shows the progress overlay, and
    /// haveDownload shows the prompt to download.
    /// </summary>
    public enum State
    {
        Normal,
        downloading,
        haveDownload
    }

    [SerializeField]
    private GameObject infoObj;
    [SerializeField]
    private GameObject downloading;
    [SerializeField]
    private GameObject please_download;
    [SerializeField]
    private GameObject iconDownload;
    [SerializeField]
    private Text loadPercent;

    [SerializeField]
    private Text textinfo1;
    [SerializeField]
    private Text textinfo2;
    [SerializeField]
    private Text textinfo3;
    [SerializeField]
    private Text textinfo4;
    [SerializeField]
    private Text textname;
    [SerializeField]
    private Text textname2;
    [SerializeField]
    private Text textname3;
    [SerializeField]
    private Text textdescription;

    [SerializeField]
    public Image imgShow;
    [SerializeField]
    public Image imgDownloading;
    public Button btnOpen;
    
    /// <summary>
    /// Compared against the GameType values in OpenGame; a value of -1 or lower skips the download
    /// check in SetData and leaves the tile Normal.
    /// </summary>
    [HideInInspector]
    public int gameType;
    
    [HideInInspector]
    public ushort gameId;
    
    [HideInInspector]
    public string objectName;
    
    [HideInInspector]
    public string ImageUrl;


    /// <summary>
    /// Called with gameId after OpenGame hands the game off; not called when OpenGame starts a
    /// download or when the MiniSlot machine lookup fails.
    /// </summary>
    [HideInInspector]
    public Action<int> onOpen;

    [HideInInspector]
    public GameData.GameButtonData buttonData;
    public enum buttonType
    {
        Normal,
        Slot,
        MiniGame
    }

    void Awake()
    {
        
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }
   

    /// <summary>
    /// Pairs with the registration in SetData, so the event system drops its reference to this tile
    /// when the tile is destroyed.
    /// </summary>
    void OnDestroy()
    {
        KBEngine.Event.deregisterOut(KBEngine.EventName.UI.UIUpdate.DownloadDone, this, "DownloadDone");
    }

    public void SetData(GameData.GameButtonData mData,  Transform parrent)
    {
        
        this.buttonData = mData;
        this.objectName = mData.objectName;
        this.gameType = mData.gameType;
        this.ImageUrl = mData.ImageUrl;
        this.gameId = mData.gameId;
        if (textname != null)
        {
            textname.text = GameData.LanguageData.GetContent(mData.name);
            textname2.text = GameData.LanguageData.GetContent(mData.name);
            textname3.text = GameData.LanguageData.GetContent(mData.name);
            textdescription.text = GameData.LanguageData.GetContent(mData.desc);
        }
        // Only Enable games are clickable; CommingSoon and any other status leave the button
        // non-interactable, so it draws its disabled sprite.
        btnOpen.interactable = buttonData.statusOfGame == GameStatus.Enable;
        // Runs after LoadSprite reports back, whether or not a sprite was found, so the tile is
        // parented and ordered even if its image is missing.
        Action<Sprite> callbackLoad = sp =>
        {
            if (sp != null)
            {
                // A CommingSoon tile puts the sprite into the button's disabled state, which is
                // the one drawn while the button is non-interactable; other tiles show it in
                // imgShow.
                if(buttonData.statusOfGame == GameStatus.CommingSoon)
                {
                    SpriteState state = new SpriteState();
                    state.disabledSprite = sp;
                    btnOpen.spriteState = state;
                }
                else
                {
                    this.imgShow.sprite = sp;
                }
                
            }
            else
            {
                Utils.Logger.LogError("GameButtonItem.SetData", this.ImageUrl, " not found");
            }
            if (parrent != null)
            {
                this.transform.SetParent(parrent);
                // Keeps x and y but forces z to 0 and the scale to one after reparenting, and
                // mData.order picks the tile's position among its siblings.
                this.transform.localPosition = new Vector3(this.transform.localPosition.x, this.transform.localPosition.y, 0);
                this.transform.localScale = Vector3.one;
                this.transform.SetSiblingIndex(mData.order);
            }

        };
        string url = ImageUrl;
        // CommingSoon tiles use the _A variant of the image: ImageUrl icon becomes icon_A, and
        // icon_A is left unchanged.
        if (buttonData.statusOfGame == GameStatus.CommingSoon)
        {
            url = ImageUrl.EndsWith("_A") ? ImageUrl : ImageUrl + "_A";
        }
        // With asset bundles the name is used as is; otherwise it is loaded from the Buttons
        // folder, so icon_A becomes Buttons/icon_A.
        if (LocalConfig.Ins.useAssetBunlde)
        {
            SingletonMonoBehaviour<LoadAssets>.Instance.LoadSprite(url, callbackLoad);
        }
        else
        {
            SingletonMonoBehaviour<LoadAssets>.Instance.LoadSprite("Buttons/" + url, callbackLoad);
        }

        // When asset bundles are off, isDownloaded is always true, so the prompt appears only when
        // a bundle is in use and not yet cached.
        if (gameType > -1)
        {
            if (isDownloaded)
            {
                SetState(GameButtonItem.State.Normal);
            }
            else
            {
                SetState(GameButtonItem.State.haveDownload);
                // Registered by method name, so the tile returns to Normal when a DownloadDone
                // event names this tile's bundle.
                KBEngine.Event.registerOut(KBEngine.EventName.UI.UIUpdate.DownloadDone, this, "DownloadDone");
            }

        }
        else
        {
            SetState(GameButtonItem.State.Normal);
        }
        // The info texts stay hidden until UpdateTextInfo finds something to show.
        if (infoObj != null)
        {
            infoObj.SetActive(false);
        }
    }
    public void OpenGame()
    {
        // A tile whose bundle is not cached starts the download and returns; the game is not
        // opened and onOpen is not called until OpenGame runs again after the download.
        if (!isDownloaded)
        {
            SetState(GameButtonItem.State.downloading);
            SingletonMonoBehaviour<LoadAssets>.Instance.DownloadAsset(objectName, finishedLoad, LoadingProgress);
            return;
        }
        switch (gameType)
        {
            // Room games only pass gameId to the manager and leave the tile state as it is; slot
            // and mini game entries show the progress overlay while the manager loads them.
            case (int)GameType.Room:
                BSingleton<UIGameMgr>.Instance.SetGameType(this.gameId);
                break;
            case (int)GameType.Slot://slots
                this.SetState(GameButtonItem.State.downloading);
                BSingleton<UIGameMgr>.Instance.SlotEnter(this.objectName, this.finishedLoad, this.LoadingProgress);
                break;
            case (int)GameType.MiniGame://MiniGame
                this.SetState(GameButtonItem.State.downloading);
                BSingleton<MiniGameMgr>.Instance.OpenMiniGame(objectName, this.finishedLoad, this.LoadingProgress);
                break;
            case (int)GameType.MiniSlot:
                // MiniSlot needs a machine entry for objectName; without one, a popup is shown and
                // finishedLoad(false) restores the tile's state before returning.
                GameData.Slot.Machine machine = GameData.Slot.Machine.GetItem(this.objectName);
                if(machine == null)
                {
                    MessageMgr.ShowPopup(20008, 20009, objectName);
                    finishedLoad(false);
                    return;
                }
                this.SetState(GameButtonItem.State.downloading);
                BSingleton<MiniGameMgr>.Instance.OpenMiniGame(objectName, this.finishedLoad, this.LoadingProgress);
                break;
            // Unknown types change nothing here but still go on to onOpen.
            default:
                break;
        }

        if (onOpen != null)
        {
            onOpen(gameId);
        }
    }
    /// <summary>
    /// type is not used. The method returns before touching loadPercent if either progress object
    /// is missing. Progress is clamped to 0..1: 0.456 fills 45.6% of the bar and shows 46%, while
    /// 1.3 shows 100%.
    /// </summary>
    public void LoadingProgress(int type, float progress)
    {
        if (downloading == null || imgDownloading == null)
        {
            return;
        }

        float fraction = Mathf.Clamp01(progress);
        imgDownloading.fillAmount = fraction;
        if (loadPercent != null)
        {
            loadPercent.text = Mathf.Round(fraction * 100).ToString() + "%";
        }

    }

    /// <summary>
    /// The bundle name that AssetbundleData returns for objectName; the out value is discarded.
    /// </summary>
    string GetAssetBundleName
    {
        get
        {
            string namebundle;
            return GameData.AssetbundleData.GetAssetBundleName(this.objectName, out namebundle);
        }
    }

    /// <summary>
    /// Without asset bundles every game counts as downloaded; with them, the result is whether the
    /// bundle's version is in the AssetBundleManager cache.
    /// </summary>
    bool isDownloaded
    {
        get
        {
            if (LocalConfig.Ins.useAssetBunlde)
            {
                return AssetBundles.AssetBundleManager.IsVersionCached(GetAssetBundleName);
            }
            return true;
        }
    }
    /// <summary>
    /// A failed load still returns the tile to Normal if the bundle is cached, so a failure after
    /// download does not bring back the prompt; otherwise the prompt returns.
    /// </summary>
    public void finishedLoad(bool result)
    {
        Utils.Logger.LogDebug("finishedLoad", this.objectName, result);
        if (result)
        {
            SetState(GameButtonItem.State.Normal);
        }
        else if (isDownloaded)
        {
            SetState(GameButtonItem.State.Normal);
        }
        else
        {
            SetState(GameButtonItem.State.haveDownload);
        }
    }

    /// <summary>
    /// Handler for the DownloadDone event registered in SetData; events for other bundles are
    /// ignored.
    /// </summary>
    public void DownloadDone(string assetBundleName)
    {
        if (assetBundleName == this.GetAssetBundleName)
        {
            SetState(GameButtonItem.State.Normal);
        }
    }

    /// <summary>
    /// Fills up to four info texts from lstText by position, but only when objectName matches this
    /// tile's name ignoring case. Each non-empty entry must parse as a long and is shown formatted
    /// as money. An empty entry hides its text, and positions beyond the list's length leave their
    /// text as it was. For lstText {"1000", ""}, textinfo1 shows 1000 formatted, textinfo2 is
    /// hidden, the other two are untouched, and infoObj is shown.
    /// </summary>
    public void UpdateTextInfo(string objectName, List < object > lstText)
    {
        List<object> logArgs = new List<object>() { this.objectName, objectName };
        logArgs.AddRange(lstText);
        Utils.Logger.LogDebug(logArgs);
        if (this.objectName.ToLower() != objectName.ToLower())
        {
            return;
        }
        if (infoObj == null)
        {
            return;
        }
        // Set by any entry shown in this call; infoObj is hidden when none is shown, even if texts
        // from an earlier call are still active.
        bool hasShow = false;
        if (textinfo1 != null && lstText.Count > 0)
        {
            if (!string.IsNullOrEmpty(lstText[0].ToString()))
            {
                textinfo1.gameObject.SetActive(true);
                textinfo1.text = Utilities.formatMoney_default(long.Parse(lstText[0].ToString()));
                hasShow = true;
            }
            else
            {
                textinfo1.gameObject.SetActive(false);
            }
        }
        if (textinfo2 != null && lstText.Count > 1)
        {

            if (!string.IsNullOrEmpty(lstText[1].ToString()))
            {
                textinfo2.gameObject.SetActive(true);
                textinfo2.text = Utilities.formatMoney_default(long.Parse(lstText[1].ToString()));
                hasShow = true;
            }
            else
            {
                textinfo2.gameObject.SetActive(false);
            }
        }
        if (textinfo3 != null && lstText.Count > 2)
        {
            if (!string.IsNullOrEmpty(lstText[2].ToString()))
            {
                textinfo3.gameObject.SetActive(true);
                textinfo3.text = Utilities.formatMoney_default(long.Parse(lstText[2].ToString()));
                hasShow = true;
            }
            else
            {
                textinfo3.gameObject.SetActive(false);
            }
            
        }
        if (textinfo4 != null && lstText.Count > 3)
        {
            if (!string.IsNullOrEmpty(lstText[3].ToString()))
            {
                textinfo4.gameObject.SetActive(true);
                textinfo4.text = Utilities.formatMoney_default(long.Parse(lstText[3].ToString()));
                hasShow = true;
            }
            else
            {
                textinfo4.gameObject.SetActive(false);
            }
            
        }
        infoObj.SetActive(hasShow);
    }

    /// <summary>
    /// imgShow is shown in every state; only the two overlays change, and an unknown value is
    /// treated like Normal.
    /// </summary>
    public void SetState(State state)
    {
        switch (state)
        {
            case State.downloading:
                if (imgShow != null) imgShow.gameObject.SetActive(true);
                if (downloading != null) downloading.SetActive(true); 
                if (please_download != null) please_download.SetActive(false);
                break;
            case State.haveDownload:
                if (imgShow != null) imgShow.gameObject.SetActive(true);
                if (downloading != null) downloading.SetActive(false);
                if (please_download != null) please_download.SetActive(true);
                break;
            case State.Normal:
                if (imgShow != null) imgShow.gameObject.SetActive(true);
                if (downloading != null) downloading.SetActive(false);
                if (please_download != null) please_download.SetActive(false);
                break;
            default:

                if (imgShow != null) imgShow.gameObject.SetActive(true);
                if (downloading != null) downloading.SetActive(false);
                if (please_download != null) please_download.SetActive(false);
                break;
        }
    }
}
