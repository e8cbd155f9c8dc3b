/*
 * Marks one round in a result history: SetTai, SetXiu and SetCurrent each show the object and
 * choose which of three children is visible. A click reports matchId through onClick, using a
 * button that is found or added on demand.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;

public class NoteLuotUIView : MonoBehaviour
{
    public long matchId;
    public GameObject border, LuotTai, LuotXiu;
    public Button btnChiTiet;
    public Action<long> onClick;
    private void Start()
    {

    }

    public void SetTai()
    {
        SetActive(true);
        border.SetActive(false);
        LuotTai.SetActive(true);
        LuotXiu.SetActive(false);
    }

    public void SetXiu()
    {
        SetActive(true);
        border.SetActive(false);
        LuotTai.SetActive(false);
        LuotXiu.SetActive(true);
    }

    /// <summary>
    /// The current round shows only the border and neither result marker.
    /// </summary>
    public void SetCurrent()
    {
        SetActive(true);
        border.SetActive(true);
        LuotTai.SetActive(false);
        LuotXiu.SetActive(false);
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }

    /// <summary>
    /// RemoveAllListeners also drops the matchId listener just added, so afterwards a click runs
    /// only call and not onClick.
    /// </summary>
    public void AddListener(UnityAction call)
    {
        AddbtnChiTiet();
        if (btnChiTiet != null)
        {
            btnChiTiet.onClick.RemoveAllListeners();
            btnChiTiet.onClick.AddListener(call);
        }
    }

    /// <summary>
    /// Uses this object's Button, or adds one if there is none. The lambda reads matchId at click
    /// time, so later SetMatchId calls take effect, and each call appends one more listener.
    /// </summary>
    void AddbtnChiTiet()
    {
        if (btnChiTiet == null)
        {
            btnChiTiet = gameObject.GetComponent<Button>();
        }

        if (btnChiTiet == null)
        {
            btnChiTiet = gameObject.AddComponent<Button>();
        }

        btnChiTiet.onClick.AddListener(() =>
        {
            if (onClick != null)
            {
                onClick.Invoke(matchId);
            }
        });

    }
    bool hasMatchIdListener;
    public void SetMatchId(long matchId)
    {
        // Guarded so the matchId listener is attached once, also to a button wired in the inspector;
        // repeat calls only update the id.
        if (!hasMatchIdListener)
            AddbtnChiTiet();
        hasMatchIdListener = true;
        this.matchId = matchId;

    }
}
