/*
 * A market menu button that, when its toggle turns on, opens the tab for the prefab it names. Its
 * visibility at start depends on whether the market manager allows that prefab, and SetInfo fills
 * in its title, target, money type and optional image.
 */
using KBEngine;
using UnityEngine;
using UnityEngine.UI;

public class MarketButtonItem : MonoBehaviour
{
    public string prefabName;
    public int ButtonType = 0;
    public Toggle toggleButton = null;
    public CARDDEF.MONEY MoneyType = CARDDEF.MONEY.NONE;
    public PopupTabManager.SubTabEnum subTab;

    public Text textTitle;
    public Image ImgDesc;
    /// <summary>
    /// Only a Toggle found on the same object gets OnClick here; one assigned in the inspector gets
    /// no listener. Removing listeners first keeps OnClick from being added twice.
    /// </summary>
    void Awake()
    {
        if(toggleButton == null)
        {
            toggleButton = gameObject.GetComponent<Toggle>();
            if(toggleButton != null)
            {
                toggleButton.onValueChanged.RemoveAllListeners();
                toggleButton.onValueChanged.AddListener(OnClick);
            }

        }
    }

    void Start ()
    {
        gameObject.SetActive(MarketMgr.Ins.isAllow(prefabName));
	}

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    } 

    /// <summary>
    /// Toggle-off events return early. The second OpenTab argument is true exactly when a money
    /// type is set.
    /// </summary>
    public void OnClick(bool isOn = true)
    {
        if(isOn == false)
        {
            return;
        }
        if (MoneyType != CARDDEF.MONEY.NONE)
        {
            MarketMgr.Ins.MoneyType = MoneyType;
        }
        MarketTab.Instance.OpenTab(prefabName, MoneyType != CARDDEF.MONEY.NONE ? true : false, null);
    }

    public void SetInfo(string title, string prefabName,string ImageUrl, CARDDEF.MONEY moneyType = CARDDEF.MONEY.NONE, int btnType = 0)
    {
        if(textTitle != null)
        {
            textTitle.text = title;
        }
        this.prefabName = prefabName;
        this.MoneyType = moneyType;
        this.ButtonType = btnType;
        if(!string.IsNullOrEmpty(ImageUrl))
        {
            // A null sprite from the loader leaves the current image unchanged.
            LoadAssets.Instance.LoadSprite(ImageUrl, sp => 
            {
                if (sp != null)
                {
                    ImgDesc.overrideSprite = sp;
                }
            }, null);
        }
    }

}
