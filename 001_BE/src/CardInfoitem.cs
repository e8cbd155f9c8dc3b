/*
 * Fills one package card from a ChargePackageInfo and reports clicks on it. Every UI reference is
 * null-checked, so a card prefab may leave any of them out. SetInfo keeps the package so that
 * OnOpen can pass it to whatever was assigned to OnClick.
 */
using System;
using RendaLia;
using UnityEngine;
using UnityEngine.UI;
public class CardInfoitem : MonoBehaviour {
    [SerializeField]
    Text textName;
    [SerializeField]
    Text textMenhgia;
    [SerializeField]
    Text TextKhuyenmai;
    [SerializeField]
    Text TextMoney;
    [SerializeField]
    Image iconRuby;
    [SerializeField]
    Image iconBac;
    [SerializeField]
    Image imageSpite;
    public Action<ChargePackageInfo> OnClick;
    public Button btnOpen;
    private ChargePackageInfo package;
    public void SetInfo(ChargePackageInfo info)
    {
        package = info;
        if (textName != null)
        {
            textName.text = info.packageName;
        }
        if (textMenhgia != null)
        {
            textMenhgia.text = info.ShowPrice;
        }
        if (TextKhuyenmai != null)
        {
            TextKhuyenmai.text = info.BonusShow;
        }
        if (TextMoney != null)
        {
            TextMoney.text = Utilities.formatMoney_default(info.Money);// tiền đc
        }

        // Only the icon matching the package unit is shown; any other unit hides both icons.
        if (iconRuby != null)
        {
            iconRuby.gameObject.SetActive(info.unit == (byte)KBEngine.CARDDEF.MONEY.Cash_Ruby);
        }
        if (iconBac != null)
        {
            iconBac.gameObject.SetActive(info.unit == (byte)KBEngine.CARDDEF.MONEY.Gold_Xu_Bac);
        }
        if (imageSpite != null && !string.IsNullOrEmpty(info.imageSpite))
        {
            SingletonMonoBehaviour<LoadAssets>.Instance.LoadSprite(info.imageSpite, (sp) =>
            {
                imageSpite.overrideSprite = sp;
            });// load hình ở lời mới
        }
        else if (imageSpite != null)
        {
            imageSpite.overrideSprite = null;
        }
        if (btnOpen != null)
        {
            // Old listeners are removed first so that repeated SetInfo calls on the same card do
            // not stack handlers.
            btnOpen.onClick.RemoveAllListeners();
            btnOpen.onClick.AddListener(OnOpen);
        }
    }

    /// <summary>
    /// Does nothing when OnClick is unset.
    /// </summary>
    void OnOpen()
    {
        if (OnClick != null)
        {
            OnClick(package);
        }
    }


}
