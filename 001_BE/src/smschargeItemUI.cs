/*
 * A UI row for one charge package. SetData fills the icon and texts from a ChargePackageInfo and
 * picks the SMS format. Setting SMSContent switches the row: with content, it shows the formatted
 * message and the button copies it to the clipboard; while empty, the button calls actClick with
 * the package id. SetData must run before a non-empty SMSContent is set, because smsFormat is only
 * assigned there.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using RendaLia;

public class smschargeItemUI : MonoBehaviour
{

    public Image iconPack;
    public Text textName;
    public Text textPrice;
    public Text textReward;
    public Text textBonus;
    public Button btnClick;
    public Text textSMS;
    string _SMSContent;
    /// <summary>
    /// Called with packageId and an empty string while no SMS content is held.
    /// </summary>
    public Action<string, string> actClick;
    public string packageId;
    string smsFormat;

    void Awake()
    {
        textSMS.text = GameData.LanguageData.GetContent(2238);
    }
    // Use this for initialization
    void Start()
    {
        btnClick.onClick.RemoveAllListeners();
        btnClick.onClick.AddListener(OnButtonClick);
    }
    // Update is called once per frame
    void Update()
    {

    }
    public void SetData(ChargePackageInfo package)
    {
        package.LoadSprice((sp) =>
        {
            iconPack.overrideSprite = sp;
        });
        textName.text = package.packageName;
        textPrice.text = package.ShowPrice;
        textReward.text = package.Money + " " + GameData.LanguageData.GetMoney(package.unit);
        textBonus.text = GameData.LanguageData.GetContent(2212, package.BonusShow);
        packageId = package.packageId;
        // The configured format wins; the fallback has one {0} placeholder that receives the
        // coloured content.
        if (!string.IsNullOrEmpty(SystemConfig.Ins.smsFormat))
        {
            smsFormat = SystemConfig.Ins.smsFormat;
        }
        else
        {
            smsFormat = "Soạn {0} Gửi 9029";
        }
    }
    public string SMSContent
    {
        get
        {
            return _SMSContent;
        }
        set
        {
            _SMSContent = value;
            btnClick.gameObject.SetActive(true);
            if (!string.IsNullOrEmpty(value))
            {
                // For content "ABC", {0} becomes <color="yellow">ABC</color> before the outer
                // format is applied.
                textSMS.text = string.Format(smsFormat, string.Format("<color=\"yellow\">{0}</color>", value));
                btnClick.GetComponentInChildren<Text>().text = GameData.LanguageData.GetContent(2237);
            }
            else
            {
                textSMS.text = GameData.LanguageData.GetContent(2238);
                btnClick.GetComponentInChildren<Text>().text = GameData.LanguageData.GetContent(2211);
            }
        }
    }
    public string TextError
    {
        set
        {
            // Clearing first resets both labels, and then the error overwrites textSMS, so this
            // order matters.
            SMSContent = string.Empty;
            textSMS.text = value;
        }
    }
    public void SetActive(bool value)
    {
        gameObject.SetActive(value);
    }
    public void OnButtonClick()
    {
        // If actClick is null and the content is empty, the else branch copies an empty string.
        if (actClick != null && string.IsNullOrEmpty(_SMSContent))
        {
            actClick(packageId, string.Empty);
        }
        else
        {
            UniPasteBoard.SetClipBoardString(_SMSContent);
        }
    }
}
