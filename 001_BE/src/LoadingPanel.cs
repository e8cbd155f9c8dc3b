/*
 * A loading screen that shows a progress bar with a percentage label, a status line, and an
 * optional reload button. It also starts OneSignal notifications from Start. Each public method
 * first calls UnitObject to find any unassigned child widgets by name. Progress is kept in
 * current, which only moves forward unless forced. Errors show in red and can attach a retry
 * callback to the button; plain descriptions hide the button again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LoadingPanel : BSingleton<LoadingPanel>
{
    [SerializeField]
    private Image bgLoading;
    [SerializeField]
    private Slider sliderLoading;
    [SerializeField]
    private Text textPercent;
    [SerializeField]
    private Text textDesc;
    [SerializeField]
    private Button btnReload;

    [SerializeField]
    private string OneSignalText;
    [SerializeField]
    private string GoogleNumber;

    /// <summary>
    /// Last shown progress fraction, capped at 1 but not floored at 0; reset to 0 whenever the
    /// panel is disabled.
    /// </summary>
    private float current = 0;
    /// <summary>
    /// Label inside the reload button, looked up once and cached on the first error that supplies
    /// button text.
    /// </summary>
    private Text textReload;

    void Start()
    {
        UnitObject();
        if (btnReload != null)
            btnReload.gameObject.SetActive(false);
        // Keys come from the serialized fields, so both must be filled in the inspector before the
        // scene starts.
        OneSignal.StartInit(OneSignalText, GoogleNumber).HandleNotificationOpened(HandleNotificationOpened).EndInit();
    }

    private static void HandleNotificationOpened(OSNotificationOpenedResult result) { }

    public void SetActive(bool value)
    {
        gameObject.SetActive(value);
    }

    private void OnEnable()
    {
        // Runs on every enable, so a background set earlier through SetBackGround is replaced
        // whenever ClientApp provides one.
        if (ClientApp.Ins != null && ClientApp.Ins.onlineBgLoading != null)
        {
            bgLoading.overrideSprite = ClientApp.Ins.onlineBgLoading;
        }
    }

    public void SetBackGround(Sprite spbg)
    {
        if (spbg != null)
        {
            bgLoading.overrideSprite = spbg;
        }
    }

    void OnDisable()
    {
        // Resetting here lets the next showing start from 0% rather than refuse lower values
        // because of the old progress.
        current = 0;
        if (textDesc != null)
            textDesc.text = string.Empty;
        if (textPercent != null)
            textPercent.text = Math.Round(current * 100) + "%";
        if (btnReload != null)
        {
            btnReload.onClick.RemoveAllListeners();
            btnReload.gameObject.SetActive(false);
        }
    }

    void UnitObject()
    {
        // Once textPercent is found, the whole lookup is skipped on later calls, so widgets are
        // searched for only until that label exists.
        if (textPercent != null) return;
        if (textPercent != null)
            textPercent.text = "0%";
        else
        {
            var trans = transform.Find("textPercent");
            if (trans != null)
            {
                current = 0f;
                textPercent = trans.GetComponent<Text>();
                textPercent.text = "0%";
            }
        }


        if (textDesc != null)
            textDesc.text = string.Empty;
        else
        {
            var trans = transform.Find("textDesc");
            if (trans != null)
            {
                textDesc = trans.GetComponent<Text>();
                textDesc.text = string.Empty;
            }
        }

        if (btnReload != null)
        {
            btnReload.onClick.RemoveAllListeners();
            btnReload.gameObject.SetActive(false);
        }
        else
        {
            var trans = transform.Find("btnReload");
            if (trans != null)
            {
                btnReload = trans.GetComponent<Button>();
                btnReload.onClick.RemoveAllListeners();
                btnReload.gameObject.SetActive(false);
            }
        }


        if (bgLoading == null)
        {
            var trans = transform.Find("bgImage");
            if (trans != null)
            {
                bgLoading = trans.GetComponent<Image>();
            }
        }
    }

    public void UpdateProgress(float value, bool force = false)
    {
        UnitObject();
        // Backward steps are ignored unless forced: with current 0.6, UpdateProgress(0.4) changes
        // nothing.
        if (value < current && !force)
            return;
        // Values above 1 clamp to 1, so 1.3 shows "100%". Math.Round uses round-half-to-even, so
        // 0.125 shows "12%".
        current = value > 1 ? 1 : value;
        if (sliderLoading != null)
            sliderLoading.value = current;

        if (textPercent != null)
            textPercent.text = Math.Round(current * 100) + "%";
    }

    public void AddProgress(float value, bool isReset = false)
    {
        UnitObject();
        // After a reset, UpdateProgress gets just value, which passes the backward check when
        // value is not negative.
        if (isReset)
            current = 0;
        UpdateProgress(current + value);
    }

    public void ShowDesc(String desc)
    {
        UnitObject();
        if (textDesc != null)
        {
            textDesc.text = desc;
            textDesc.color = Color.white;
        }
        if (btnReload != null)
        {
            btnReload.onClick.RemoveAllListeners();
            btnReload.gameObject.SetActive(false);
        }
    }

    public void ShowErrorDesc(String ErrorDesc, Action reloadAction = null)
    {
        ShowErrorDesc(ErrorDesc, DefaultLanguageData.GetContent(15), reloadAction);
    }

    public void ShowErrorDesc(String ErrorDesc, string btnText, Action reloadAction = null)
    {
        UnitObject();
        if (textDesc != null)
        {
            textDesc.text = ErrorDesc;
            textDesc.color = Color.red;

        }

        // Without a callback the button keeps its earlier state, so a previous reload action stays
        // active.
        if (reloadAction != null && btnReload != null)
        {
            btnReload.onClick.RemoveAllListeners();
            btnReload.gameObject.SetActive(true);
            btnReload.onClick.AddListener(() =>
            {
                reloadAction();
            });
            if (!string.IsNullOrEmpty(btnText))
            {
                // The cache is filled only when button text is non-empty.
                if (textReload == null)
                {
                    textReload = btnReload.gameObject.GetComponentInChildren<Text>();
                }
                if (textReload != null)
                {
                    textReload.text = btnText;
                }
            }
        }

    }

}
