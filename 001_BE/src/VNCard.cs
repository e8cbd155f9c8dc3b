/*
 * Tops up the account with a scratch card. The player picks a provider from a dropdown and enters
 * serial, code and captcha. NapThe checks these against per-provider rules, then asks MarketMgr
 * for an order id. OnGetOrder answers that order with a billing request carrying the card data
 * kept in napthe. OnChargeResp then closes the wait indicator and clears the inputs on success.
 * Provider options are built once in Awake. The pooled list of card packages is rebuilt whenever
 * the money type changes.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using KBEngine;
using DG.Tweening;
using RendaLia;
using System;
using System.Linq;
using Utils;


public class VNCard : BSingleton<VNCard>
{
    /// <summary>
    /// Card details sent with the billing request; partner is the provider key code and unit is the
    /// money type at submit time.
    /// </summary>
    private class CardDataInput : MarketMgr.DataInput
    {
        public CardDataInput(string packageId) : base(packageId) { }
        public string partner { get; set; }
        public string serial { get; set; }
        public string code { get; set; }

        public byte unit { get; set; }

    }

    [SerializeField]
    Dropdown drpProvider;
    [SerializeField]
    InputField inputSerial;
    [SerializeField]
    InputField inputCode;
    [SerializeField]
    Text txtAccount;

    public Transform ListParent;
    public CaptchaMgr captchaMgr;
    /// <summary>
    /// Kept in the same order as the dropdown options, so drpProvider.value indexes it directly.
    /// </summary>
    List<RendaLia.Provider> lstProviders = null;
    GameObject objCardItem;
    

    List<CardInfoitem> lstCardInfos = new List<CardInfoitem>();
    List<RendaLia.ChargePackageInfo> lstPackages = null;

    /// <summary>
    /// Built by NapThe and read later by OnGetOrder, so an order response is expected only after a
    /// NapThe call.
    /// </summary>
    CardDataInput napthe = null;

    /// <summary>
    /// Money type the card list was last built for. It starts at NONE, so the first enable with any
    /// other type builds the list.
    /// </summary>
    KBEngine.CARDDEF.MONEY MoneyType = KBEngine.CARDDEF.MONEY.NONE;

    protected override void Awake()
    {
        base.Awake();
        LoadProvider();
    }
    // Use this for initialization
    void Start()
    {
        
    }


    /// <summary>
    /// Nothing is wired before the client is initialized. The three MarketMgr callbacks are single
    /// slots, so setting them replaces handlers another panel set. If providers already exist the
    /// tab is reported finished here, since LoadProvider reports it only after icon loading.
    /// </summary>
    void OnEnable()
    {
        if (!ClientApp.Ins.isInit)
        {
            return;
        }
        txtAccount.text = ClientApp.Misrv.user.AccountName;

        MarketMgr.Ins.OnCapchaCallback = OnLoadCaptcha;
        MarketMgr.Ins.OnChargeCallback = OnChargeResp;

        MarketMgr.Ins.OnGetOrderCallback = OnGetOrder;

        ReloadCaptchar();

        captchaMgr.SetReload(ReloadCaptchar);
        if (lstProviders != null && lstProviders.Count > 0)
        {
            MarketTab.Ins.OnOpenTabFinish("VNCard");
        }
        if (MoneyType != MarketMgr.Ins.MoneyType)
        {
            MoneyType = MarketMgr.Ins.MoneyType;
            ReloadCardItemInfo();
        }
    }

	void OnDisable()
    {
        MarketMgr.Ins.OnCapchaCallback = null;
        MarketMgr.Ins.OnChargeCallback = null;
        MarketMgr.Ins.OnGetOrderCallback = null;
    }

    #region Provider
    /// <summary>
    /// Options reach the dropdown only after every provider's sprite callback has run, as counted
    /// by NCount, so the dropdown is filled once with all icons. index is copied on each pass, so
    /// each callback writes to its own option whatever order they finish in. With no providers the
    /// dropdown stays empty and the tab is not reported finished here.
    /// </summary>
    void LoadProvider()
    {
        lstProviders = ClientApp.gameConfig.GetProviders((byte)RendaLia.PackageType.NormalCard);
        drpProvider.ClearOptions();
        if (lstProviders.Count > 0)
        {
            var lstOptions = new List<Dropdown.OptionData>();
            int NCount = 0;

            for (int i = 0; i < lstProviders.Count; i++)
            {
                int index = i;
                RendaLia.Provider pro = lstProviders[index];
                Dropdown.OptionData dat = new Dropdown.OptionData(pro.Name);
                lstOptions.Insert(index, dat);
                pro.LoadSprice(sp =>
                {
                    NCount++;
                    Utils.Logger.LogInfo("LoadProvider", pro.Name, pro.IconName, lstProviders.Count, index, sp != null);
                    if (sp != null)
                    {
                        lstOptions[index].image = sp;
                    }
                    if (NCount == lstProviders.Count)
                    {
                        drpProvider.AddOptions(lstOptions);
                        if (lstProviders.Count > 0)
                        {
                            drpProvider.value = 0;
                        }
                        MarketTab.Ins.OnOpenTabFinish("VNCard");
                    }
                });
            }
        }
    }

    public void OnValueChange(int index)
    {

    }

    /// <summary>
    /// Returns the selected provider's key code, or an empty string when there are no providers,
    /// which NapThe rejects.
    /// </summary>
    public string GetKeyCode()
    {
        string key = string.Empty;
        if (lstProviders.Count > 0)
        {
            key = lstProviders[drpProvider.value].Keycode;
        }
        return key;
    }

    
    /// <summary>
    /// Checks run in order, and the first failure fixes the error code while later checks are
    /// skipped. For example, a VTT serial of 10 characters sets 20 and the captcha is never
    /// checked. The product is always the first card package. On success the wait indicator stays
    /// up until OnGetOrder or OnChargeResp closes it.
    /// </summary>
    public void NapThe()
    {
        int error = 0;
        var key = GetKeyCode();
        if (error == 0 && string.IsNullOrEmpty(key))
        {
            error = 20;
        }
        var serial = inputSerial.text;
        if (error == 0 && !isValidateserial(key, serial))
        {
            error = 20;
        }
        var code = inputCode.text;
        if (error == 0 && !isValidatecode(key, code))
        {
            error = 20;
        }

        if (error == 0 && !RendaLia.MIUtils.Validator.CaptChaIsValid(captchaMgr.captcha))
        {
            error = 209;
        }

        int productId = 0;
        if (lstPackages.Count > 0)
        {
            productId = lstPackages[0].ProductId;
        }

        if (error == 0 && productId == 0)
        {
            error = 60;
        }

        if (error> 0)
        {
            MessageMgr.ShowPopupError(GameData.ErrorMaps.GetDesc("cardcharge", error));
            return;
        }

        MarketMgr.Ins.ShowWait("cardcharge");
        string packageId = lstPackages[0].packageId;
        napthe = new CardDataInput(packageId);
        napthe.partner = key;
        napthe.serial = inputSerial.text;
        napthe.code = inputCode.text;
        napthe.unit = (byte)MarketMgr.Ins.MoneyType;

        MarketMgr.Ins.GetOrderID(productId, napthe.sign, captchaMgr.captcha);
    }
    #endregion Provider


    #region Captcha
    /// <summary>
    /// Captcha results reaching MarketMgr's captcha callback are handled by OnLoadCaptcha,
    /// registered in OnEnable.
    /// </summary>
    public void ReloadCaptchar()
    {
        MarketMgr.Ins.OpenUICharge();
    }

    public void OnLoadCaptcha(long captchaID, ushort error)
    {
        if (error == 0)
        {
            LoadCaptcha(captchaID);
        }
        else
        {
            MessageMgr.ShowPopupError(GameData.ErrorMaps.GetDesc("loadcapcha", error));
        }
    }

    /// <summary>
    /// A billing result of 1 leaves the wait indicator open for OnChargeResp; any other value
    /// closes it with an error. A failed order also closes it and requests the captcha again.
    /// </summary>
    public void OnGetOrder(MarketMgr.OrderResponse orderRes)
    {
        if (orderRes.error == 0)
        {
            RendaLia.BillingInput billInput = new RendaLia.BillingInput("cardcharge", orderRes.orderID, orderRes.shortOrderID, orderRes.timeout, napthe);
            ClientApp.Misrv.BillingRequest<MarketMgr.DataOutput>(billInput, (int error, MarketMgr.DataOutput reOut) =>
            {
                if (error != 1)
                {
                    MarketMgr.Ins.CloseWait();
                    MessageMgr.ShowPopupError(GameData.ErrorMaps.GetDesc("cardcharge", error));
                }
            }
            );
        }
        else
        {
            MarketMgr.Ins.CloseWait();
            MessageMgr.ShowPopupError(GameData.ErrorMaps.GetDesc("getorder", orderRes.error));

            ReloadCaptchar();
        }


    }

    /// <summary>
    /// Only success clears serial, code and captcha; a failure leaves the inputs as entered.
    /// </summary>
    public void OnChargeResp(ushort error, string desc)
    {
        MarketMgr.Ins.CloseWait();
        if (error == 0)
        {
            inputSerial.text = string.Empty;
            captchaMgr.captcha = string.Empty;
            inputCode.text = string.Empty;
        }
        else
        {
        }
    }

    /// <summary>
    /// An id of 0 clears the captcha image instead of loading one.
    /// </summary>
    public void LoadCaptcha(long captchaID)
    {
        if (captchaID == 0)
        {
            captchaMgr.ShowIamgeCaptcha(null);
            return;
        }
        captchaMgr.LoadCaptCha(captchaID);

        
    }
    #endregion captcha

    #region cardIfo

    /// <summary>
    /// The card item prefab is loaded on first use and cached in objCardItem; later calls rebuild
    /// the list at once. Each rebuild returns every spawned item to the pool, then spawns one item
    /// per package of the current money type.
    /// </summary>
    void ReloadCardItemInfo()
    {
        System.Action actLoad = () =>
        {
            if (objCardItem == null) return;


            foreach(var item in lstCardInfos)
            {
                Lean.LeanPool.Despawn(item.gameObject, 0);
            }
            lstCardInfos.Clear();

            lstPackages = ClientApp.gameConfig.GetPackages((byte)RendaLia.PackageType.Card, (byte)MarketMgr.Ins.MoneyType);
            foreach (var pack in lstPackages)
            {
                GameObject cardObj = Lean.LeanPool.Spawn(objCardItem);
                // SetParent keeps world scale by default, so the local scale is reset to keep
                // items at prefab size under ListParent.
                cardObj.transform.SetParent(ListParent);
                cardObj.transform.localScale = Vector3.one;
                CardInfoitem item = cardObj.GetComponent<CardInfoitem>();
                lstCardInfos.Add(item);
                item.SetInfo(pack);
            }
        };
       
    if(objCardItem == null)
        {
            SingletonMonoBehaviour<LoadAssets>.Instance.LoadResouce<GameObject>("CardInfoItem", (GameObject obj) =>
            {
                objCardItem = obj;
                actLoad();
            });
        }
        else
        {
            actLoad();
        }
}

#endregion cardIfo

/// <summary>
/// Serial length rules per provider key, compared in upper case: VNP and VMS 8–15, VTT 11–15, GM
/// 10–12, BIT exactly 10, any other key 5–15. For example, a 9-character serial passes for VNP but
/// fails for VTT.
/// </summary>
public bool isValidateserial(string partner, string serial)
{
    switch (partner.ToUpper())
    {
        case "VNP":
            if (serial.Length < 8 || serial.Length > 15)
            {
                return false;
            }
            break;
        case "VMS":
            if (serial.Length < 8 || serial.Length > 15)
            {
                return false;
            }
            break;
        case "VTT":
            if (serial.Length < 11 || serial.Length > 15)
            {
                return false;
            }
            break;
        case "GM":
            if (serial.Length < 10 || serial.Length > 12)
            {
                return false;
            }
            break;
        case "BIT":
            if (serial.Length < 10 || serial.Length > 10)
            {
                return false;
            }
            break;
        default:
            if (serial.Length < 5 || serial.Length > 15)
            {
                return false;
            }
            break;

    }
    return true;
}

/// <summary>
/// Code length rules: VNP and VMS 12 or 14, VTT 13–15, GM exactly 12, BIT exactly 9, and any other
/// key at least 5 with no upper limit.
/// </summary>
public bool isValidatecode(string partner, string code)
{
    switch (partner.ToUpper())
    {
        case "VNP":
            if (code.Length != 12 && code.Length != 14)
            {
                return false;
            }
            break;
        case "VMS":
            if (code.Length != 12 && code.Length != 14)
            {
                return false;
            }
            break;
        case "VTT":
            if (code.Length < 13 || code.Length > 15)
            {
                return false;
            }
            break;
        case "GM":
            if (code.Length != 12)
            {
                return false;
            }
            break;
        case "BIT":
            if (code.Length != 9)
            {
                return false;
            }
            break;
        default:
            if (code.Length < 5)
            {
                return false;
            }
            break;

    }
    return true;
}

/// <summary>
/// Selects the provider by display name. Options were added in lstProviders order, so its list
/// index is also its dropdown index.
/// </summary>
public void FillData(string partnerName, string serial,string code)
{
    inputSerial.text = serial;
    inputCode.text = code;
    
    var provider = lstProviders.FirstOrDefault(x => x.Name == partnerName);
    drpProvider.value = lstProviders.IndexOf(provider);
}

}
