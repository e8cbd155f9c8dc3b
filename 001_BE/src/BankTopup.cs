/*
 * Lets the player top up through a bank or another online payment method. OnEnable prefills name,
 * email and mobile, rebuilds the package cards and the price list when the money type has changed,
 * hooks this panel into MarketMgr's callbacks and requests a captcha. Nap checks the form, stores
 * the request in napbank and asks MarketMgr for an order id. OnGetOrder then sends the bankcharge
 * billing request with that order and napbank, and opens the returned checkout link. lstPacks ties
 * the cards, the price dropdown and Nap together, and a wait panel with a timeout covers the order
 * and billing steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using RendaLia;
public class BankTopup : BSingleton<BankTopup> {
    public Text textAccount;
    [SerializeField]
    Dropdown drpPaymendMethod;
    [SerializeField]
    Dropdown drpBankCode;
    [SerializeField]
    Dropdown drpPrice;
    [SerializeField]
    InputField inputName;
    [SerializeField]
    InputField inputEmail;
    [SerializeField]
    InputField inputMobile;
    public Transform ListParent;
    GameObject objCardItem;
    public CaptchaMgr captchaMgr;
    /// <summary>
    /// Card items currently spawned from the pool; each rebuild despawns and clears them first.
    /// </summary>
    List<CardInfoitem> lstCardInfos = new List<CardInfoitem>();
    List<BankInfo> lstBanks;
    /// <summary>
    /// Packages for the current money type. The price dropdown is built from this list in the same
    /// order, so drpPrice.value indexes it.
    /// </summary>
    List<ChargePackageInfo> lstPacks;
    List<PaymentMethod> lstMethods;
    Dictionary<string, string> lstOptions = new Dictionary<string, string>();
    /// <summary>
    /// Built by Nap and read later by OnGetOrder, so it must be set before GetOrderID is called.
    /// </summary>
    BankDataInput napbank;
    uint timeWaitId;
    uint waitTime = 10000u;
    /// <summary>
    /// Starts at NONE, so the first OnEnable rebuilds the cards whenever MarketMgr holds any other
    /// type.
    /// </summary>
    private KBEngine.CARDDEF.MONEY MoneyType = KBEngine.CARDDEF.MONEY.NONE;
    #region load Ui
    private void Start()
    {

        // Options are cleared and the listener rebound so neither is doubled. LoadBank is called
        // directly because setting value 0 on a freshly filled dropdown raises no change event.
        drpPaymendMethod.ClearOptions();
        lstMethods = ClientApp.gameConfig.PaymentMethods(0);
        List<Dropdown.OptionData> opt = new List<Dropdown.OptionData>();
        for (int i = 0; i < lstMethods.Count; ++i)
        {
            Dropdown.OptionData optloop = new Dropdown.OptionData(lstMethods[i].Name);
            opt.Insert(i, optloop);
        }
        drpPaymendMethod.AddOptions(opt);
        drpPaymendMethod.onValueChanged.RemoveAllListeners();
        drpPaymendMethod.onValueChanged.AddListener(OnPaymentMethodChagneValue);
        drpPaymendMethod.value = 0;
        LoadBank();
    }
    public void OnPaymentMethodChagneValue(int index)
    {
        LoadBank();
    }
    private void Update()
    {
    }
    void OnEnable()
    {
        textAccount.text = ClientApp.thePlayer.name;
        inputName.text = ClientApp.Misrv.user.FullName;
        inputEmail.text = ClientApp.Misrv.user.Email;
        inputMobile.text = ClientApp.Misrv.user.Tel;
        // Cards are rebuilt only when the money type differs from the last one shown; reopening
        // the panel otherwise keeps the existing cards.
        if (MoneyType != MarketMgr.Ins.MoneyType)
        {
            MoneyType = MarketMgr.Ins.MoneyType;
            ReloadCardItemInfo();
        }
        // OnDisable clears only the order callback, so it is restored on every enable. All three
        // are set before ReloadCaptchar, so a reply that it triggers through MarketMgr reaches
        // this panel.
        MarketMgr.Ins.OnChargeCallback = OnCharge;
        MarketMgr.Ins.OnGetOrderCallback = OnGetOrder;
        MarketMgr.Ins.OnCapchaCallback = OnCaptcha;
        ReloadCaptchar();
        captchaMgr.SetReload(ReloadCaptchar);
    }
    void OnDisable()
    {
        // Cleared so a late order reply after closing is ignored and does not reuse old input.
        napbank = null;
        MarketMgr.Ins.OnGetOrderCallback = null;
    }
    void CloseWait()
    {
        if (timeWaitId > 0)
        {
            Utils.TimerHeap.DelTimer(timeWaitId);
        }
        timeWaitId = 0;
        UIManager.CloseWaitPanel();
    }
    /// <summary>
    /// Error 0 loads the captcha image by its id; any other code shows its ErrorMaps text.
    /// </summary>
    public void OnCaptcha(long captchaID, ushort error)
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

    public void OnGetOrder(MarketMgr.OrderResponse orderRes) // request dịch vụ sau khi lấy được orderID
    {

        // The order step's success code is 0, while the billing step below uses 1. On failure the
        // wait ends and a fresh captcha is requested for the next attempt.
        if (orderRes.error == 0)
        {
            BillingInput billInput = new BillingInput("bankcharge", orderRes.orderID, orderRes.shortOrderID, orderRes.timeout, napbank);
            ClientApp.Misrv.BillingRequest<BankDataOutput>(billInput, (error, reOut) =>
            {
                // The wait ends as soon as billing replies, whether it succeeded or not, and
                // before the link is opened.
                CloseWait();
                if (error == 1)
                {
                    ClientApp.Ins.OpenURL(reOut.link_checkout);
                }
                else
                {
                    MessageMgr.ShowPopupError(GameData.ErrorMaps.GetDesc("bankcharge", error));
                }
            });
        }
        else
        {
            CloseWait();
            MessageMgr.ShowPopupError(GameData.ErrorMaps.GetDesc("getorder", orderRes.error));
            ReloadCaptchar();
        }
    }

    public void OnCharge(ushort error, string desc)
    {
        if (error == 0)
        {
        }
    }
    #endregion
    #region

    /// <summary>
    /// The checks run in order: price chosen, name, email, mobile, captcha. The first failure shows
    /// a popup and nothing is requested.
    /// </summary>
    public void Nap()
    {
        if (drpPrice.options.Count == 0)
        {
            MessageMgr.ShowPopupError(GameData.ErrorMaps.GetDesc("bankcharge", 101));//"Chưa chọn mệnh giá cần mua!!"
            return;
        }
        int index = drpPrice.value;
        int productid = lstPacks[index].ProductId;
        string packid = lstPacks[index].packageId;
        int vnd = lstPacks[index].VNDPrice;
        string cpid = lstPacks[index].packageId;
        string method = lstMethods[drpPaymendMethod.value].Method;
        // An empty bank list gives an empty bank code instead of an index error.
        string bankcode = lstBanks.Count > 0 ? lstBanks[drpBankCode.value].bank_code : string.Empty;

        if (!RendaLia.MIUtils.Validator.NameIsValid(inputName.text))
        {
            MessageMgr.ShowPopupError(GameData.ErrorMaps.GetDesc("bankcharge", 205));// Tên không hợp lệ
            return;
        }
        if (!RendaLia.MIUtils.Validator.EmailIsValid(inputEmail.text))
        {
            MessageMgr.ShowPopupError(GameData.ErrorMaps.GetDesc("bankcharge", 207));// Email không hợp lệ
            return;
        }
        // The validator is called with 10 and 11 and returns a string. Null or empty means the
        // number is rejected; otherwise the returned string, not the raw field text, is sent as
        // mobile.
        string mobile = RendaLia.MIUtils.Validator.MobileIsValid(inputMobile.text, 10, 11);
        if (string.IsNullOrEmpty(mobile))
        {
            MessageMgr.ShowPopupError(GameData.ErrorMaps.GetDesc("bankcharge", 208));// SDT không hợp lệ
            return;
        }
        if (!RendaLia.MIUtils.Validator.CaptChaIsValid(captchaMgr.captcha, 4, 10))
        {
            MessageMgr.ShowPopupError(GameData.ErrorMaps.GetDesc("bankcharge", 209));// capcha không hợp lệ
            return;
        }
        // The timeout popup appears after waitTime unless CloseWait, run from OnGetOrder or its
        // billing reply, removes the timer first.
        UIManager.ShowWaitPanel();
        timeWaitId = Utils.TimerHeap.AddTimer(waitTime, 0, () =>
        {
            UIManager.CloseWaitPanel();
            MessageMgr.ShowPopup(GameData.LanguageData.FixMessID.ThongBaoId, 160013, null, MessageMgr.MsgType.Ok, null);

        });
        // Built before GetOrderID because OnGetOrder reads it when the order reply arrives; unit
        // carries the current MoneyType.
        napbank = new BankDataInput(cpid)
        {
            bank_code = bankcode,
            payment_method = method,
            amount = vnd,
            fullname = inputName.text,
            email = inputEmail.text,
            mobile = mobile,
            unit = (byte)MoneyType,
        };
        // sign comes from the base request type and is sent together with the captcha text in the
        // order request.
        MarketMgr.Ins.GetOrderID(productid, napbank.sign, captchaMgr.captcha);
    }


    public void OnChargeDone()
    {
        CardWebView.Instance.CloseWebView();
    }

    public void ReloadCaptchar()
    {
        MarketMgr.Ins.OpenUICharge();
    }

    public void LoadCaptcha(long captchaID)
    {
        // An id of 0 clears the captcha image instead of loading one.
        if (captchaID == 0)
        {
            captchaMgr.ShowIamgeCaptcha(null);
            return;
        }
        captchaMgr.LoadCaptCha(captchaID);
    }

    /// <summary>
    /// The card prefab is loaded once and cached in objCardItem, so later calls rebuild at once. If
    /// the load hands back null, nothing is rebuilt.
    /// </summary>
    void ReloadCardItemInfo()
    {
        Action actLoad = () =>
        {
            if(objCardItem == null)
            {
                return;
            }
            foreach (var v in lstCardInfos)
            {
                Lean.LeanPool.Despawn(v.gameObject, 0);
            }
            lstCardInfos.Clear();
            // Reads MarketMgr's current money type, which OnEnable has just copied into MoneyType.
            lstPacks = ClientApp.gameConfig.GetPackages(7, (byte)MarketMgr.Ins.MoneyType);
            foreach (var p in lstPacks)
            {
                GameObject cardobj = Lean.LeanPool.Spawn(objCardItem);
                cardobj.transform.SetParent(ListParent);// doi parent
                // SetParent keeps world scale by default, so local scale is reset for cards placed
                // under a scaled parent.
                cardobj.transform.localScale = Vector3.one;
                CardInfoitem cardItem = cardobj.GetComponent<CardInfoitem>();
                lstCardInfos.Add(cardItem);
                cardItem.SetInfo(p);
            }
            // The price dropdown is rebuilt from the same lstPacks so its indexes match the
            // packages Nap reads.
            ShowPriceOptions();
        };
        if (objCardItem == null)
        {
            SingletonMonoBehaviour<LoadAssets>.Instance.LoadResouce<GameObject>("CardInfoItem_Mini", (obj) =>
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
    #endregion
    void ShowPriceOptions()
    {
        drpPrice.ClearOptions();
        List<Dropdown.OptionData> opt = new List<Dropdown.OptionData>();
        foreach (var v in lstPacks)
        {
            opt.Add(new Dropdown.OptionData(v.VNDPrice.ToString()));
        }
        drpPrice.AddOptions(opt);
        // Preselects the second price; the options follow lstPacks order.
        drpPrice.value = 1;
    }


    /// <summary>
    /// Uses the same counting scheme as the cash-out LoadBank: options are added once every sprite
    /// callback has run, and the index copy gives each closure its own slot. Unlike there, the bank
    /// picker is never hidden.
    /// </summary>
    void LoadBank()
    {
        string method = lstMethods[drpPaymendMethod.value].Method;
        lstBanks = ClientApp.gameConfig.GetBanks(method);
        drpBankCode.ClearOptions();
        List<Dropdown.OptionData> lstOptions = new List<Dropdown.OptionData>();
        int NCount = 0;
        for (int i = 0; i < lstBanks.Count; i++)
        {
            var index = i;
            BankInfo info = lstBanks[index];// tinh từ 0 là ngân hàng
            Dropdown.OptionData optloop = new Dropdown.OptionData(info.bank_name);
            lstOptions.Insert(index, optloop);
            info.LoadSprice((Sprite sp) =>
            {
                NCount++;
                if (sp != null)
                {
                    lstOptions[index].image = sp;
                }
                if (NCount == lstBanks.Count)
                {
                    drpBankCode.AddOptions(lstOptions);
                    if (lstBanks.Count > 0)
                    {
                        drpBankCode.value = 0;
                    }
                }
            });
        }
    }


    /// <summary>
    /// Request body for the bankcharge billing call; its sign also goes into GetOrderID.
    /// </summary>
    class BankDataInput : MarketMgr.DataInput
    {
        public BankDataInput(string packageid) : base(packageid)
        {
        }
        public string payment_method { get; set; }
        public string bank_code { get; set; }
        public int amount { get; set; }
        public string fullname { get; set; }
        public string email { get; set; }
        public string mobile { get; set; }
        public byte unit { get; set; }
    }
    /// <summary>
    /// Reply of the billing call; on success link_checkout is passed to OpenURL.
    /// </summary>
    public class BankDataOutput : MarketMgr.DataOutput
    {
        public BankDataOutput()
        {
        }
        public string link_checkout { get; set; }
        public string token { get; set; }
    }
}
