// Stand-in for the store's part of the MainMenu scene (the account popup's Store tab and the WebView panel) and the
// store prefabs the game loads by name: the pages MarketTab opens, the package tiles, the bought-card view (see Scenes.cs).
using KBEngine;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class Scenes
    {
        /// <summary>The store buttons: page prefab (also its permit name), the sub-tab that picks it, its label.</summary>
        static readonly (string prefab, PopupTabManager.SubTabEnum subTab, string title)[] StoreButtons =
        {
            ("VNCard", PopupTabManager.SubTabEnum.Store_NapRuby, "Nạp thẻ"),
            ("BankTopup", PopupTabManager.SubTabEnum.Store_NapBac, "Nạp ngân hàng"),
            ("SmsCharge", PopupTabManager.SubTabEnum.Store_Daily, "Nạp SMS"),
            ("VNGetCard", PopupTabManager.SubTabEnum.Store_MuaThe, "Mua thẻ"),
            ("BankCashout", PopupTabManager.SubTabEnum.Store_Cashout, "Đổi thưởng"),
        };

        /// <summary>
        /// The account popup's Store tab (the lobby's PopupTabManager.storeTabObject) gets MarketTab with one toggle button
        /// per page; the popup canvas gets the WebView panel the checkout opens in.
        /// </summary>
        static void MainMenu_Store(UIManager ui)
        {
            var popups = ui.GetCanvas(UIManager.UIModuleType.Popup);
            var web = Obj("WebView", popups, typeof(UIPanel), typeof(CardWebView));
            web.SetActive(false);

            var tabs = ui.GetComponentInChildren<PopupTabManager>(true);
            if (tabs == null) return;
            var store = Get<GameObject>(tabs, "storeTabObject");
            store.AddComponent<MarketTab>();
            foreach (var (prefab, subTab, title) in StoreButtons)
            {
                var button = Obj("Button" + prefab, store.transform, typeof(Toggle));
                var item = button.AddComponent<MarketButtonItem>();
                // The toggle is the button's own (Awake wires it), not a placeholder.
                Object.Destroy(item.toggleButton.gameObject);
                item.toggleButton = null;
                item.prefabName = prefab;
                item.subTab = subTab;
                item.MoneyType = CARDDEF.MONEY.NONE;
                item.textTitle.text = title;
            }
        }

        static GameObject Prefab_BankTopup() => Obj("BankTopup", null, typeof(BankTopup));

        static GameObject Prefab_BankCashout()
        {
            var page = Obj("BankCashout", null, typeof(BankCashout));
            var cashout = page.GetComponent<BankCashout>();
            // The bank picker and the branch field sit in the parts the page shows or hides.
            Get<Dropdown>(cashout, "drpBankCode").transform.SetParent(Get<GameObject>(cashout, "bankobj").transform);
            Get<InputField>(cashout, "inputBrand").transform.SetParent(Get<GameObject>(cashout, "brandobj").transform);
            return page;
        }

        static GameObject Prefab_VNCard() => Obj("VNCard", null, typeof(VNCard));

        static GameObject Prefab_VNGetCard() => Obj("VNGetCard", null, typeof(VNGetCard));

        /// <summary>The SMS page with its package rows (as many as the config has SMS packages, and one spare).</summary>
        static GameObject Prefab_SmsCharge()
        {
            var page = Obj("SmsCharge", null, typeof(SmsChargeUI));
            for (int i = 0; i < 2; i++)
            {
                var row = Obj("Row" + i, page.transform, typeof(smschargeItemUI)).GetComponent<smschargeItemUI>();
                Obj("Text", row.btnClick.transform, typeof(Text));
            }
            return page;
        }

        static GameObject Prefab_CardInfoItem() => Obj("CardInfoItem", null, typeof(CardInfoitem));

        static GameObject Prefab_CardInfoItem_Mini() => Obj("CardInfoItem_Mini", null, typeof(CardInfoitem));

        static GameObject Prefab_ViewCard() => Obj("ViewCard", null, typeof(UIPanel), typeof(ViewCardUI));

        static GameObject Prefab_ViewCardInfo() => Obj("ViewCardInfo", null, typeof(ViewCardInfoUI));
    }
}
