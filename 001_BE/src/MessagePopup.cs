/*
 * Shows a single message dialog with a title, text, up to two buttons and a short scale pop. Start
 * stores the instance and runs any _show action queued before the popup existed. ImageScale clears
 * that action when an animation ends, so it runs at most once per queueing. _Show fills the texts,
 * places the buttons by MsgType and keeps the callback. The button handlers pass 0 for Ok, 1 for
 * Cancel and -1 for Close. Hide plays the same pop and then deactivates after 0.1 s.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;

public class MessagePopup : MonoBehaviour
{
    public Image Dialog;
    public Text Title;
    public Text Info;

    public Button buttonOk;
    public Button buttonCancel;
    public Button buttonExit;
    private MessageMgr.MsgType Type;
    private UnityAction<int> ButtonCallback;

    public static MessagePopup instance;
    public static System.Action _show;
    void Start()
    {
        // Runs when the popup first starts, so a message asked for earlier can be shown once the
        // instance exists.
        instance = this;
        if (_show != null) _show();
    }

    // Update is called once per frame
    void Update()
    {

    }

    private void OnEnable()
    {
    }

    void OnDisable()
    {
    }

    public void OnButtonOk()
    {
        Callback(0);
    }
    public void OnButtonCancel()
    {
        Callback(1);
    }

    public void OnButtonClose()
    {
        Callback(-1);
    }
    /// <summary>
    /// Hiding starts before the callback runs, so a popup the callback opens stops that hide.
    /// </summary>
    public void Callback(int value)
    {
        Hide();
        if (ButtonCallback != null)
        {
            ButtonCallback(value);
        }
    }
    public void Hide()
    {
        // An inactive popup cannot run coroutines, so hiding it is skipped.
        if (!gameObject.activeSelf) return;
        StartCoroutine(ImageScale(Dialog, Dialog.color, 1f, 1.1f, 1.0f, 0.1f, 0.0f));
        StartCoroutine(HideProcess(0.1f));
    }

    public IEnumerator HideProcess(float fDelay)
    {
        if (fDelay > 0.01f) yield return new WaitForSeconds(fDelay);
        gameObject.SetActive(false);
    }
    public void _Show(string title, string info, MessageMgr.MsgType type, UnityAction<int> _Callback)
    {
        // A hide still running would deactivate this new message.
        StopAllCoroutines();
        // Drawn above its sibling UI and recentred each time it is shown.
        gameObject.transform.SetAsLastSibling();
        gameObject.transform.localPosition = Vector3.zero;

        gameObject.SetActive(true);
        Title.text = title;
        Info.text = info;
        Type = type;
        ButtonCallback = _Callback;

        // Ok alone is centred at y -120, and OkCancel spreads the buttons to x -100 and 100. Types
        // not matched here leave the buttons as they were.
        if (Type == MessageMgr.MsgType.None)
        {
            buttonOk.gameObject.SetActive(false);
            buttonCancel.gameObject.SetActive(false);
        }
        else if (Type == MessageMgr.MsgType.Ok)
        {
            buttonOk.gameObject.SetActive(true);
            buttonCancel.gameObject.SetActive(false);
            buttonOk.transform.localPosition = new Vector3(0, -120, 0);
        }
        else if (Type == MessageMgr.MsgType.OkCancel)
        {
            buttonOk.gameObject.SetActive(true);
            buttonCancel.gameObject.SetActive(true);
            buttonOk.transform.localPosition = new Vector3(-100, -120, 0);
            buttonCancel.transform.localPosition = new Vector3(100, -120, 0);
        }
        else
        {
        }

        if (!gameObject.activeSelf)
            gameObject.SetActive(true);

        StartCoroutine(ImageScale(Dialog, Dialog.color, 1f, 1.1f, 1.0f, 0.1f, 0.0f));

    }
    /// <summary>
    /// Grows from ScaleStart past ScaleMax and mirrors back down toward ScaleEnd. Each frame adds a
    /// fixed 0.03 to the age, so the length counts frames rather than real seconds. With 1, 1.1,
    /// 1.0 and 0.1, fUnit is 2, and the frames show 1, 1.06, 1.08 (1.12 reflected), 1.02 and then
    /// 1.0 once the age reaches 0.12.
    /// </summary>
    public IEnumerator ImageScale(Image img, Color color, float ScaleStart, float ScaleMax, float ScaleEnd, float ScaleTime, float fDelay)
    {
        Transform tr = img.transform;

        if (fDelay > 0.01f) yield return new WaitForSeconds(fDelay);

        bool End = false;
        float fAge = 0;
        float fUnit = (((ScaleMax - ScaleEnd) + (ScaleMax - ScaleStart)) / ScaleTime);
        float fScale = ScaleStart;

        tr.localScale = new Vector3(fScale, fScale, fScale);
        img.color = color;

        while (true)
        {
            float fResultScale = (fScale > ScaleMax ? (ScaleMax - (fScale - ScaleMax)) : fScale);
            tr.localScale = new Vector3(fResultScale, fResultScale, fResultScale);

            if (End == true)
            {
                break;
            }
            yield return null;

            fAge += 0.03f;
            fScale += fUnit * 0.03f;

            if (fAge > ScaleTime)
            {
                End = true;
                fScale = ScaleEnd;
            }
        }
        if (!gameObject.activeSelf)
            gameObject.SetActive(true);
        // Clearing the queued action after any finished animation stops a later Start from showing
        // it again.
        if (_show != null)
        {
            _show = null;
        }
    }
}
