/*
 * Shows a popup listing cards described by a string. The first ShowCard loads the ViewCard panel
 * and caches it in panel, and later calls just show it again. Close clears the cards and hides the
 * panel.
 */
using UnityEngine;

public class ViewCardUI : BSingleton<ViewCardUI> {

    public Transform ViewCardContent;
    private UIPanel panel = null;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void ShowCardList(string cardList)
    {

        // Entries are separated by commas and their fields by '|'. An entry needs at least four
        // fields, and any extra fields are ignored, so for "A|B|C|D,E|F" only the first entry
        // makes a card.
        string[] lstCard = cardList.Split(',');
        foreach (var v in lstCard)
        {
            string[] fields = v.Split('|');

            if (fields.Length >= 4)
            {
                // Each card is instantiated asynchronously and parented under ViewCardContent at
                // unit scale.
                SingletonMonoBehaviour<LoadAssets>.Instance.LoadInstantiateResouce("ViewCardInfo", 
                (cardobj) => {
                    if (cardobj != null)
                    {
                        cardobj.transform.SetParent(ViewCardContent);
                        cardobj.transform.localScale = Vector3.one;
                        var cardUI = cardobj.GetComponent<ViewCardInfoUI>();
                        cardUI.ShowData(fields[0], fields[1], fields[2], fields[3]);
                    }
                });
            }
        }
    }

    public static void ShowCard(string cardList)
    {
        if (BSingleton<ViewCardUI>.Instance != null && BSingleton<ViewCardUI>.Instance.panel != null)
        {
            BSingleton<ViewCardUI>.Instance.panel.SetVisible(true, true, null);
            // ShowCardList only adds cards, so cards from an earlier call remain until
            // CloseViewCard destroys them.
            BSingleton<ViewCardUI>.Instance.ShowCardList(cardList);
        }
        else
        {
            SingletonMonoBehaviour<UIManager>.Instance.LoadPanel("ViewCard",  UIManager.UIModuleType.Popup, (loaded, panel) => {
                if (loaded)
                {
                    BSingleton<ViewCardUI>.Instance.panel = panel;
                    BSingleton<ViewCardUI>.Instance.panel.SetVisible(true, false, null);
                    BSingleton<ViewCardUI>.Instance.ShowCardList(cardList);
                }
            });
        }
    }

    /// <summary>
    /// Does nothing until a panel has been loaded.
    /// </summary>
    public static void Close()
    {
        if (BSingleton<ViewCardUI>.Instance != null && BSingleton<ViewCardUI>.Instance.panel != null)
        {
            BSingleton<ViewCardUI>.Instance.CloseViewCard();
        }
    }


    public void CloseViewCard()
    {
        ViewCardInfoUI[] lstCardObj = ViewCardContent.GetComponentsInChildren<ViewCardInfoUI>();
        foreach (ViewCardInfoUI v in lstCardObj)
        {
            GameObject.Destroy(v.gameObject);
        }
        panel.SetVisible(false, true, null);

        
    }
}
