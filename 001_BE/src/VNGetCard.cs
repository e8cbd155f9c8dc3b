/*
 * Lets the player buy cards. The player picks a provider and a price from dropdowns and enters a
 * quantity. MuaThe then sends a billing request and, on success, asks MarketMgr to buy the
 * product. The result arrives through the OnBuyProductResp event, which shows the bought cards or
 * an error. While waiting, a wait panel and a timer are open, and CloseWait removes both.
 * ShowPriceOptions rebuilds the price options and lstPacks together, so the price dropdown index
 * is also the index into lstPacks.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using RendaLia;
using KBEngine;
using System;
using System.Linq;
using Utils;


public class VNGetCard : BSingleton<VNGetCard>
{
    private class VNGetCardInput : MarketMgr.DataInput
    {
        public VNGetCardInput(string packageid) : base(packageid) { }
        public string partner { get; set; }
        public int amount { get; set; }
        public int quatity { get; set; }
    }

    /// <summary>
    /// Billing result; logId is passed on to BuyProduct inside clientData.
    /// </summary>
    public class VNGetCardOutput : MarketMgr.DataOutput
    {
        public VNGetCardOutput() : base() { }
        public long logId { get; set; }
    }

    /// <summary>
    /// Serialized to JSON as BuyProduct's extra data, linking the purchase to the billing request
    /// through logId and clientOrderId.
    /// </summary>
    class clientData
    {
        public string api { get; set; }
        public long logId { get; set; }
        public string clientOrderId { get; set; }
    }

    [SerializeField]
    Dropdown drpProvider;
    [SerializeField]
    Dropdown drpMenhGia;
    [SerializeField]
    InputField inputNumber;
    [SerializeField]
    Text txtAccount;
    [SerializeField]
    Text textTotal;
    public Transform CardinfoContent;
    List<RendaLia.Provider> lstProviders = null;
    /// <summary>
    /// After ShowPriceOptions runs, this holds only the packages whose price the selected provider
    /// accepts, in price dropdown order.
    /// </summary>
    List<RendaLia.ChargePackageInfo> lstPacks = null;
    GameObject objCardItem;

    /// <summary>
    /// Id of the pending wait timer; 0 means none.
    /// </summary>
    uint timeWaitId = 0;
    List<CardInfoitem> lstCardInfos = new List<CardInfoitem>();
    /// <summary>
    /// Delay passed to TimerHeap before the wait panel is closed with a notice when no result has
    /// arrived.
    /// </summary>
    uint waitTime = 5000;

    protected override void Awake()
    {
        base.Awake();
        if (ClientApp.Ins.isInit)
        {
            LoadProvider();
        }
    }

    /// <summary>
    /// The buy-result event is registered before the init check, so it is registered on every
    /// enable, matching the deregistration in OnDisable.
    /// </summary>
    void OnEnable()
    {
        KBEngine.Event.registerOut(KBEngine.EventName.UI.CASHOUT.OnBuyProductResp, this, "OnBuyProductResp");
        if (!ClientApp.Ins.isInit)
        {
            return;
        }
        txtAccount.text = ClientApp.Misrv.user.AccountName;

        ReloadCardItemInfo();
        if (lstProviders != null && lstProviders.Count > 0)
        {
            MarketTab.Ins.OnOpenTabFinish("VNGetCard");
        }

    }

    void OnDisable()
    {
        KBEngine.Event.deregisterOut(KBEngine.EventName.UI.CASHOUT.OnBuyProductResp, this, "OnBuyProductResp");
    }

    /// <summary>
    /// Deletes the timer only when one is pending, and resets the id so a second call does not
    /// delete it again. The wait panel is closed either way.
    /// </summary>
    void CloseWait()
    {
        if (timeWaitId > 0)
        {
            Utils.TimerHeap.DelTimer(timeWaitId);
        }
        timeWaitId = 0;
        UIManager.CloseWaitPanel();
    }
    #region Provider
    /// <summary>
    /// Fills the provider dropdown once every icon callback has run, counting completions in
    /// NCount. Each callback uses its own copied index.
    /// </summary>
    void LoadProvider()
    {
        lstProviders = ClientApp.gameConfig.GetProviders((byte)RendaLia.PackageType.GetCard);
        drpProvider.ClearOptions();
        if (lstProviders.Count > 0)
        {
            var lstOptions = new System.Collections.Generic.List<Dropdown.OptionData>();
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
                    Utils.Logger.LogInfo("LoadProvider", pro.Name,pro.IconName, lstProviders.Count, index, sp != null);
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
                        MarketTab.Ins.OnOpenTabFinish("VNGetCard");
                    }
                });
            }
        }
    }


    /// <summary>
    /// Uses the package's Money value, while the price dropdown shows VNDPrice.
    /// </summary>
    int GetPrice()
    {
        return lstPacks[drpMenhGia.value].Money;
    }

    /// <summary>
    /// Empty or unparsable input counts as 0, so the total then shows 0.
    /// </summary>
    int GetNumber()
    {
        int number = 0;
        int.TryParse(inputNumber.text, out number);
        return number;
    }

    public void OnLoaiTheChange(int index)
    {
        ShowPriceOptions();
    }

    public void OnMenhGiaChange(int index)
    {
        // Total is price times quantity; for example, Money 10 with quantity 3 shows 30.
        textTotal.text = (GetPrice() * GetNumber()).ToString();
    }

    public void OnSoLuongValueChange(string soluong)
    {
        textTotal.text = (GetPrice() * GetNumber()).ToString();
    }


    /// <summary>
    /// Quantity must be from 1 to maxPurchase, where a maxPurchase of 0 means 3. With 0, entering 4
    /// shows the error with limit 3. Billing is sent with empty order ids. A result of 1 goes on to
    /// BuyProduct and leaves the wait open for OnBuyProductResp; other results close it with an
    /// error.
    /// </summary>
    public void MuaThe()
    {
        // lstPacks holds the packages the price dropdown lists, in its order.
        var product = lstPacks[drpMenhGia.value];
        var provider = lstProviders[drpProvider.value];
        int soluong = 0;
        int.TryParse(inputNumber.text, out soluong);
        var maxPuchase = product.maxPurchase == 0 ? 3 : product.maxPurchase;
        if (soluong <= 0 || soluong > maxPuchase)
        {
            MessageMgr.ShowPopupError(GameData.LanguageData.GetContent(2203, 0, maxPuchase));
            return;
        }
        UIManager.ShowWaitPanel();
        // If nothing closes the wait first, the timer closes the panel and shows a notice. Its id
        // is kept so CloseWait can cancel it.
        timeWaitId = Utils.TimerHeap.AddTimer(waitTime, 0, () =>
        {
            UIManager.CloseWaitPanel();
            MessageMgr.ShowPopup(GameData.LanguageData.FixMessID.ThongBaoId, 20024);
        });

        VNGetCardInput buy = new VNGetCardInput(product.packageId) { partner = provider.Keycode, amount = product.VNDPrice, quatity = soluong };
        RendaLia.BillingInput billInput = new RendaLia.BillingInput("buycard", string.Empty, string.Empty, 0, buy);

        ClientApp.Misrv.BillingRequest<VNGetCardOutput>(billInput, (int error, VNGetCardOutput reOut) =>
        {
            Utils.Logger.LogInfo (error, reOut.JsonGet());
            if (error == 1)
            {
                var clientData = new clientData
                {
                    api = "buycard",
                    logId = reOut.logId,
                    clientOrderId = billInput.clientOrderId
                };

                MarketMgr.Ins.BuyProduct(buy.cpid,product.ProductId.ToString(), soluong, clientData.JsonGet());
            }
            else
            {
                CloseWait();
                MessageMgr.ShowPopupError(GameData.ErrorMaps.GetDesc("buycard", error));
            }
        });
    }

    /// <summary>
    /// Rebuilds the pooled card items for the current money type, loading the prefab once, then
    /// refreshes the price options. lstPacks is first set to the full list here and then narrowed
    /// by ShowPriceOptions.
    /// </summary>
    void ReloadCardItemInfo()
    {
        System.Action actLoad = () =>
        {
            if (objCardItem == null) return;


            foreach (var item in lstCardInfos)
            {
                Lean.LeanPool.Despawn(item.gameObject, 0);
            }
            lstCardInfos.Clear();
            
            lstPacks = ClientApp.gameConfig.GetPackages((byte)RendaLia.PackageType.GetCard, (byte)MarketMgr.Ins.MoneyType);
            foreach (var pack in lstPacks)
            {
                GameObject cardObj = Lean.LeanPool.Spawn(objCardItem);
                cardObj.transform.SetParent(CardinfoContent);
                cardObj.transform.localScale = Vector3.one;
                CardInfoitem item = cardObj.GetComponent<CardInfoitem>();
                lstCardInfos.Add(item);
                item.SetInfo(pack);
            }
            ShowPriceOptions();
        };
        if (objCardItem == null)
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
    #endregion Provider


    #region Price Option

    /// <summary>
    /// Needs at least one provider, since the selected one is read by index. Each refresh resets
    /// the price to the first option and the quantity to 1, then updates the total.
    /// </summary>
    void ShowPriceOptions()
    {
        drpMenhGia.ClearOptions();
        var provider = lstProviders[drpProvider.value];
        var lstPrice = new System.Collections.Generic.List<Dropdown.OptionData>();
        lstPacks = ClientApp.gameConfig.GetPackages((byte)RendaLia.PackageType.GetCard, (byte)MarketMgr.Ins.MoneyType).FindAll(p => provider.IstopupPriceValids(p.VNDPrice.ToString()));
        foreach (var pack in lstPacks)
        {
            Utils.Logger.Debug("Check Price:", pack.VNDPrice);
            if (provider.IstopupPriceValids(pack.VNDPrice.ToString()))
            {
                Utils.Logger.Debug("addd Price:", pack.VNDPrice);
                lstPrice.Add(new Dropdown.OptionData(pack.VNDPrice.ToString()));
            }
        }

        drpMenhGia.AddOptions(lstPrice);
        int selectIndex = 0;
        if (selectIndex < 0)
        {
            selectIndex = 0;
        }
        drpMenhGia.value = selectIndex;
        inputNumber.text = "1";

        OnSoLuongValueChange("1");
    }
    #endregion

    void ShowCardList(string cardList)
    {
        ViewCardUI.ShowCard(cardList);
    }

    public void CloseViewCard()
    {
        ViewCardUI.Close();
    }


    #region Callback
    /// <summary>
    /// Cards are shown only for a success carrying data of type 1. An error closes the wait with a
    /// message. A success without card data leaves the wait panel for the timer to close.
    /// </summary>
    public void OnBuyProductResp(string productId, byte extra_data_type, string extra_data, ushort errorCode)
    {
        if (errorCode == 0 && extra_data_type == 1 && !string.IsNullOrEmpty(extra_data))
        {
            CloseWait();
            MessageMgr.ClosePopup();
            ShowCardList(extra_data);
        }
        else if (errorCode != 0)//ket qua bao loi
        {
            CloseWait();
            MessageMgr.ShowPopupError(GameData.ErrorMaps.GetDesc("buycard", errorCode));
        }
        else if (errorCode == 0)// ket qua trả về thành công
        {

        }
    }



    #endregion callback


}
