/*
 * Shows one bought card's provider, serial, code and expiry date, and can pass the card on to the
 * store's recharge tab.
 */
using UnityEngine;

using UnityEngine.UI;
public class ViewCardInfoUI : MonoBehaviour {

    public Image partnerLogo;
    [SerializeField]
    Text partnerName;
    [SerializeField]
    Text textSerial;
    [SerializeField]
    Text textCode;
    [SerializeField]
    Text textExpireDate;

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// The provider is looked up by partner key; if none is found, the name and logo keep their
    /// previous values while the other fields are still set.
    /// </summary>
    public void ShowData(string partner,string serial,string code,string expireDate)
    {
        var provider = ClientApp.gameConfig.GetProviders(partner);
        if (provider != null)
        {
            partnerName.text = provider.Name;
            provider.LoadSprice(sp =>
            {
                if (sp != null)
                {
                    partnerLogo.overrideSprite = sp;
                }
            });
        }

        textSerial.text = serial;
        textCode.text = code;
        textExpireDate.text = expireDate;
    }

    /// <summary>
    /// Closes the card view, opens the store recharge tab and hands it the displayed provider name,
    /// serial and code.
    /// </summary>
    public void Nap()
    {
       
        ViewCardUI.Close();
        
        PopupTabManager.Ins.OpenDefault(PopupTabManager.TabEnum.Store, PopupTabManager.SubTabEnum.Store_NapRuby);
        PopupTabManager.Ins.InitCardData(partnerName.text, textSerial.text, textCode.text);
	
    }
}
