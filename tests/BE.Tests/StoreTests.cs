// Store: top-up by bank, card and SMS, cash-out, buying and viewing cards (issue 8).
// The Player's typed commands, after a login of an account given the store pages' permissions (before logging in:
// "permit store01 VNCard BankTopup SmsCharge VNGetCard BankCashout"):
//   click PopupTabButton[StoreButton].targetButton          (the account popup's Store tab; card top-up opens first)
//   call MarketTab.OpenTab Store_NapBac | Store_Daily | Store_MuaThe | Store_Cashout    (bank, SMS, buy cards, cash-out)
//   bank:     set BankTopup.inputName "Nguyen Van A" / inputEmail / inputMobile / set CaptchaMgr.inputCapcha "NNNN" / call BankTopup.Nap
//   cash-out: set BankCashout.inputPrice 200000 / call BankCashout.OnPriceEndEdit "" / set inputSTK, inputCTK / call BankCashout.CashOut
//   card:     set VNCard.inputSerial / inputCode / set CaptchaMgr.inputCapcha "NNNN" / call VNCard.NapThe
//   buy:      set VNGetCard.inputNumber 2 / call VNGetCard.MuaThe ; from a bought card: call ViewCardInfoUI.Nap
//   SMS:      click smschargeItemUI[Row0].btnClick (again to copy the text)
// and the game server's answers: push OpenUIChargeResp 7i64 0u16 / push GetOrderIDResp "702" "ORD1" "S1" 600i32 0u16 /
// push OnChargeResp "ORD1" 50000i32 1u8 0u16 "..." / push OnBuyProductResp "301" 1u8 "VTT|serial|code|expiry" 0u16.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameData;
using Player;
using Servers;
using UnityEngine;
using Xunit;
using static Game;

/// <summary>
/// Each test boots a host, logs in through Enter, opens one page with Open, drives it with typed
/// commands and answers its GetOrderIDReq with Order. Until host.Web.Billing.Paid is set, a bill
/// ends with text 2416 on screen; after it is set, the flow goes on to checkout, buying or the
/// charge answer.
/// </summary>
public class StoreTests
{
    /// <summary>
    /// Enter grants all of these names when allowed, and SwitchAccount gives the same list to the
    /// second account.
    /// </summary>
    static readonly string[] Pages = { "VNCard", "BankTopup", "SmsCharge", "VNGetCard", "BankCashout" };

    /// <summary>Logs in "store01", given the store pages' permissions on the web stand-in when allowed, and opens the Store tab.</summary>
    static Commands Enter(ServerHost host, bool allowed = true)
    {
        // No event banner: opening by itself 5 s after login, it would close the account popup.
        host.Web.GameConfig["Events"] = new Newtonsoft.Json.Linq.JArray();
        // The permits are added before Game.Login, so they are already in place when the session
        // starts.
        var account = host.Accounts.Add("store01", "secret01");
        if (allowed) account.Permits.AddRange(Pages);
        Game.Login(host, "store01", "secret01");
        var run = new Commands(host, TextWriter.Null);
        run.Run("click PopupTabButton[StoreButton].targetButton");
        // A short run lets the Store tab open before the caller sends its next command.
        Runner.Run(0.3);
        return run;
    }

    /// <summary>Opens a store page through its sub-tab's button and waits until it is shown.</summary>
    static T Open<T>(Commands run, string subTab) where T : MonoBehaviour
    {
        run.Run("call MarketTab.OpenTab " + subTab);
        // Waits both for MarketTab to finish loading and for the page to exist. FindObjectOfType
        // only finds active objects, so a page hidden by an earlier tab does not count.
        Assert.True(Runner.RunUntil(() => !MarketTab.Instance.isLoading && UnityEngine.Object.FindObjectOfType<T>() != null, 10), Commands.Screen());
        return UnityEngine.Object.FindObjectOfType<T>();
    }

