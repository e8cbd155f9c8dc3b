// Stand-in for the MainMenu scene (the lobby) and the prefabs it loads by name (see Scenes.cs): header, game tiles,
// mini-game host, jackpot board, chat, account popup (history, inbox, avatar tabs), event banner and message popup.
// Other areas add their parts through MainMenu_<Part>(UIManager ui); the pages' panels are "<page>Panel".
using System;
using System.Collections.Generic;
using GameData;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class Scenes
    {
        static UIManager Scene_MainMenu()
        {
            var ui = Ui(("MainMenuPage", true, new[] { typeof(MainMenuPanel) }),
                        ("MilestonePage", false, new Type[0]),
                        ("SlotGameMenuPage", false, new Type[0]),
                        ("GamePlayPage", false, new Type[0]),
                        ("WaitResponsePage", false, new Type[0]),
                        ("MessagePage", false, new Type[0]),
                        ("PopupPage", false, new[] { typeof(PopupTabManager) }));
            var root = ui.transform;
            // The room router lives on across scenes (DontDestroyOnLoad): only the first MainMenu makes it.
            if (BSingleton<UIGameMgr>.Instance == null) Obj("UIGameMgr", null, typeof(UIGameMgr), typeof(DragThresholdUtil));
            Obj("MiniGameMgr", root, typeof(MiniGameMgr));
            Obj("MailMgr", root, typeof(MailMgr));
            var content = Obj("ContentMgr", root, typeof(ContentMgr)).GetComponent<ContentMgr>();
            foreach (var key in new[] { "GameButton_Cell", "GameButton_Collumn", "GameButtonContanner", "FriendUIDetail" })
                content.contents.Add(new ContentMgr.ContentAssistantItem { objectName = key, go = Resources.Load<GameObject>(key) });

            var menu = Page(ui, "MainMenuPage");
            // Game pages: the page buttons and the tile menu.
            var cards = Obj("GameCardMenuPanel", menu, typeof(GameCardMenuPanel)).GetComponent<GameCardMenuPanel>();
            var buttons = new List<MainPageButton>();
            foreach (var page in new[] { GameButtonData.PageType.MainMenu, GameButtonData.PageType.MainRoom,
                                         GameButtonData.PageType.MainMiniGame, GameButtonData.PageType.MainSlot })
            {
                var b = Obj("Page" + page, cards.transform, typeof(Button), typeof(MainPageButton)).GetComponent<MainPageButton>();
                Obj("Label", b.transform, typeof(Text)).GetComponent<Text>().text = page.ToString();
                b.showPage = page;
                b.GetComponent<Button>().onClick.AddListener(b.ShowPage);
                buttons.Add(b);
            }
            Set(cards, "pageButtons", buttons.ToArray());
            Get<Transform>(cards, "ButtonTempList").gameObject.SetActive(false);

            // Mini-game drop-down: its tiles are copies of the game tile.
            var mini = Obj("MiniGameUI", menu, typeof(MiniGameUI)).GetComponent<MiniGameUI>();
            Set(mini, "miniGameButton", Resources.Load<GameObject>("GameButton_Cell"));
            Get<Toggle>(mini, "toglgtBtn").onValueChanged.AddListener(mini.OnPressMiniGameButton);

            // Header buttons and helpers.
            var header = menu.GetComponent<MainMenuPanel>();
            Get<Toggle>(header, "MusicOnOFF").onValueChanged.AddListener(_ => header.MUSICONOFF());
            Button(menu, "JackpotButton", typeof(JackpotButton), c => ((JackpotButton)c).OnClick());
            var chat = (ChatButton)Button(menu, "ChatButton", typeof(ChatButton), c => ((ChatButton)c).ChatClick());
            chat.fixChatId = 1;
            Button(menu, "EventsButton", typeof(EventsButton), c => ((EventsButton)c).OnClick());
            var hotLine = (hotLineUI)Button(menu, "hotLineUI", typeof(hotLineUI), c => ((hotLineUI)c).OnHotLineClick());
            // The number shows in the pop-out.
            hotLine.textHotLine.transform.SetParent(hotLine.recthotLine);
            Obj("UIScaleOnPress", menu, typeof(UIScaleOnPress));
            var more = Obj("MoreButtonUI", menu, typeof(MoreButtonUI)).GetComponent<MoreButtonUI>();
            Get<Toggle>(more, "toglgtBtn").onValueChanged.AddListener(more.OnPressButton);
            var permit = Obj("CashoutButton", menu, typeof(Button));
            permit.AddComponent<PermitItem>().permitNames = new List<string> { "BankCashout" };
            var dichvu = Obj("DichvuList", menu, typeof(DichvuList)).GetComponent<DichvuList>();
            var dichvuTabs = new List<Toggle>();
            foreach (var tab in new[] { DichvuList.TabEnum.Napthedt, DichvuList.TabEnum.Nganhang, DichvuList.TabEnum.Daily, DichvuList.TabEnum.Itunes })
            {
                var t = Obj("Tab" + tab, dichvu.transform, typeof(Toggle)).GetComponent<Toggle>();
                t.onValueChanged.AddListener(on => { if (on) dichvu.OpenTab(tab); });
                dichvuTabs.Add(t);
            }
            Set(dichvu, "toggles", dichvuTabs.ToArray());
            // Account popup buttons (PopupTabButton wires its own Button).
            foreach (var tab in new[] { PopupTabManager.TabEnum.History, PopupTabManager.TabEnum.Private, PopupTabManager.TabEnum.Store,
                                        PopupTabManager.TabEnum.Inbox, PopupTabManager.TabEnum.Avatar })
            {
                var b = Obj(tab + "Button", menu, typeof(Button), typeof(PopupTabButton)).GetComponent<PopupTabButton>();
                b.Tab = tab;
                b.subTab = PopupTabManager.SubTabEnum.None;
            }

            // Invite Facebook friends (its buttons are wired in its Start).
            Obj("MoibanMgr", menu, typeof(MoibanMgr));

            AccountPopup(ui);
            // The in-game web page, shown by name (ClientApp.OpenURL).
            Obj("WebView", ui.UImodules[2], typeof(UIPanel), typeof(CardWebView)).SetActive(false);
            return ui;
        }

        /// <summary>A child with a Button whose click calls the component's handler.</summary>
        static Component Button(Transform parent, string name, Type type, Action<Component> click)
        {
            var go = Obj(name, parent, typeof(Button), type);
            var c = go.GetComponent(type);
            go.GetComponent<Button>().onClick.AddListener(() => click(c));
            return c;
        }

        /// <summary>The account popup page: tab toggles, the history tab and the inbox tab (the other tabs are other areas').</summary>
        static void AccountPopup(UIManager ui)
        {
            var popup = Page(ui, "PopupPage").GetComponent<PopupTabManager>();
            var tabs = new List<Toggle>();
            var tabGroup = popup.gameObject.AddComponent<ToggleGroup>();
            foreach (var tab in new[] { PopupTabManager.TabEnum.History, PopupTabManager.TabEnum.Private, PopupTabManager.TabEnum.Store, PopupTabManager.TabEnum.Inbox })
            {
                var go = Obj("Tab" + tab, popup.transform, typeof(Toggle), typeof(PopupTabButton));
                go.GetComponent<Toggle>().group = tabGroup;
                go.GetComponent<PopupTabButton>().Tab = tab;
                go.GetComponent<PopupTabButton>().subTab = PopupTabManager.SubTabEnum.None;
                tabs.Add(go.GetComponent<Toggle>());
            }
            Set(popup, "toggles", tabs.ToArray());
            var exit = Get<GameObject>(popup, "exitButton").AddComponent<Button>();
            exit.onClick.AddListener(popup.ClosePopup);

            // History: one toggle per history type, five page buttons; the rows come from "HistoryItem".
            var history = Get<GameObject>(popup, "historyTabObject").AddComponent<HistoryMgr>();
            history.buttons = new List<HistoryTabButton>();
            var typeGroup = history.gameObject.AddComponent<ToggleGroup>();
            foreach (var type in new[] { HistoryMgr.Htype.PlayGold, HistoryMgr.Htype.PlayCash, HistoryMgr.Htype.TopupGold, HistoryMgr.Htype.TopupCash, HistoryMgr.Htype.PayCash })
            {
                var b = Obj("History" + type, history.transform, typeof(Toggle), typeof(HistoryTabButton)).GetComponent<HistoryTabButton>();
                // As in the prefab, the toggle is found on the object itself.
                b.toggleButton = null;
                b.GetComponent<Toggle>().group = typeGroup;
                b.type = type;
                b.subTab = (PopupTabManager.SubTabEnum)(int)type;
                Obj("Label", b.transform, typeof(Text)).GetComponent<Text>().text = type.ToString();
                history.buttons.Add(b);
            }
            history.lstPage = PageButtons(history.transform);

            // Inbox: mail rows from "MailItem", five page buttons, the claim button.
            var inbox = Get<GameObject>(popup, "inboxTabObject").AddComponent<HopthuTab>();
            inbox.prefabMailItem = Resources.Load<GameObject>("MailItem");
            inbox.lstPage = PageButtons(inbox.transform);
            Get<Button>(inbox, "btnNhan").onClick.AddListener(inbox.NhanItem);
            // The list (rows under the scroll view) and the detail: the mail's row, its text, the claim button, the captcha.
            Get<GameObject>(inbox, "contentList").transform.SetParent(Get<GameObject>(inbox, "scrollView").transform);
            var detail = Get<GameObject>(inbox, "mailDetail");
            foreach (var part in new[] { "itemDetail", "txtDetail", "btnNhan", "captchaMgr" })
                Get<Component>(inbox, part).transform.SetParent(detail.transform);
            detail.SetActive(false);
            foreach (var tab in new[] { "avatarTabObject", "historyTabObject", "privateTabObject", "storeTabObject", "inboxTabObject", "changePassObject" })
                Get<GameObject>(popup, tab).SetActive(false);
            // As in a Unity scene, the popup wakes with the scene (its manager is found by others) and UIManager hides it.
            popup.gameObject.SetActive(true);
        }

        static List<PageNumberItem> PageButtons(Transform parent)
        {
            var list = new List<PageNumberItem>();
            for (int i = 1; i <= 5; i++)
            {
                var item = Obj("Page" + i, parent, typeof(Button), typeof(PageNumberItem)).GetComponent<PageNumberItem>();
                item.ID = i;
                // The highlight of the current page.
                item.Actived.sprite = Resources.Load<Sprite>("Buttons/page_active");
                item.Actived.gameObject.SetActive(false);
                // Shown once the list knows its page count.
                item.gameObject.SetActive(false);
                item.GetComponent<Button>().onClick.AddListener(item.ButtonClick);
                list.Add(item);
            }
            return list;
        }

        static GameObject Prefab_FriendUIDetail() => Obj("FriendUIDetail", null, typeof(FriendsUIView));

        static GameObject Prefab_HistoryItem() => Obj("HistoryItem", null, typeof(HistoryListItemView), typeof(HistoryInfoButton));

        static GameObject Prefab_MailItem() => Obj("MailItem", null, typeof(MailItemUI));

        /// <summary>The chat window: input, text, scrollbar (send: `call ChatMgr.SendMsg`).</summary>
        static GameObject Prefab_ChatUI() => Obj("ChatUI", null, typeof(ChatMgr));

        /// <summary>The jackpot board (a mini game): a scrolling list of JackpotPanelItem rows (its bet tabs:
        /// `call JackpotUIPanelMgr.On1000Click true`), dragged by MiniGameDrag.</summary>
        static GameObject Prefab_JackpotUIPanel()
        {
            var go = Obj("JackpotUIPanel", null, typeof(JackpotUIPanelMgr), typeof(MiniGameDrag));
            Obj("RectView", go.transform);
            var mgr = go.GetComponent<JackpotUIPanelMgr>();
            var scroll = Obj("Scroll", go.transform, typeof(ScrollRect));
            Set(mgr, "parrentContent", scroll.transform);
            var row = Obj("JackpotItem", go.transform, typeof(JackpotPanelItem));
            row.SetActive(false);
            Set(mgr, "jackpotItemObject", row);
            return go;
        }

        /// <summary>The event banner panel (Next/Back/OnClick are its buttons: `call ViewEventImage.Next`).</summary>
        static GameObject Prefab_ViewEventImage() => Obj("ViewEventImage", null, typeof(UIPanel), typeof(ViewEventImage), typeof(DragUIElement));

        /// <summary>The panel of a page of the scene's UIManager.</summary>
        public static Transform Page(UIManager ui, string page) => ui.pages.Find(p => p.name == page).panels[0].transform;

        /// <summary>A game tile: image, names, info lines, open button (its click is `call GameButtonItem[<ImageUrl>].OpenGame`).</summary>
        static GameObject Tile(string name)
        {
            var go = Obj(name, null, typeof(GameButtonItem));
            var item = go.GetComponent<GameButtonItem>();
            var info = Get<GameObject>(item, "infoObj");
            foreach (var line in new[] { "textinfo1", "textinfo2", "textinfo3", "textinfo4" })
                Get<Text>(item, line).transform.SetParent(info.transform);
            info.SetActive(false);
            var downloading = Get<GameObject>(item, "downloading");
            item.imgDownloading.transform.SetParent(downloading.transform);
            Get<Text>(item, "loadPercent").transform.SetParent(downloading.transform);
            downloading.SetActive(false);
            var please = Get<GameObject>(item, "please_download");
            Obj("Label", please.transform, typeof(Text)).GetComponent<Text>().text = "Tải về";
            please.SetActive(false);
            return go;
        }

        static GameObject Prefab_GameButton_Cell() => Tile("GameButton_Cell");
        static GameObject Prefab_GameButton_Collumn() => Tile("GameButton_Collumn");

        static GameObject Prefab_GameButtonContanner()
        {
            var go = Obj("GameButtonContanner", null, typeof(CanvasGroup), typeof(GridLayoutGroup), typeof(GameButtonContanner));
            go.GetComponent<GameButtonContanner>().gridGroup = go.GetComponent<GridLayoutGroup>();
            return go;
        }

        /// <summary>The popup box (its buttons: `call MessagePopup.OnButtonOk` / OnButtonCancel / OnButtonClose).</summary>
        static GameObject Prefab_MessagePopup() => Obj("MessagePopup", null, typeof(UIPanel), typeof(MessagePopup));
    }

    /// <summary>Stand-in for the history row prefab's inspector wiring: its info button's click goes to OnInfoClick.</summary>
    public sealed class HistoryInfoButton : MonoBehaviour
    {
        void Awake()
        {
            var row = GetComponent<HistoryListItemView>();
            row.btnInfo.onClick.AddListener(row.OnInfoClick);
        }
    }
}
