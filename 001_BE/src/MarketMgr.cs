using System;
using System.Collections.Generic;
using KBEngine;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The store's link to the game server: captcha, order ids, purchases and charge replies. The
/// store tabs set the callbacks they want while they are shown.
/// </summary>
public class MarketMgr
{
    static MarketMgr _ins;
    public static MarketMgr Ins
    {
        get
        {
            if (_ins == null)
            {
                _ins = new MarketMgr();
            }
            return _ins;
        }
    }

    /// <summary>Milliseconds the wait panel stays before a notice replaces it.</summary>
    const uint WaitTime = 10000;

    uint waitTimerId = 0;

    /// <summary>Currency the store tabs list packages for; ruby until a store button picks another.</summary>
    public CARDDEF.MONEY MoneyType { get; set; }

    /// <summary>(captcha id, error) from OpenUIChargeResp and OnChargeRefreshCaptcha.</summary>
    public Action<long, ushort> OnCapchaCallback;
    /// <summary>(error, desc) from ChargeResp.</summary>
    public Action<ushort, string> OnChargeCallback;
    public Action<OrderResponse> OnGetOrderCallback;

    MarketMgr()
    {
        MoneyType = CARDDEF.MONEY.Cash_Ruby;
        KBEngine.Event.registerOut(EventName.UI.CHARGE.OpenUIChargeResp, this, "OpenUIChargeResp");
        KBEngine.Event.registerOut(EventName.UI.CHARGE.OnChargeRefreshCaptcha, this, "OnChargeRefreshCaptcha");
        KBEngine.Event.registerOut(EventName.UI.CHARGE.GetOrderIDResp, this, "GetOrderIDResp");
        KBEngine.Event.registerOut(EventName.UI.CHARGE.ChargeResp, this, "OnChargeResp");
    }

    /// <summary>
    /// A store page is offered only when the game config enables it by name and the user's
    /// permissions name it too, as PermitItem checks both; without a config or a user nothing is
    /// offered.
    /// </summary>
    public bool isAllow(string tabName)
    {
        if (ClientApp.gameConfig == null || ClientApp.Misrv == null || ClientApp.Misrv.user == null)
        {
            return false;
        }
        return ClientApp.gameConfig.isAllow(tabName) && ClientApp.Misrv.user.isAllow(tabName);
    }

    /// <summary>Asks the server for a captcha; the answer goes to OnCapchaCallback.</summary>
    public void OpenUICharge()
    {
        ClientApp.Ins.CallToServer("OpenUIChargeReq");
    }

    /// <summary>Asks the server for an order id for a product; the answer goes to OnGetOrderCallback.</summary>
    public void GetOrderID(int productId, string sign = null, string captcha = null)
    {
        ClientApp.Ins.CallToServer("GetOrderIDReq", productId.ToString(), sign ?? string.Empty, captcha ?? string.Empty);
    }

    /// <summary>Buys a product after billing accepted it; the answer is UI.CASHOUT.OnBuyProductResp.</summary>
    public void BuyProduct(string cpid, string productId, int amount, string extraData)
    {
        ClientApp.Ins.CallToServer("BuyProductReq", cpid, productId, amount, extraData);
    }

    /// <summary>Shows the wait panel; if no reply closes it in time, a notice says so.</summary>
    public void ShowWait(string api)
    {
        CloseWait();
        UIManager.ShowWaitPanel();
        waitTimerId = Utils.TimerHeap.AddTimer(WaitTime, 0, () =>
        {
            waitTimerId = 0;
            UIManager.CloseWaitPanel();
            Utils.Logger.LogInfo("MarketMgr wait timed out", api);
            MessageMgr.ShowPopup(GameData.LanguageData.FixMessID.ThongBaoId, 160013, null, MessageMgr.MsgType.Ok, null);
        });
    }

    public void CloseWait()
    {
        if (waitTimerId > 0)
        {
            Utils.TimerHeap.DelTimer(waitTimerId);
        }
        waitTimerId = 0;
        UIManager.CloseWaitPanel();
    }

