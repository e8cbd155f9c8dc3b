/*
 * Shows a captcha image fetched through ClientApp.Misrv.loadCaptcha in a small image and an
 * enlarged copy, and exposes the typed answer through the captcha property. While the input field
 * has focus, Update moves the large image onto the popup canvas near the top. When focus leaves,
 * Update hides it and puts it back under this object. Reloading runs a caller-supplied action set
 * by SetReload, or refetches with an empty parameter.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CaptchaMgr : MonoBehaviour
{
    public InputField inputCapcha;
    public Button btnReload;
    public Image imageSmall;
    public Image imageLarge;

    Action reloadAction;

    RectTransform rectTransform;
    /// <summary>
    /// Anchored position for the large image: 80 units below the top-center of the popup canvas.
    /// </summary>
    Vector2 uiOffset = new Vector2(0f, -80f);

    private void Start()
    {
        // Clearing listeners first leaves exactly one reload handler on the button.
        btnReload.onClick.RemoveAllListeners();
        btnReload.onClick.AddListener(() =>
        {
            OnReload();
        });
    }

    void Update()
    {
        if (inputCapcha.isFocused)
        {
            // This check makes the reparenting run once per focus rather than every frame.
            if (!imageLarge.isActiveAndEnabled)
            {
                imageLarge.gameObject.SetActive(true);
                var panel = SingletonMonoBehaviour<UIManager>.Instance.GetCanvas(UIManager.UIModuleType.Popup);
                // SetParent keeps the world position by default, which can alter the local scale,
                // so the scale is reset to one afterwards.
                imageLarge.transform.SetParent(panel);
                imageLarge.transform.localScale = Vector3.one;
                imageLarge.transform.SetAsLastSibling();
                var rect = imageLarge.GetComponent<RectTransform>();
                rect.anchorMin = new Vector2(0.5f, 1f);
                rect.anchorMax = new Vector2(0.5f, 1f);
                rect.anchoredPosition = uiOffset;
            }
        }
        else
        {
            if (imageLarge.isActiveAndEnabled)
            {
                imageLarge.gameObject.SetActive(false);
                // Moving it back here returns the image to this object's hierarchy once it is
                // hidden.
                imageLarge.transform.SetParent(transform);
            }
        }
    }

    void OnEnable()
    {
        inputCapcha.text = string.Empty;
    }

    public void SetActive(bool v)
    {
        gameObject.SetActive(v);
    }

    public void LoadCaptCha(long captchaID)
    {
        inputCapcha.text = string.Empty;
        // An ID of 0 clears both images and sends no request.
        if (captchaID == 0)
        {
            ShowIamgeCaptcha(null);
            return;
        }

        gameObject.SetActive(true);
        // For example, ID 42 requests with the parameter "?k=42&t=1".
        LoadCaptCha(false, string.Format("?k={0}&t=1", captchaID));
    }

    public void LoadCaptCha(bool isSaveKey = false, string param = "")
    {
        ClientApp.Misrv.loadCaptcha((Texture2D texture) =>
        {
            ShowIamgeCaptcha(texture);
        }, isSaveKey, param);
    }

    public void ShowIamgeCaptcha(Texture2D texture)
    {
        inputCapcha.text = string.Empty;
        if (texture == null)
        {
            imageSmall.overrideSprite = null;
            imageLarge.overrideSprite = null;
            return;
        }

        // Each image gets its own sprite, covering the whole texture with a centered pivot.
        imageSmall.overrideSprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        imageLarge.overrideSprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }

    public string captcha
    {
        get
        {
            return inputCapcha.text;
        }
        set
        {
            inputCapcha.text = value;
        }
    }

    public void SetReload(Action reloadAction)
    {
        this.reloadAction = reloadAction;
    }

    public void OnReload()
    {
        // When a reload action is set, it replaces the default refetch.
        if (reloadAction != null)
            reloadAction();
        else
            LoadCaptCha(false, string.Empty);
    }
}
