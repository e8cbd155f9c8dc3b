// Stand-in for the slot machine scene (slot1), the mini game prefabs MiniGameMgr loads (MiniPoker, MiniSlots) and the
// reel symbol prefabs (see Scenes.cs): the panels the slot managers drive, the lists they index and the inspector's
// button wiring.
using System;
using BE;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class Scenes
    {
        static UIManager Scene_slot1()
        {
            // The machine stays live under its pages: the history page (PopupSlotPage) only covers it.
            var ui = Ui(("DefaultPage", true, new Type[0]),
                        ("PopupSlotPage", false, new[] { typeof(UIHistory) }));
            var mgr = Obj("SceneSlotGame", ui.UImodules[0], typeof(SceneSlotGame)).GetComponent<SceneSlotGame>();
            SlotPanels(mgr);
            mgr.btnSpin.onClick.AddListener(mgr.OnButtonSpin);
            mgr.btnLines.onClick.AddListener(mgr.OnButtonLines);
            mgr.btnMaxLine.onClick.AddListener(mgr.OnButtonMaxLine);
            mgr.btnBet.onClick.AddListener(mgr.OnButtonBet);
            mgr.btnchoibac.onClick.AddListener(mgr.OnButtonChoiBac);
            mgr.btnMenu.onClick.AddListener(mgr.BackToMenu);
            mgr.toggleAutoSpin.onValueChanged.AddListener(mgr.AutoSpinToggled);

            // The bet picker: BangCuoc holds choncuoc, into which OpenChoncuoc clones the btnchoncuoc template.
            mgr.choncuoc.SetParent(mgr.BangCuoc.transform);
            var templates = Obj("templates", mgr.transform);
            templates.SetActive(false);
            mgr.btnchoncuoc.AddComponent<SelectBetSlot>();
            mgr.btnchoncuoc.transform.SetParent(templates.transform);

            // The bonus game panel is what OnShowBonus shows: stage one 5 boxes, stage two 3, then the result.
            var bonus = mgr.uIBonusgame;
            Set(mgr, "ShowBonusGame", bonus.gameObject);
            bonus.gameObject.SetActive(false);
            (bonus.buttons_game1, bonus.show_game1, bonus.disable_game1, bonus.end_game1, bonus.money_bonusgame1) = Boxes(bonus.Bonusgame1.transform, 5);
            (bonus.button_game2, bonus.show_game2, bonus.disable_game2, bonus.end_game2, bonus.money_bonusgame2) = Boxes(bonus.Bonusgame2.transform, 3);
            bonus.Bonusgame2.SetActive(false);
            bonus.Money_RECEIVE.transform.SetParent(bonus.PanelResultMiniGame.transform);
            bonus.PanelResultMiniGame.SetActive(false);

            // The slot's own history page: 5 rows and 5 page buttons.
            var history = ui.pages.Find(p => p.name == "PopupSlotPage").panels[0].GetComponent<UIHistory>();
            mgr.HisMgr.gameObject.SetActive(false);
            mgr.HisMgr = history;
            for (int i = 0; i < 5; i++)
                history.lstViews.Add(Obj("Row" + i, history.transform, typeof(UIHistoryItem)).GetComponent<UIHistoryItem>());
            for (int i = 1; i <= 5; i++)
                history.lstPage.Add(Obj("Page" + i, history.transform, typeof(PageNumberItem)).GetComponent<PageNumberItem>());
            return ui;
        }

        /// <summary>Panels every slot manager shows on demand start hidden; the win effects carry their name as a label.</summary>
        static void SlotPanels(SlotGameMgr mgr)
        {
            Set(mgr, "ShowFree", mgr.uIFreeSpin.gameObject);
            mgr.FreeText.transform.SetParent(mgr.ShowFree.transform);
            mgr.ShowFree.SetActive(false);
            mgr.uIBonusgame.gameObject.SetActive(false);
            foreach (Component panel in new Component[] { mgr.uISGOption, mgr.uISGShop, mgr.uISGPayTable, mgr.uISGSplash })
                panel.gameObject.SetActive(false);
            foreach (var effect in new[] { "HugeEffect", "NormalEffect", "JackpotEffect", "EffectMiniSlot", "NormalEffect_MiniSlot" })
                ((Transform)typeof(SlotGameMgr).GetField(effect, Field).GetValue(mgr)).gameObject.AddComponent<Text>().text = effect;
        }

        static (Button[], GameObject[], GameObject[], GameObject[], Text[]) Boxes(Transform stage, int n)
        {
            var buttons = new Button[n];
            var open = new GameObject[n];
            var cover = new GameObject[n];
            var end = new GameObject[n];
            var money = new Text[n];
            for (int i = 0; i < n; i++)
            {
                var box = Obj("Box" + i, stage, typeof(Button));
                buttons[i] = box.GetComponent<Button>();
                open[i] = Obj("Open", box.transform, typeof(Text));
                open[i].GetComponent<Text>().text = "Open";
                open[i].SetActive(false);
                cover[i] = Obj("Cover", box.transform);
                end[i] = Obj("End", box.transform, typeof(Text));
                end[i].GetComponent<Text>().text = "End";
                end[i].SetActive(false);
                money[i] = Obj("Money", box.transform, typeof(Text)).GetComponent<Text>();
            }
            return (buttons, open, cover, end, money);
        }

        static GameObject Prefab_MiniPoker()
        {
            var (root, mp) = Mini<MiniPoker>("MiniPoker");
            foreach (var button in new[] { mp.icon1k, mp.icon10k, mp.icon100k })
                BetButton(button);
            mp.btnRuby.isOn = true;
            mp.nohu.gameObject.AddComponent<Text>().text = "nohu";
            // Mini Poker deals one row of five cards.
            mp.Slot.RowCount = 1;
            root.AddComponent<MiniPokerToggles>();
            return root;
        }

        static GameObject Prefab_MiniSlots()
        {
            var (root, msv) = Mini<MiniSlotViet>("MiniSlots");
            foreach (var button in new[] { msv.icon1k, msv.icon5k, msv.icon10k })
                BetButton(button);
            return root;
        }

        /// <summary>A mini game's root with its manager and its buttons' wiring, built inside an inactive holder so nothing of the template runs.</summary>
        static (GameObject, T) Mini<T>(string name) where T : SlotGameMgr
        {
            var holder = new GameObject(name + "Template");
            holder.SetActive(false);
            var root = Obj(name, holder.transform, typeof(T), typeof(MiniGameButtons));
            var mgr = root.GetComponent<T>();
            SlotPanels(mgr);
            return (root, mgr);
        }

        /// <summary>A bet level button: its amount "Text" and its selected mark "icon", as the mini games look them up.</summary>
        static void BetButton(Button button)
        {
            Obj("Text", button.transform, typeof(Text));
            Obj("icon", button.transform);
        }

        static GameObject Prefab_symbol_1() => SymbolPrefab("symbol_1", "Wild");
        static GameObject Prefab_symbol_2() => SymbolPrefab("symbol_2", "Cherry");
        static GameObject Prefab_symbol_3() => SymbolPrefab("symbol_3", "Bell");

        static GameObject SymbolPrefab(string name, string label)
        {
            var go = Obj(name, null, typeof(Text));
            go.GetComponent<Text>().text = label;
            return go;
        }
    }

    /// <summary>Stand-in for a mini game prefab's inspector wiring: spin as in slot1, and the window's close button.</summary>
    public class MiniGameButtons : MonoBehaviour
    {
        public Button btnClose;

        void Awake()
        {
            var mgr = GetComponent<SlotGameMgr>();
            mgr.btnSpin.onClick.AddListener(mgr.OnButtonSpin);
            btnClose.onClick.AddListener(mgr.BackToMenu);
        }
    }

    /// <summary>Stand-in for the Mini Poker prefab's inspector wiring: the Ruby/Bac toggles switch the currency.</summary>
    public class MiniPokerToggles : MonoBehaviour
    {
        void Awake()
        {
            var mp = GetComponent<MiniPoker>();
            mp.btnRuby.onValueChanged.AddListener(on => { if (on) mp.SetMoneyCash(); });
            mp.btnBac.onValueChanged.AddListener(on => { if (on) mp.SetMoneyGold(); });
        }
    }
}
