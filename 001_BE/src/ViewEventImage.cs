/*
 * Runs a slideshow over the detail images of the configured events. The position is the pair
 * curEvent and curImageIndex, which persists across enables. OnEnable shows the current image and
 * starts a repeating timer that calls Next, and OnDisable stops that timer. Next and Back step
 * through every image of every event with wraparound and fade the image object in. A click hides
 * the panel and acts on the shown image's openType.
 */
using UnityEngine;
using System.Collections;
using RendaLia;
using UnityEngine.UI;
public class ViewEventImage : BSingleton<ViewEventImage> {


    public Image imgShow;
    public GameObject imgshow_obj;
    private string loadimg = string.Empty;
    bool isEnable = false;
    private Sprite downloadSP;

    /// <summary>
    /// Index into gameConfig.Events; curImageIndex indexes that event's Details.
    /// </summary>
    private int curEvent = 0;
    private int curImageIndex = 0;

    private uint timeId = 0;

    private Sprite current = null;

	// Use this for initialization
	void Start () {
      
	
	}

    void OnEnable()
    {
        ShowEvent();
        timeId = Utils.TimerHeap.AddTimer(15 * 1000, 15 * 1000, () => {
                Next();
            });
    }

    void OnDisable()
    {
        Utils.TimerHeap.DelTimer(timeId);
        timeId = 0;
        loadimg = string.Empty;
        isEnable = false;
    }



    /// <summary>
    /// Fades the first supported component it finds, checked in the order SpriteRenderer, Image,
    /// RawImage, Text, MeshRenderer; an object with none of them ends the fade at once. RGB stays
    /// as read at the start and only alpha changes. With a duration of 0 the loop never runs and
    /// the colour is left unchanged.
    /// </summary>
    IEnumerator fadeInAndOut(GameObject objectToFade, bool fadeIn, float duration)
    {            
        float counter = 0f;
        float fromAlpha, toAlpha;
        if (fadeIn)
        {
            fromAlpha = 0;
            toAlpha = 1;
        }
        else
        {
            fromAlpha = 1;
            toAlpha = 0;
        }

        int mode = 0;
        Color currentColor = Color.clear;
        SpriteRenderer tempSPRenderer = objectToFade.GetComponent<SpriteRenderer>();
        Image tempImage = objectToFade.GetComponent<Image>();
        RawImage tempRawImage = objectToFade.GetComponent<RawImage>();
        MeshRenderer tempRenderer = objectToFade.GetComponent<MeshRenderer>();
        Text tempText = objectToFade.GetComponent<Text>();

        if (tempSPRenderer != null)
        {
            currentColor = tempSPRenderer.color;
            mode = 0;
        }
        else if (tempImage != null)
        {
            currentColor = tempImage.color;
            mode = 1;
        }
        else if (tempRawImage != null)
        {
            currentColor = tempRawImage.color;
            mode = 2;
        }
        else if (tempText != null)
        {
            currentColor = tempText.color;
            mode = 3;
        }
        else if (tempRenderer != null)
        {
            currentColor = tempRenderer.material.color;
            mode = 4;
            // A MeshRenderer's material is switched to alpha blending through the Standard
            // shader's mode properties, with no depth writes and in the transparent queue (3000),
            // so a lower alpha shows through.
            tempRenderer.material.SetFloat("_Mode", 2);
            tempRenderer.material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            tempRenderer.material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            tempRenderer.material.SetInt("_ZWrite", 0);
            tempRenderer.material.DisableKeyword("_ALPHATEST_ON");
            tempRenderer.material.EnableKeyword("_ALPHABLEND_ON");
            tempRenderer.material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
            tempRenderer.material.renderQueue = 3000;
        }
        else
        {
            yield break;
        }


        while (counter < duration)
        {
            counter += Time.deltaTime;
            // counter can exceed duration on the last frame; Lerp clamps, so alpha ends exactly at
            // toAlpha.
            float alpha = Mathf.Lerp(fromAlpha, toAlpha, counter / duration);
            switch (mode)
            {
                case 0:
                    tempSPRenderer.color = new Color(currentColor.r, currentColor.g, currentColor.b, alpha);
                    break;
                case 1:
                    tempImage.color = new Color(currentColor.r, currentColor.g, currentColor.b, alpha);
                    break;
                case 2:
                    tempRawImage.color = new Color(currentColor.r, currentColor.g, currentColor.b, alpha);
                    break;
                case 3:
                    tempText.color = new Color(currentColor.r, currentColor.g, currentColor.b, alpha);
                    break;
                case 4:
                    tempRenderer.material.color = new Color(currentColor.r, currentColor.g, currentColor.b, alpha);
                    break;
            }            
            yield return null;
        }
        
    }

