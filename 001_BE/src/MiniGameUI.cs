/*
 * Builds the mini game button list from GameButtonData and slides its container open or closed
 * through Utilities. Start fills the list and then collapses it. The open height grows with the
 * number of entries, and each button switches the menu toggle off when its game opens.
 */
using GameData;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class MiniGameUI : MonoBehaviour
{
    [SerializeField]
    private Animation anim;
    [SerializeField]
    private GameObject miniGameButton;
    [SerializeField]
    private Toggle toglgtBtn;
    [SerializeField]
    private RectTransform ParentContent;

    private float BackgroundHeightSizeClose;
    private float BackgroundHeightSizeOpen;

    private List<GameButtonItem> lstBtns = new List<GameButtonItem>();
    private float itemSize = 150;

    void Awake()
    {
    }

    void Start()
    {
        if (ParentContent.transform != null)
        {
            LoadPage();
            animClose();
        }

    }

    public void OnPressMiniGameButton(bool isOpen)
    {
        if (isOpen)
        {
            animOpen();
        }
        else
        {
            animClose();
        }
    }

    void animOpen()
    {
        Utilities.animOpen(ParentContent, BackgroundHeightSizeOpen, BackgroundHeightSizeClose);
    }

    void animClose()
    {
        Utilities.animClose(ParentContent, BackgroundHeightSizeClose);
    }

    public void OnPressMoreButton(bool isOpen)
    {
        // Takes the opposite flag to OnPressMiniGameButton: false opens and true closes.
        if (!isOpen)
        {
            animOpen();
        }
        else
        {
            animClose();
        }
    }

    public void ClosePanel()
    {
        animClose();
    }

    void LoadPage()
    {
        // Buttons from an earlier load go back to ContentMgr before the list is rebuilt.
        foreach (var item in lstBtns)
        {
            SingletonMonoBehaviour<ContentMgr>.Instance.Despawn(item.gameObject);
        }

        lstBtns.Clear();

        var lstData = GameButtonData.GetList(GameButtonData.PageType.Minigame);

        if (lstData == null || lstData.Count <= 0) return;

        // The open height adds itemSize for every entry, including ones skipped below, so five
        // entries add 750.
        BackgroundHeightSizeOpen += itemSize * lstData.Count;
        foreach (GameButtonData data in lstData)
        {
            if (string.IsNullOrEmpty(data.ImageUrl)) continue;
            LoadItem(data);
        }
    }

    void LoadItem(GameButtonData mData)
    {
        GameObject newButton = Instantiate(miniGameButton);
        newButton.name = mData.ImageUrl;


        GameButtonItem item = newButton.GetComponent<GameButtonItem>();

        item.SetData(mData, ParentContent.transform);

        // Turning the toggle off when a game opens leaves the menu toggle in its closed state.
        item.onOpen = (gameId) =>
        {
            toglgtBtn.isOn = false;
        };
        lstBtns.Add(item);
    }
}
