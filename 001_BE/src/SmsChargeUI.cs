/*
 * Lets the player buy SMS-card packages. Each configured package is shown on a child item.
 * Clicking one either reuses a cached short order that is still valid or asks MarketMgr for a new
 * order. When an order arrives it is cached and sent as a billing request, and on success the item
 * shows SMS text built from the package's format string and the short order id. The clicked
 * package is kept in datainput, which later callbacks use to find the item to update.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using KBEngine;
using UnityEngine.UI;
using DG.Tweening;
using Utils;
using DG.Tweening.Core;
public class SmsChargeUI : BSingleton<SmsChargeUI>
{
    private class DataInput : MarketMgr.DataInput
    {
        public DataInput(string packageId) : base(packageId) { }
    }
    List<smschargeItemUI> lstItems = null;
    List<RendaLia.ChargePackageInfo> lstPacks = null;

    /// <summary>
    /// Set by OnPackageClick before any order or billing call. OnGetOrder and BillingRequest read
    /// its packageId to pick the item for the result, so every response goes to the most recently
    /// clicked package.
    /// </summary>
    private DataInput datainput = null; 
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }


    /// <summary>
    /// The order callback is a single MarketMgr slot, so this replaces any handler another panel
    /// set. The cache is loaded before ReloadPackages so ShowContent can restore SMS text from
    /// unexpired orders.
    /// </summary>
    void OnEnable()
    {
        KBEngine.Event.registerOut(KBEngine.EventName.UI.CHARGE.ChargeResp, this, "ChargeResp");
        MarketMgr.Ins.OnGetOrderCallback = OnGetOrder;
        MarketMgr.SMSCache.Load();
        ReloadPackages();
    }

    /// <summary>
    /// Mirrors OnEnable: responses stop reaching a disabled panel, and cached orders are saved.
    /// </summary>
    private void OnDisable()
    {
        KBEngine.Event.deregisterOut(KBEngine.EventName.UI.CHARGE.ChargeResp, this, "ChargeResp");
        MarketMgr.SMSCache.Save();
        MarketMgr.Ins.OnGetOrderCallback = null;
    }


    public void OnGetOrder(MarketMgr.OrderResponse orderRes)
    {
        if (orderRes.error == 0)
        {
            // The package is matched by comparing its numeric ProductId, as a string, with the
            // order's productID; an unmatched id is ignored.
            RendaLia.ChargePackageInfo pack = lstPacks.Find(x => x.ProductId.ToString() == orderRes.productID);
            if (pack != null)
            {
                MarketMgr.SMSCache sms = new MarketMgr.SMSCache()
                {
                    orderid = orderRes.orderID,
                    productId = pack.ProductId,
                    shortOrderId = orderRes.shortOrderID,
                    SetLogTime = DateTime.Now,
                    timeOut = orderRes.timeout
                };
                MarketMgr.SMSCache.Add(sms);
                BillingRequest(sms, pack);
            }
        }
        else
        {
            // A failed order names no package, so the error goes to the item of the last clicked
            // package.
            smschargeItemUI uiitem = lstItems.Find(x => x.packageId == datainput.packageId);
            if (uiitem != null)
            {
                uiitem.TextError = GameData.ErrorMaps.GetDesc("smscharge", orderRes.error);
            }
        }
    }

    /// <summary>
    /// A billing result of 1 is treated as success; any other value is looked up in the smscharge
    /// error map. The item is found before the request is sent.
    /// </summary>
    void BillingRequest(MarketMgr.SMSCache sms, RendaLia.ChargePackageInfo pack)
    {
        RendaLia.BillingInput billInput = new RendaLia.BillingInput("smscharge", sms.orderid, sms.shortOrderId, sms.timeOut, datainput);

        smschargeItemUI uiitem = lstItems.Find(x => x.packageId == datainput.packageId);

        ClientApp.Misrv.BillingRequest<MarketMgr.DataOutput>(billInput, (int error, MarketMgr.DataOutput reOut) =>
        {
            if (error == 1)
            {
                if (uiitem != null)
                {
                    uiitem.SMSContent = string.Format(pack.packparams, sms.shortOrderId);
                }
            }
            else
            {
                if (uiitem != null)
                {
                    uiitem.TextError = GameData.ErrorMaps.GetDesc("smscharge", error);
                }
            }
        }
        );
    }


    /// <summary>
    /// Item components are collected from the children only once and then reused. Every item is
    /// hidden and wired to OnPackageClick before the packages for the current money type are
    /// fetched and shown.
    /// </summary>
    void ReloadPackages()
    {
        if (lstItems == null)
        {
            lstItems = new List<smschargeItemUI>();
            lstItems.AddRange(gameObject.GetComponentsInChildren<smschargeItemUI>());
        }
        foreach (var item in lstItems)
        {
            item.SetActive(false);
            item.actClick = OnPackageClick;
        }
        lstPacks = ClientApp.gameConfig.GetPackages((byte)RendaLia.PackageType.SMSCard, (byte)MarketMgr.Ins.MoneyType);
        ShowContent();
    }

    /// <summary>
    /// Package i is shown on item i, so there must be at least as many child items as packages.
    /// Items past the package count stay hidden.
    /// </summary>
    void ShowContent()
    {
        for (int i = 0; i < lstPacks.Count; i++)
        {
            smschargeItemUI uiitem = lstItems[i];
            RendaLia.ChargePackageInfo pack = lstPacks[i];

            uiitem.SetData(pack);
            uiitem.SetActive(true);
            string smscontent = string.Empty;
            MarketMgr.SMSCache smscache = MarketMgr.SMSCache.Get(pack.ProductId);
            // Only an unexpired cached order restores SMS text; otherwise the item gets an empty
            // string.
            if (smscache != null && !smscache.isOverTime)
            {
                smscontent = string.Format(pack.packparams, smscache.shortOrderId);
            }
            uiitem.SMSContent = smscontent;
        }
    }

    /// <summary>
    /// The cached order is reused only when it is unexpired and the item already shows SMS text.
    /// Otherwise a new order is requested, and its reply comes back through OnGetOrder.
    /// </summary>
    public void OnPackageClick(string packageId, string textSMS)
    {
        RendaLia.ChargePackageInfo pack = lstPacks.Find(x => x.packageId == packageId);

        datainput = new DataInput(packageId);
        if (pack != null)
        {
            MarketMgr.SMSCache sms = MarketMgr.SMSCache.Get(pack.ProductId);
            if (sms != null && !sms.isOverTime && !string.IsNullOrEmpty(textSMS))
            {
                BillingRequest(sms, pack);
            }
            else
            {
                MarketMgr.Ins.GetOrderID(pack.ProductId);
            }
        }
    }

    /// <summary>
    /// Errors are shown in a popup. In every case the list is redrawn, so items whose cached orders
    /// have expired lose their SMS text.
    /// </summary>
    public void ChargeResp(string orderID, int money, byte unit, ushort error, string desc)
    {
        if (error != 0)
        {
            MessageMgr.ShowPopupError(GameData.ErrorMaps.GetDesc("smscharge", error));
        }
        ShowContent();
    }
}