    /// <summary>The server's order answer for the last GetOrderIDReq.</summary>
    static void Order(ServerHost host, string orderId, string shortId = "S1")
    {
        Assert.True(Runner.RunUntil(() => Calls(host, "GetOrderIDReq").Count > 0, 10));
        // The product id is taken from the newest order request and echoed in the answer, so the
        // answer matches the request the page is waiting on.
        string product = (string)Calls(host, "GetOrderIDReq").Last().args[0];
        host.Game.Push("GetOrderIDResp", product, orderId, shortId, 600, (ushort)0);
    }

    /// <summary>
    /// Counts the requests the billing server has received. A count of zero shows that a form was
    /// rejected before billing.
    /// </summary>
    static int Billed(ServerHost host) => host.Web.Billing.Requests.Count;

    [Fact]
    public void Store_gate_asks_the_game_config_and_the_user_permission()
    {
        var host = Game.Boot();
        try
        {
            // Without permits the Store tab still opens, but every page button stays hidden.
            Enter(host, allowed: false);
            Assert.True(UnityEngine.Object.FindObjectOfType<MarketTab>() != null, Commands.Screen());
            Assert.All(UnityEngine.Object.FindObjectsOfType<MarketButtonItem>(true), b => Assert.False(b.gameObject.activeSelf));
            // Calling OpenTab directly, past the hidden buttons, must still open no page.
            new Commands(host, TextWriter.Null).Run("call MarketTab.OpenTab VNGetCard true null");
            Runner.Run(0.3);
            Assert.Null(UnityEngine.Object.FindObjectOfType<VNCard>());
            Assert.Null(UnityEngine.Object.FindObjectOfType<VNGetCard>());
        }
        finally { Game.Stop(host); }

        // Second case: the account holds every permit, but the game config switches VNGetCard off.
        host = Game.Boot();
        try
        {
            host.Web.GameConfig["Permits"]["VNGetCard"] = false;
            var run = Enter(host);
            // Passing true includes inactive objects, so hidden buttons are found too.
            var buttons = UnityEngine.Object.FindObjectsOfType<MarketButtonItem>(true);
            Assert.False(buttons.Single(b => b.prefabName == "VNGetCard").gameObject.activeSelf);
            Assert.True(buttons.Single(b => b.prefabName == "BankCashout").gameObject.activeSelf);
            // The buy-card sub-tab falls back to the first allowed page.
            run.Run("call MarketTab.OpenTab Store_MuaThe");
            Assert.True(Runner.RunUntil(() => UnityEngine.Object.FindObjectOfType<VNCard>() != null, 10), Commands.Screen());
            Assert.Null(UnityEngine.Object.FindObjectOfType<VNGetCard>());
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Store_tab_opens_pages_by_sub_tab_and_button_and_reports_when_ready()
    {
        var host = Game.Boot();
        try
        {
            var run = Enter(host);
            // The Store tab opens card top-up (Store_NapRuby) with its package tiles.
            var card = Open<VNCard>(run, "Store_NapRuby");
            Assert.Contains("CardInfoItem(Clone)/textMenhgia: 100.000 VNĐ", Commands.Screen());
            // A new page is opened once: one captcha asked.
            Assert.True(Runner.RunUntil(() => Calls(host, "OpenUIChargeReq").Count > 0, 10));
            Runner.Run(0.3);
            // After a further run the count must still be one, so the page did not ask a second
            // time.
            Assert.Single(Calls(host, "OpenUIChargeReq"));
            Open<VNGetCard>(run, "Store_MuaThe");
            // Switching pages hides the earlier page instead of destroying it. The card reference
            // stays valid and is checked again below.
            Assert.False(card.gameObject.activeSelf);

            // A button with a currency sets the store's currency and opens its page again for it.
            run.Run("set MarketButtonItem[ButtonBankTopup].MoneyType Gold_Xu_Bac");
            run.Run("set MarketButtonItem[ButtonBankTopup].toggleButton true");
            Assert.True(Runner.RunUntil(() => UnityEngine.Object.FindObjectOfType<BankTopup>() != null, 10));
            Assert.Equal(KBEngine.CARDDEF.MONEY.Gold_Xu_Bac, MarketMgr.Ins.MoneyType);

            bool opened = false;
            // Opening from code with a callback checks that the callback fires and that the hidden
            // VNCard page is shown again.
            MarketTab.Instance.OpenTab("VNCard", false, () => opened = true);
            Assert.True(Runner.RunUntil(() => opened && !MarketTab.Instance.isLoading, 10));
            Assert.True(card.gameObject.activeInHierarchy);
            // UnityHost.Exceptions collects errors raised during the run; an empty list means the
            // flow raised none.
            Assert.Empty(UnityHost.Exceptions);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Bank_top_up_asks_a_captcha_and_an_order_then_billing_opens_the_checkout_when_paid()
    {
        var host = Game.Boot();
        try
        {
            var run = Enter(host);
            var captcha = Open<BankTopup>(run, "Store_NapBac").captchaMgr;
            Assert.True(Runner.RunUntil(() => Calls(host, "OpenUIChargeReq").Count > 0, 10));
            // The answer carries 7, and the same 7 is passed to host.Web.CaptchaCode below to get
            // the code to type.
            host.Game.Push("OpenUIChargeResp", 7L, (ushort)0);
            // The captcha image has loaded once its sprite is set. The form is filled only after
            // that.
            Assert.True(Runner.RunUntil(() => captcha.imageSmall.overrideSprite != null, 20), Commands.Screen());
            run.Run("set BankTopup.inputName \"Nguyen Van A\"");
            run.Run("set BankTopup.inputEmail \"a@example.vn\"");
            // The number is typed with spaces; the billing request below must carry it without
            // them.
            run.Run("set BankTopup.inputMobile \"0912 345 678\"");
            // Quoted: a bare code such as 0936 would be read as the number 936.
            run.Run("set CaptchaMgr.inputCapcha \"" + host.Web.CaptchaCode("7") + "\"");
            run.Run("call BankTopup.Nap");
            // The second package (100.000) is picked by default.
            Assert.True(Runner.RunUntil(() => Calls(host, "GetOrderIDReq").Count == 1, 10), Commands.Screen());
            // Product 702 is the order for the package picked by default.
            Assert.Equal("702", Calls(host, "GetOrderIDReq")[0].args[0]);
            Order(host, "ORD1");
            Shows(Lang(2416));
            // Even though billing answers with text 2416, the request already holds the api name
            // and the mobile number without spaces.
            Assert.Contains("\"api\":\"bankcharge\"", host.Web.Billing.Requests.Last());
            Assert.Contains("\"mobile\":\"0912345678\"", host.Web.Billing.Requests.Last());

            // With billing paid, a second Nap makes a new order, and the checkout view opens on
            // that order's id.
            host.Web.Billing.Paid = true;
            run.Run("call BankTopup.Nap");
            Assert.True(Runner.RunUntil(() => Calls(host, "GetOrderIDReq").Count == 2, 10));
            Order(host, "ORD2");
            Assert.True(Runner.RunUntil(() => CardWebView.Instance != null && CardWebView.Instance.isActiveAndEnabled, 10), Commands.Screen());
            Assert.Contains("checkout?order=ORD2", CardWebView.Instance.currentUrl);
            Assert.Empty(UnityHost.Exceptions);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Bank_top_up_checks_name_email_mobile_and_captcha_before_ordering()
    {
        var host = Game.Boot();
        try
        {
            var run = Enter(host);
            Open<BankTopup>(run, "Store_NapBac");
            // Each row sets one field. A nonzero code is the message expected when Nap is called
            // after that set, and a row with code 0 corrects the field so that the next check is
            // reached. Rows run in order, so earlier fields are already valid when a later one is
            // checked.
            var form = new (string field, string value, int code)[]
            {
                ("inputName", "Nguyen 7", 2402), ("inputName", "Nguyen Van A", 0),
                ("inputEmail", "a@b", 2403), ("inputEmail", "a@b.vn", 0),
                ("inputMobile", "091234567", 2404), ("inputMobile", "091234567890", 2404), ("inputMobile", "+84912345678", 0),
                ("CaptchaMgr.inputCapcha", "abc", 1113),
            };
            foreach (var (field, value, code) in form)
            {
                // A field name with a dot names its own component; any other field belongs to
                // BankTopup.
                run.Run("set " + (field.Contains('.') ? field : "BankTopup." + field) + " \"" + value + "\"");
                if (code == 0) continue;
                run.Run("call BankTopup.Nap");
                Shows(Lang(code));
                Ok(run);
            }
            // None of the rejected forms sent an order.
            Assert.Empty(Calls(host, "GetOrderIDReq"));

            // VIMO uses no bank: the order goes out without a bank code.
            run.Run("set CaptchaMgr.inputCapcha abcd");
            run.Run("set BankTopup.drpPaymendMethod 1");
            run.Run("call BankTopup.Nap");
            Assert.True(Runner.RunUntil(() => Calls(host, "GetOrderIDReq").Count == 1, 10));
            Order(host, "ORD1");
            Assert.True(Runner.RunUntil(() => Billed(host) == 1, 10));
            // The method is sent with an empty bank code.
            Assert.Contains("\"payment_method\":\"VIMO\",\"bank_code\":\"\"", host.Web.Billing.Requests.Last());
            Assert.Empty(UnityHost.Exceptions);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Cash_out_bills_then_buys_the_product_and_says_once_that_it_is_being_processed()
    {
        var host = Game.Boot();
        try
        {
            var run = Enter(host);
            // The server sets the player's cash, and the test waits until the client sees it,
            // since cash-out amounts are checked against it.
            host.Game.SetProperty("cash", 1000000L);
            Assert.True(Runner.RunUntil(() => ClientApp.thePlayer.cash == 1000000, 10));
            var page = Open<BankCashout>(run, "Store_Cashout");
            run.Run("set BankCashout.inputPrice 200000");
            run.Run("call BankCashout.OnPriceEndEdit \"\"");
            // 200000 x 1.2 = 240000, plus the 15000 fee, gives 255,000. The same amount is later
            // passed to BuyProductReq.
            Assert.Equal("255,000", page.textTotal.text);
            run.Run("set BankCashout.inputSTK \"0123456789\"");
            run.Run("set BankCashout.inputCTK \"NGUYEN VAN A\"");
            run.Run("call BankCashout.CashOut");
            Assert.True(Runner.RunUntil(() => page.textMsg.text == Lang(2416), 10), page.textMsg.text);
            Assert.Contains("\"api\":\"bankcashout\"", host.Web.Billing.Requests.Last());
            // Billing was not paid, so no product is bought.
            Assert.Empty(Calls(host, "BuyProductReq"));

            host.Web.Billing.Paid = true;
            run.Run("call BankCashout.CashOut");
            Assert.True(Runner.RunUntil(() => Calls(host, "BuyProductReq").Count == 1, 10));
            var buy = Calls(host, "BuyProductReq")[0].args;
            // The product is bought for the total of 255000. The fourth argument carries the
            // bankcashout billing text.
            Assert.Equal(new object[] { "cashout", "901", 255000 }, buy.Take(3).ToArray());
            Assert.Contains("\"api\":\"bankcashout\"", (string)buy[3]);
            host.Game.Push("OnBuyProductResp", "901", (byte)0, "", (ushort)0);
            Shows(Lang(20024));
            Ok(run);
            // The wait's 5 s notice was cancelled by the answer.
            UnityHost.Step(6);
            Runner.Run(0.2);
            Assert.DoesNotContain(Lang(20024), Commands.Screen());
            Assert.Empty(UnityHost.Exceptions);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Cash_out_checks_the_amount_against_cash_and_the_form()
    {
        var host = Game.Boot();
        try
        {
            var run = Enter(host);
            host.Game.SetProperty("cash", 300000L);
            Assert.True(Runner.RunUntil(() => ClientApp.thePlayer.cash == 300000, 10));
            var page = Open<BankCashout>(run, "Store_Cashout");
            run.Run("call BankCashout.CashOut");
            // An empty form is rejected first with text 2410.
            Assert.Equal(Lang(2410), page.textMsg.text);
            // Each amount gives its own message. For 260000, 1.2 x 260000 = 312000 is more than
            // the 300000 cash.
            foreach (var (amount, text) in new[] { ("99000", 2406), ("260000", 2407), ("150500", 2408) })
            {
                run.Run("set BankCashout.inputPrice " + amount);
                run.Run("call BankCashout.OnPriceEndEdit \"\"");
                Assert.Equal(Lang(text), page.textMsg.text);
            }
            // 1.2 x 240000 = 288000 fits the cash; the total adds the 15000 floor fee.
            run.Run("set BankCashout.inputPrice 240000");
            run.Run("call BankCashout.OnPriceEndEdit \"\"");
            // 240000 x 1.2 = 288000, plus 15000, gives 303,000.
            Assert.Equal("303,000", page.textTotal.text);
            run.Run("call BankCashout.CashOut");
            // Each missing field is reported in turn as it is filled: account number, then holder
            // name, then the branch for option 1.
            Assert.Equal(Lang(2411), page.textMsg.text);
            run.Run("set BankCashout.inputSTK \"0123456789\"");
            run.Run("call BankCashout.CashOut");
            Assert.Equal(Lang(2412), page.textMsg.text);
            run.Run("set BankCashout.inputCTK \"NGUYEN VAN A\"");
            // A bank account also needs its branch.
            run.Run("set BankCashout.drpPaymendMethod 1");
            run.Run("call BankCashout.CashOut");
            Assert.Equal(Lang(2413), page.textMsg.text);
            // No invalid form reached billing.
            Assert.Equal(0, Billed(host));
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Card_top_up_orders_bills_and_shows_the_charge_answer_clearing_the_form()
    {
        var host = Game.Boot();
        try
        {
            var run = Enter(host);
            var page = Open<VNCard>(run, "Store_NapRuby");
            run.Run("set VNCard.inputSerial \"10000000001\"");
            run.Run("set VNCard.inputCode \"1000000000001\"");
            run.Run("set CaptchaMgr.inputCapcha abcd");
            run.Run("call VNCard.NapThe");
            Assert.True(Runner.RunUntil(() => Calls(host, "GetOrderIDReq").Count == 1, 10));
            // The order request carries product 201 as its first argument and the typed captcha as
            // its third.
            Assert.Equal(new object[] { "201", "abcd" }, new[] { Calls(host, "GetOrderIDReq")[0].args[0], Calls(host, "GetOrderIDReq")[0].args[2] });
            Order(host, "ORD1");
            Shows(Lang(2416));
            // The default provider's partner name goes into the billing request.
            Assert.Contains("\"partner\":\"VTT\"", host.Web.Billing.Requests.Last());
            Ok(run);

            host.Web.Billing.Paid = true;
            run.Run("call VNCard.NapThe");
            Assert.True(Runner.RunUntil(() => Calls(host, "GetOrderIDReq").Count == 2, 10));
            Order(host, "ORD2");
            Assert.True(Runner.RunUntil(() => Billed(host) == 2, 10));
            // The charge answer for ORD2 shows its message and clears the serial and code inputs.
            host.Game.Push("OnChargeResp", "ORD2", 50000, (byte)1, (ushort)0, "Nạp thẻ thành công");
            Shows("Nạp thẻ thành công");
            var inputs = Commands.Screen();
            Assert.Contains("VNCard(Clone)/inputSerial = \"\"", inputs);
            Assert.Contains("VNCard(Clone)/inputCode = \"\"", inputs);
            Assert.Empty(UnityHost.Exceptions);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Card_top_up_checks_serial_and_code_per_provider_and_the_captcha()
    {
        var host = Game.Boot();
        try
        {
            var run = Enter(host);
            Open<VNCard>(run, "Store_NapRuby");
            // Viettel (VTT): serial 11-15, code 13-15; Mobifone (VMS): serial 8-15, code 12 or 14.
            var cases = new (int provider, string serial, string code, string captcha, int text)[]
            {
                (0, "1000000001", "1000000000001", "abcd", 2414), (0, "10000000001", "100000000001", "abcd", 2414),
                (1, "10000001", "1000000000001", "abcd", 2414), (1, "10000001", "10000000000001", "ab", 1113),
            };
            foreach (var (provider, serial, code, captcha, text) in cases)
            {
                run.Run("set VNCard.drpProvider " + provider);
                run.Run("set VNCard.inputSerial \"" + serial + "\"");
                run.Run("set VNCard.inputCode \"" + code + "\"");
                run.Run("set CaptchaMgr.inputCapcha " + captcha);
                run.Run("call VNCard.NapThe");
                Shows(Lang(text));
                Ok(run);
            }
            // No rejected case sent an order.
            Assert.Empty(Calls(host, "GetOrderIDReq"));
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Buying_cards_bills_buys_and_lists_them_and_a_viewed_card_fills_card_top_up()
    {
        var host = Game.Boot();
        try
        {
            var run = Enter(host);
            Open<VNGetCard>(run, "Store_MuaThe");
            run.Run("set VNGetCard.inputNumber 4");
            // Four cards are refused with text 2203 filled with 0 and 3. Two cards pass this
            // check.
            run.Run("call VNGetCard.MuaThe");
            Shows(Lang(2203, 0, 3));
            Ok(run);
            run.Run("set VNGetCard.inputNumber 2");
            // Two cards of the default value give a total of 120000.
            Assert.Contains("VNGetCard(Clone)/textTotal: 120000", Commands.Screen());
            run.Run("call VNGetCard.MuaThe");
            Shows(Lang(2416));
            Ok(run);

            host.Web.Billing.Paid = true;
            run.Run("call VNGetCard.MuaThe");
            Assert.True(Runner.RunUntil(() => Calls(host, "BuyProductReq").Count == 1, 10));
            // The buy carries the product name, product 301 and the quantity 2.
            Assert.Equal(new object[] { "getcard_50k", "301", 2 }, Calls(host, "BuyProductReq")[0].args.Take(3).ToArray());
            // The answer lists two cards split by commas, each as partner|serial|code|expiry.
            // Seeing the second card's serial shows that both were parsed.
            host.Game.Push("OnBuyProductResp", "301", (byte)1, "VTT|11111111111|2222222222222|31/12/2030,VMS|33333333|444444444444|31/12/2030", (ushort)0);
            Shows("ViewCardInfo(Clone)/textSerial: 33333333");
            Assert.Contains("ViewCardInfo(Clone)/partnerName: Viettel", Commands.Screen());

            // Nap on a viewed card switches to card top-up and fills in the first card's serial,
            // code and provider.
            run.Run("call ViewCardInfoUI.Nap");
            Assert.True(Runner.RunUntil(() => Commands.Screen().Contains("VNCard(Clone)/inputSerial = \"11111111111\""), 10), Commands.Screen());
            Assert.Contains("VNCard(Clone)/inputCode = \"2222222222222\"", Commands.Screen());
            Assert.Contains("VNCard(Clone)/drpProvider <Viettel>", Commands.Screen());
            Assert.Empty(UnityHost.Exceptions);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Buying_cards_lists_the_values_the_provider_takes_and_buys_the_one_picked()
    {
        var host = Game.Boot();
        try
        {
            var run = Enter(host);
            Open<VNGetCard>(run, "Store_MuaThe");
            // Mobifone cards come in 100.000 only.
            run.Run("set VNGetCard.drpProvider 1");
            Assert.Contains("VNGetCard(Clone)/drpMenhGia <100000>", Commands.Screen());
            Assert.Contains("VNGetCard(Clone)/textTotal: 120000", Commands.Screen());
            host.Web.Billing.Paid = true;
            run.Run("call VNGetCard.MuaThe");
            Assert.True(Runner.RunUntil(() => Calls(host, "BuyProductReq").Count == 1, 10));
            // The buy uses product 302 with quantity 1, and billing gets that partner and amount.
            Assert.Equal(new object[] { "getcard_100k", "302", 1 }, Calls(host, "BuyProductReq")[0].args.Take(3).ToArray());
            Assert.Contains("\"partner\":\"VMS\",\"amount\":100000", host.Web.Billing.Requests.Last());
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Sms_row_orders_shows_the_billing_error_or_the_sms_text_copies_it_and_reuses_the_cached_order()
    {
        var host = Game.Boot();
        try
        {
            var run = Enter(host);
            Open<SmsChargeUI>(run, "Store_Daily");
            // Before any order the row shows text 2238.
            Assert.Contains("Row0/textSMS: " + Lang(2238), Commands.Screen());
            run.Run("click smschargeItemUI[Row0].btnClick");
            Assert.True(Runner.RunUntil(() => Calls(host, "GetOrderIDReq").Count == 1, 10));
            Assert.Equal("401", Calls(host, "GetOrderIDReq")[0].args[0]);
            // The short id is what the SMS text is built from once billing is paid.
            Order(host, "ORD1", "AB12");
            Shows("Row0/textSMS: " + Lang(2416));

            host.Web.Billing.Paid = true;
            run.Run("click smschargeItemUI[Row0].btnClick");
            Assert.True(Runner.RunUntil(() => Calls(host, "GetOrderIDReq").Count == 2, 10));
            Order(host, "ORD2", "AB13");
            // The SMS text is built from the second order's short id, AB13.
            Shows("Row0/textSMS: Soạn <color=\"yellow\">RL NAP AB13</color> Gửi 9029");
            Assert.Contains("smscharge", host.Web.Billing.Requests.Last());
            // A click on a row already showing its text copies that text and does not order again;
            // the order count stays at 2 below.
            run.Run("click smschargeItemUI[Row0].btnClick");
            Assert.Equal("RL NAP AB13", UniPasteBoard.GetClipBoardString());
            // The charge answer shows though the SMS page leaves no callback.
            host.Game.Push("OnChargeResp", "ORD2", 10000, (byte)1, (ushort)0, "Nạp SMS thành công");
            Shows("Nạp SMS thành công");
            Ok(run);

            // Shown again, the row keeps the unexpired order without asking for a new one.
            Open<VNCard>(run, "Store_NapRuby");
            Open<SmsChargeUI>(run, "Store_Daily");
            Assert.Contains("RL NAP AB13", Commands.Screen());
            Assert.Equal(2, Calls(host, "GetOrderIDReq").Count);

            // Another account on the same device is not shown this account's order.
            run.Run("click PopupTabManager.exitButton");
            SwitchAccount(host, run, "store02", Pages);
            run.Run("click PopupTabButton[StoreButton].targetButton");
            Open<SmsChargeUI>(run, "Store_Daily");
            Assert.Contains("Row0/textSMS: " + Lang(2238), Commands.Screen());
            Assert.Empty(UnityHost.Exceptions);
        }
        finally { Game.Stop(host); }
    }
}
