// Stand-in for the store's and the lucky spin's parts of the MainMenu scene (the account popup's Store tab, the WebView
// panel, the free-spin button) and the store prefabs the game loads by name: the pages MarketTab opens, the package
// tiles, the bought-card view (see Scenes.cs).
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
            var group = store.AddComponent<ToggleGroup>();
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
                button.GetComponent<Toggle>().group = group;
            }
        }

        /// <summary>The lobby's free-spin button (the lucky spin's daily pool).</summary>
        static void MainMenu_Roulette(UIManager ui)
        {
            var spin = Obj("FreeSpinButton", Page(ui, "MainMenuPage"), typeof(Button), typeof(FreeSpinButton));
            spin.GetComponent<Button>().onClick.AddListener(spin.GetComponent<FreeSpinButton>().OnFreeSpin);
        }

        static GameObject Prefab_BankTopup() => StorePrefab("BankTopup", typeof(BankTopup));

        static GameObject Prefab_BankCashout()
        {
            var page = StorePrefab("BankCashout", typeof(BankCashout));
            var cashout = page.GetComponent<BankCashout>();
            // The bank picker and the branch field sit in the parts the page shows or hides.
            Get<Dropdown>(cashout, "drpBankCode").transform.SetParent(Get<GameObject>(cashout, "bankobj").transform);
            Get<InputField>(cashout, "inputBrand").transform.SetParent(Get<GameObject>(cashout, "brandobj").transform);
            return page;
        }

        static GameObject Prefab_VNCard() => StorePrefab("VNCard", typeof(VNCard));

        static GameObject Prefab_VNGetCard() => StorePrefab("VNGetCard", typeof(VNGetCard), typeof(VNGetCardWiring));

        /// <summary>The SMS page with its package rows (as many as the config has SMS packages, and one spare).</summary>
        static GameObject Prefab_SmsCharge()
        {
            var page = StorePrefab("SmsCharge", typeof(SmsChargeUI));
            for (int i = 0; i < 2; i++)
            {
                var row = Obj("Row" + i, page.transform, typeof(smschargeItemUI)).GetComponent<smschargeItemUI>();
                Obj("Text", row.btnClick.transform, typeof(Text));
            }
            return page;
        }

        static GameObject Prefab_CardInfoItem() => StorePrefab("CardInfoItem", typeof(CardInfoitem));

        static GameObject Prefab_CardInfoItem_Mini() => StorePrefab("CardInfoItem_Mini", typeof(CardInfoitem));

        static GameObject Prefab_ViewCard() => StorePrefab("ViewCard", typeof(UIPanel), typeof(ViewCardUI));

        static GameObject Prefab_ViewCardInfo() => StorePrefab("ViewCardInfo", typeof(ViewCardInfoUI));

        /// <summary>
        /// A prefab root made inactive before its components, so their Awake/OnEnable run only in the copies the game
        /// makes (an asset's copy starts active), never in the template.
        /// </summary>
        static GameObject StorePrefab(string name, params System.Type[] components)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            foreach (var t in components) go.AddComponent(t);
            return go;
        }
    }

    /// <summary>Stand-in for the buy-card prefab's inspector wiring: the provider dropdown and the quantity input call the page.</summary>
    public sealed class VNGetCardWiring : MonoBehaviour
    {
        void Awake()
        {
            var page = GetComponent<VNGetCard>();
            Scenes.Get<Dropdown>(page, "drpProvider").onValueChanged.AddListener(page.OnLoaiTheChange);
            Scenes.Get<InputField>(page, "inputNumber").onValueChanged.AddListener(page.OnSoLuongValueChange);
        }
    }
}