    #region server replies
    public void OpenUIChargeResp(long captchaId, ushort error)
    {
        if (OnCapchaCallback != null)
        {
            OnCapchaCallback(captchaId, error);
        }
    }

    public void OnChargeRefreshCaptcha(long captchaId, ushort error)
    {
        OpenUIChargeResp(captchaId, error);
    }

    public void GetOrderIDResp(string productID, string orderID, string shortOrderID, int timeout, ushort error)
    {
        if (OnGetOrderCallback != null)
        {
            OnGetOrderCallback(new OrderResponse
            {
                productID = productID,
                orderID = orderID,
                shortOrderID = shortOrderID,
                timeout = timeout,
                error = error
            });
        }
    }

    /// <summary>
    /// The charge result: the server's description is shown, then the callback of a shown top-up
    /// page runs (it clears its form on success).
    /// </summary>
    public void OnChargeResp(string orderID, int money, byte unit, ushort error, string desc)
    {
        if (!string.IsNullOrEmpty(desc))
        {
            MessageMgr.ShowPopupError(desc);
        }
        if (OnChargeCallback != null)
        {
            OnChargeCallback(error, desc);
        }
    }
    #endregion

    /// <summary>The server's answer to GetOrderID.</summary>
    public class OrderResponse
    {
        public ushort error;
        public string orderID;
        public string shortOrderID;
        public string productID;
        /// <summary>Seconds the order stays valid.</summary>
        public int timeout;
    }

    /// <summary>
    /// What a store tab sends to billing. The package id also serves as the cp id; sign is a hash
    /// of the tab's fields, sent to the game server with the order so billing's data can be matched.
    /// </summary>
    public class DataInput
    {
        public DataInput(string packageId)
        {
            this.packageId = packageId;
            cpid = packageId;
        }

        public string packageId { get; set; }
        public string cpid { get; set; }

        [JsonIgnore]
        public string sign
        {
            get { return RendaLia.MIUtils.Md5.String(JsonConvert.SerializeObject(this)); }
        }
    }

    /// <summary>What billing answers; tabs derive their own fields.</summary>
    public class DataOutput
    {
    }

    /// <summary>
    /// SMS orders already issued, kept across sessions so an unexpired short code is shown again
    /// instead of ordering anew; each account keeps its own.
    /// </summary>
    public class SMSCache
    {
        static string PrefsKey { get { return "SMSCache" + ClientApp.Misrv.user.accountId; } }
        static List<SMSCache> caches = new List<SMSCache>();

        public string orderid { get; set; }
        public string shortOrderId { get; set; }
        public int productId { get; set; }
        /// <summary>Seconds the order stays valid after SetLogTime.</summary>
        public int timeOut { get; set; }
        public DateTime SetLogTime { get; set; }

        [JsonIgnore]
        public bool isOverTime
        {
            get { return DateTime.Now > SetLogTime.AddSeconds(timeOut); }
        }

        public static void Load()
        {
            string json = PlayerPrefs.GetString(PrefsKey, string.Empty);
            caches = new List<SMSCache>();
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    caches = JsonConvert.DeserializeObject<List<SMSCache>>(json) ?? new List<SMSCache>();
                }
                catch (JsonException)
                {
                    caches = new List<SMSCache>();
                }
            }
            caches.RemoveAll(x => x.isOverTime);
        }

        public static void Save()
        {
            caches.RemoveAll(x => x.isOverTime);
            PlayerPrefs.SetString(PrefsKey, JsonConvert.SerializeObject(caches));
            PlayerPrefs.Save();
        }

        /// <summary>Keeps one order per product: a new one replaces the old.</summary>
        public static void Add(SMSCache sms)
        {
            caches.RemoveAll(x => x.productId == sms.productId);
            caches.Add(sms);
        }

        public static SMSCache Get(int productId)
        {
            return caches.Find(x => x.productId == productId);
        }
    }
}
