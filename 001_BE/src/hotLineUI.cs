/*
 * Shows the configured hotline text and opens its panel on click, closing it on a second click or
 * after a timer.
 */
using UnityEngine;
using UnityEngine.UI;
using GameData;

public class hotLineUI : MonoBehaviour {
    public Text textHotLine;
    public RectTransform recthotLine;
    bool isOpen = false;
    
    Vector2 minSize;
    Vector2 maxSize;
    uint TimerId;
	// Use this for initialization
	void Start ()
    {
        // Without a game config nothing is set up; an empty hotline hides the whole object.
        if (ClientApp.gameConfig == null) { return; }
        base.gameObject.SetActive(!string.IsNullOrEmpty(ClientApp.gameConfig.hotLine));
        if (textHotLine != null)
        {
            textHotLine.text = LanguageData.FormatColor(ClientApp.gameConfig.hotLine);
        }
        if(recthotLine != null)
        {
            recthotLine.gameObject.SetActive(false);
            minSize = new Vector2(0, 0);
            // The closed size is zero and the open size is the panel's width and height as laid
            // out at Start.
            maxSize = new Vector2(recthotLine.sizeDelta.x, recthotLine.rect.height);
        }
	}
	
	// Update is called once per frame
	void Update ()
    {
	
	}

    public void OnHotLineClick()
    {
        if(recthotLine == null)
        {
            return;
        }
        if (!isOpen)
        {
            animOpen();
            isOpen = true;
            // The auto-close timer fires after 10 * 1000 on the timer heap unless a manual close
            // deletes it first.
            TimerId = Utils.TimerHeap.AddTimer(10 * 1000, 0, () =>
            {
                animClose();
                isOpen = false;
            });
        }
        else
        {
            animClose();
            isOpen = false;
        }
    }

    void animOpen()
    {
        Utilities.animOpen(recthotLine, minSize, maxSize);
    }

    void animClose()
    {
        Utilities.animClose(recthotLine, minSize);
        // Zero means no pending timer, so a manual close cancels the auto-close and a later open
        // starts a fresh one.
        if(TimerId > 0)
        {
            Utils.TimerHeap.DelTimer(TimerId);
            TimerId = 0;
        }
    }
}
