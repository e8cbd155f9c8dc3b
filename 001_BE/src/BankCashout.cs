/*
 * Lets the player request a cash-out from in-game cash to a bank or another payment method. Start
 * fills the payment-method dropdown and picks the first cash-out package. Changing the method
 * reloads the bank list and relabels the account fields. OnPriceEndEdit checks the amount and
 * stores amount and total, and CashOut needs both before it sends a billing request. A successful
 * billing reply is followed by MarketMgr.BuyProduct, whose result arrives through the
 * OnBuyProductResp event; a wait panel and timeout cover the whole exchange until CloseWait ends
 * both.
 */
using KBEngine;
using RendaLia;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class BankCashout : BSingleton<BankCashout>
{
    public Text textAccount;
    [SerializeField]
    Dropdown drpPaymendMethod;
    [SerializeField]
    Dropdown drpBankCode;
    [SerializeField]
    InputField inputPrice;
    [SerializeField]
    InputField inputSTK;
    [SerializeField]
    InputField inputCTK;
    [SerializeField]
    InputField inputBrand;
    [SerializeField]
    GameObject bankobj;
    [SerializeField]
    GameObject brandobj;
    [SerializeField]
    LangShowText textSTK;

    public Text textTotal;
    public Text textMsg;
    /// <summary>
    /// Filled by LoadBank for the selected method; CashOut indexes it with the bank dropdown value,
    /// so the list and the dropdown must stay in step.
    /// </summary>
    List<BankInfo> lstBanks;
    /// <summary>
    /// First package returned by GetPackages in Start; it stays null when there is none, and
    /// CashOut then refuses with error 104.
    /// </summary>
    ChargePackageInfo pack;
    List<PaymentMethod> lstMethods;
    Dictionary<string, string> lstOptions = new Dictionary<string, string>();
    /// <summary>
    /// Id of the pending timeout timer; 0 means no timer is pending, and CloseWait relies on that.
    /// </summary>
    uint timeWaitId;
    uint waitTime = 5000u;
    /// <summary>
    /// Set only by an OnPriceEndEdit that passes every check and cleared at the start of each edit,
    /// so CashOut cannot send an amount left over from an earlier valid entry.
    /// </summary>
    bool isPriceValid = false;
    /// <summary>
    /// amount and total keep their last valid values; only a fully successful OnPriceEndEdit
    /// changes them.
    /// </summary>
    int amount;
    int total;
    /// <summary>
    /// Request body for the bankcashout billing call; its cpid, inherited from the base type, is
    /// also passed to BuyProduct after billing succeeds.
    /// </summary>
    class BankCashoutDataInput : MarketMgr.DataInput
    {
        public BankCashoutDataInput(string packageid) : base(packageid)
        {
        }
        public string payment_method { get; set; }
        public string bank_code { get; set; }
        public int amount { get; set; }
        public int totalamount { get; set; }
        public string STK { get; set; }
        public string CTK { get; set; }
        public string brand { get; set; }
    }
    class BankCashoutOutput : MarketMgr.DataOutput
    {
        public BankCashoutOutput() { }
        public Int64 logId { get; set; }
    }
    /// <summary>
    /// Serialised to JSON as the extra data of BuyProduct, tying the purchase to the billing log
    /// entry and the client order id.
    /// </summary>
    class clientData
    {
        public clientData()
        {
        }

        public string api { get; set; }
        public long logId { get; set; }
        public string clientOrderId { get; set; }
    }


    private void Start()
    {

        // Options are cleared and the listener replaced so neither is doubled; options are
        // inserted in lstMethods order, so a dropdown index is also an index into lstMethods.
        drpPaymendMethod.ClearOptions();
        lstMethods = ClientApp.gameConfig.PaymentMethods(1);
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
        // Called by hand because setting value to 0 on a dropdown that already shows 0 raises no
        // change event, and banks and labels would otherwise stay unset.
        OnPaymentMethodChagneValue(0);
        var packs = ClientApp.gameConfig.GetPackages(9, (byte)CARDDEF.MONEY.Cash_Ruby);
        if (packs != null && packs.Count > 0)
        {
            pack = packs[0];
        }
    }
    void OnEnable()
    {
        // Registered before the init check so that OnDisable's deregistration always has a match;
        // the handler is passed by its name string, so renaming OnBuyProductResp means changing
        // both strings.
        KBEngine.Event.registerOut(KBEngine.EventName.UI.CASHOUT.OnBuyProductResp, this, "OnBuyProductResp");
        if (ClientApp.Ins.isInit == false)
        {
            return;
        }
        textAccount.text = ClientApp.Misrv.user.AccountName;
        textTotal.text = "0";
    }
    void OnDisable()
    {
        KBEngine.Event.deregisterOut(KBEngine.EventName.UI.CASHOUT.OnBuyProductResp, this, "OnBuyProductResp");
    }
    /// <summary>
    /// Reads the selection from drpPaymendMethod.value rather than from index. The method code,
    /// upper-cased, picks the account label: ATM and VIMO codes hide the brand field, and every
    /// other method shows it.
    /// </summary>
    public void OnPaymentMethodChagneValue(int index)
    {
        LoadBank();
        string method = lstMethods[drpPaymendMethod.value].Method;
        if (method.ToUpper().Contains("ATM"))
        {
            textSTK.SetLangKey(2229);
            brandobj.SetActive(false);
        }
        else if (method.ToUpper().Contains("VIMO"))
        {
            textSTK.SetLangKey(2230);
            brandobj.SetActive(false);
        }
        else
        {
            textSTK.SetLangKey(2222);
            brandobj.SetActive(true);
        }
    }
    /// <summary>
    /// Keeps the account-holder field in upper case as it is edited.
    /// </summary>
    public void OnCTKTextChange(string text)
    {
        inputCTK.text = text.ToUpper();
    }
    void LoadBank()
    {
        // A method whose useBank is 0 only hides the bank picker and leaves lstBanks as it was.
        if (lstMethods[drpPaymendMethod.value].useBank == 0)
        {
            bankobj.SetActive(false);
            return;
        }
        bankobj.SetActive(true);
        string method = lstMethods[drpPaymendMethod.value].Method;
        lstBanks = ClientApp.gameConfig.GetBankCashOut(method);
        drpBankCode.ClearOptions();
        List<Dropdown.OptionData> lstOptions = new List<Dropdown.OptionData>();
        int NCount = 0;
        for (int i = 0; i < lstBanks.Count; i++)
        {
            // A copy of i for the closure: a for-loop variable is shared by all iterations in C#,
            // so without the copy every callback would see its final value.
            var index = i;
            BankInfo info = lstBanks[index];
            Dropdown.OptionData optloop = new Dropdown.OptionData(info.bank_name);
            lstOptions.Insert(index, optloop);
            // Sprite loads may finish in any order. Each callback counts itself, and only the last
            // one adds the options, so the dropdown gets every name in list order with whatever
            // icons loaded. With no banks no callback runs and the dropdown stays empty.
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
    /// Ignores its argument and reads inputPrice.text; unparsable text becomes 0 and fails the
    /// minimum check. The checks run in order: at least 100000, then 1.2 times the amount within
    /// the player's cash, then a multiple of 1000.
    /// </summary>
    public void OnPriceEndEdit(string text)
    {
        isPriceValid = false;
        int sotien = 0;
        int.TryParse(inputPrice.text, out sotien);

        if (sotien < 100000)
        {
            textMsg.text = GameData.ErrorMaps.GetDesc("bankcashout", 101);// Số tiền nhỏ quá!!!
            return;
        }
        if (sotien * 1.2f > ClientApp.thePlayer.cash)
        {
            textMsg.text = GameData.ErrorMaps.GetDesc("bankcashout", 102);// Số tiền không hợp lệ!!
            return;
        }
        double remainder = sotien % 1000;
        if (remainder > 0)
        {
            textMsg.text = GameData.ErrorMaps.GetDesc("bankcashout", 103);// Số tiền phải là bội số của 1000!!
            return;

        }
        // The 3% fee has a floor of 15000, which applies below 500000. For example, 200000 gives a
        // fee of 6000 raised to 15000, so total is 240000 + 15000 = 255000; 1000000 gives 30000
        // and a total of 1230000.
        double phiPhanTram = sotien * 0.03;
        if (phiPhanTram < 15000) phiPhanTram = 15000;
        total = (int)(sotien * 1.2 + phiPhanTram);
        textTotal.text = Utilities.formatMoney_default(total);
        amount = sotien;
        isPriceValid = true;
        textMsg.text = string.Empty;
    }

    /// <summary>
    /// The checks run in order: package, valid amount, account number, holder, and brand only for
    /// the exact method code BANK_ACCOUNT. The first failure shows its message and nothing is sent.
    /// </summary>
    public void CashOut()
    {
        if (pack == null)
        {
            textMsg.text = GameData.ErrorMaps.GetDesc("bankcashout", 104);// không thể tạo yêu cầu lúc này
            return;
        }

        if (!isPriceValid)
        {
            textMsg.text = GameData.ErrorMaps.GetDesc("bankcashout", 105);// Số tiền cần đổi không hợp lệ!! 
            return;
        }
        string method = lstMethods[drpPaymendMethod.value].Method;
        string bankcode = lstBanks[drpBankCode.value].bank_code;


        string stk = inputSTK.text;
        if (string.IsNullOrEmpty(stk))
        {
            textMsg.text = GameData.ErrorMaps.GetDesc("bankcashout", 106);//  Chưa nhập số tài khoản!!
            return;
        }

        string ctk = inputCTK.text;
        if (string.IsNullOrEmpty(ctk))
        {
            textMsg.text = GameData.ErrorMaps.GetDesc("bankcashout", 107);// Chưa nhập chủ tài khoản!!"
            return;
        }

        string brand = inputBrand.text;
        if (method == "BANK_ACCOUNT")
        {
            if (string.IsNullOrEmpty(brand))
            {
                textMsg.text = GameData.ErrorMaps.GetDesc("bankcashout", 108);//Chưa nhập chi nhánh!!
                return;
            }
        }
        textMsg.text = string.Empty;
        BankCashoutDataInput cashout = new BankCashoutDataInput(pack.packageId)
        {
            amount = amount,
            totalamount = total,
            STK = stk,
            CTK = ctk,
            brand = brand,
            payment_method = method,
            bank_code = bankcode
        };
        // The timer shows its popup after waitTime unless CloseWait removes it first; after a
        // billing success the panel stays up until OnBuyProductResp arrives.
        UIManager.ShowWaitPanel();
        timeWaitId = Utils.TimerHeap.AddTimer(waitTime, 0, () =>
        {
            UIManager.CloseWaitPanel();
            MessageMgr.ShowPopup(GameData.LanguageData.FixMessID.ThongBaoId, 20024, null, MessageMgr.MsgType.Ok, null);
        });
        BillingInput billInput = new BillingInput("bankcashout", string.Empty, string.Empty, 0, cashout);
        ClientApp.Misrv.BillingRequest<BankCashoutOutput>(billInput, (error, reOut) =>
        {
            Utils.Logger.LogInfo(error, MIUtils.JsonGet(reOut));
            // A billing error code of 1 is the success case here; any other value is shown through
            // ErrorMaps and ends the wait.
            if (error == 1)
            {
                clientData clientData = new clientData
                {
                    api = "bankcashout",
                    logId = reOut.logId,
                    clientOrderId = billInput.clientOrderId
                };
                MarketMgr.Ins.BuyProduct(cashout.cpid, pack.ProductId.ToString(), total, MIUtils.JsonGet(clientData));

            } else
            {
                 textMsg.text = GameData.ErrorMaps.GetDesc("bankcashout", error);
                CloseWait();
            }
        });

    }
    /// <summary>
    /// Closes the wait for every reply but shows the popup only for error code 0.
    /// </summary>
    public void OnBuyProductResp(string productId, byte extra_data_type, string extra_data, ushort errorCode)
    {
        CloseWait();
        if (errorCode == 0)
        {
            MessageMgr.ShowPopup(GameData.LanguageData.FixMessID.ThongBaoId, 20024, null, MessageMgr.MsgType.Ok, null);
        }
        else
        {
        }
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

}