    public void LoadImage(string imageUrl)
    {

        if (!isEnable)
        {
            loadimg = imageUrl;
        }
        // On a failed download or a null texture, the shown sprite stays as it was.
        MIUtils.DowndLoadTexture2D(imageUrl, (loaded, texture) =>
        {       
            if (loaded && texture != null)
            {
                // The sprite spans the whole texture, with its pivot at the centre.
                downloadSP = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                imgShow.overrideSprite = downloadSP;
            }
        });
       
    }


    public void ShowEvent()
    {
        DBeventsDetail cur = ClientApp.gameConfig.Events[curEvent].Details[curImageIndex];
        // The sprite arrives through a callback, and the previous image stays shown until it does.
        cur.LoadSprice((sp) => {
            current = sp;
            imgShow.overrideSprite = current;
        });
    
    }
    public void Next()
    {

        // At the last image of an event, this moves to the first image of the next event, wrapping
        // to event 0 after the last one. With detail counts [2, 3], (0, 1) goes to (1, 0) and (1,
        // 2) goes to (0, 0).
        if (curImageIndex == ClientApp.gameConfig.Events[curEvent].Details.Count - 1)
        {
            curImageIndex = 0;         
            if (curEvent == ClientApp.gameConfig.Events.Count - 1)
            {
                curEvent = 0;              
            }
            else
            {
                curEvent++;
            }
        }
        else
        {
            curImageIndex++;
        }

        ShowEvent();
        StartCoroutine(fadeInAndOut(imgshow_obj, true, 1f));
    }

    public void Back()
    {
        // The reverse of Next: with detail counts [2, 3], (0, 0) goes to the last image of the
        // last event, (1, 2), and (1, 0) goes to (0, 1).
        if (curImageIndex == 0)
        {
           
            if (curEvent == 0)
            {
                curEvent = ClientApp.gameConfig.Events.Count - 1;              
            }
            else
            {
                curEvent--;
               
            }
            curImageIndex = ClientApp.gameConfig.Events[curEvent].Details.Count - 1;
        }
        else
        {
            curImageIndex--;
        }

        ShowEvent();
        StartCoroutine(fadeInAndOut(imgshow_obj, true, 1f));
    }

    public void OnClick()
    {
        
        //
        //- openType: loại mở của sự kiện: [0]: Không mở - [1]: Mở link ngoài - [2]: Mở tab hộp thư khách sạn
        //
        DBeventsDetail deTails = ClientApp.gameConfig.Events[curEvent].Details[curImageIndex];
        // The panel is hidden before dispatching, so even openType 0 or an unknown value closes
        // it; type 1 also needs a non-empty openUrl.
        CloseWebView();
        switch (deTails.openType)
        {
            case 0:
                break;
            case 1:     
                if (!string.IsNullOrEmpty(deTails.openUrl))
                {
                    ClientApp.Ins.OpenURL(deTails.openUrl);
                }
                break;
            case 2:              
                // Opens the popup with no sub tab; if the avatar tab is the current one,
                // PopupTabManager closes the popup instead.
                BSingleton<PopupTabManager>.Instance.OpenDefault(PopupTabManager.TabEnum.Inbox);
                break;
            default:
                break;
        }

    }

    /// <summary>
    /// Hides the panel by its registered name through UIManager.
    /// </summary>
    public void CloseWebView()
    {
        SingletonMonoBehaviour<UIManager>.Instance.SetPanelVisible("ViewEventImage", false, true, null);
    }
}
