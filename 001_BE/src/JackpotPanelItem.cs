/*
 * Shows one jackpot entry: a game name, the amount formatted as money and an icon loaded by name.
 */
using UnityEngine;
using UnityEngine.UI;
using KBEngine;

public class JackpotPanelItem : MonoBehaviour {
    public Image icon;
    public Text textGameName;
    public Text textMoney;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
    }
    public void SetInfo(string ImageName, string gamename, int Money)
    {
        if(!string.IsNullOrEmpty(ImageName))
        {
            // The sprite arrives through the callback and is set as overrideSprite; an empty name
            // leaves the current icon in place.
            SingletonMonoBehaviour<LoadAssets>.Instance.LoadSprite(ImageName, (sp) =>
            {
                this.icon.overrideSprite = sp;
            });
        }
        
        textGameName.text = gamename;
        textMoney.text = Utilities.formatMoney_default(Money);
    }
}
