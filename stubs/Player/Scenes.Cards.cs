// Stand-in for the card tables' scenes and prefabs (see Scenes.cs): the MainMenu's room picker (MilistonePanel on the
// MilestonePage), the Ba Cay scene "BaCayScene" and the Tien Len scene "TLMN" with their seats, cards and effects, and
// the inspector wiring of their buttons. Button labels and marker texts only make the state readable on the screen.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class Scenes
    {
        /// <summary>The MilestonePage's room picker (its rooms: `call MilistonePanel.OpenBank 201`) and buy-in dialog.</summary>
        static void MainMenu_Cards(UIManager ui)
        {
            var page = ui.pages.Find(p => p.name == "MilestonePage");
            if (page == null || page.panels[0].GetComponentInChildren<MilistonePanel>(true) != null) return;
            var panel = page.panels[0].gameObject.AddComponent<MilistonePanel>();
            Set(panel, "RoomTypeButtonPrefs", CardTemplate("ItemMilestone", typeof(ItemMilestone)));
            CardLabel(Get<Button>(panel, "InitXu").gameObject, "Xu");
            CardLabel(Get<Button>(panel, "InitRuby").gameObject, "Ruby");
            var bank = Get<GameObject>(panel, "bankObj");
            foreach (var field in new[] { "btnDecreaseMoney", "btnIncreaseMoney", "btnOK", "btnCancel", "btnAutoCharge", "curMoney",
                                          "MinMoney", "MaxMoney", "selectMoney", "sliderbar" })
                Get<Component>(panel, field).transform.SetParent(bank.transform);
            bank.SetActive(false);
        }

        // ---------------- Ba Cay ----------------

        static UIManager Scene_BaCayScene()
        {
            var ui = CardUi("GamePlayPage", "BetPage", "BetedPage", "NanBaiPage", "DanhGaPage", "DanhBienPage");
            var table = Obj("Table", ui.UImodules[0]);
            var content = Obj("ContentMgr", table.transform, typeof(ContentMgr)).GetComponent<ContentMgr>();
            var seat = CardTemplate("BaCaySeat", typeof(PlayerManager));
            BaCaySeat(seat.GetComponent<PlayerManager>());
            for (int i = 0; i < 4; i++) CardContent(content, "Player" + i, seat);
            foreach (var effect in new[] { "AnGa", "AnChuong", "PhatLuong", "CaNhaSangTien", "Thang", "Thua" })
                CardContent(content, effect, CardLabel(CardTemplate(effect), effect));

            var slider = Obj("betSliderManager", table.transform, typeof(betSliderManager)).GetComponent<betSliderManager>();
            var mgr = Obj("UIBacayManager", table.transform, typeof(UIBacayManager)).GetComponent<UIBacayManager>();
            Set(mgr, "playerPos", CardSeats(table.transform));
            // BetPage: the bet slider with its presets and the bet button.
            var bet = Page(ui, "BetPage");
            foreach (var field in new[] { "slider", "currentValueText", "cuoc1Text", "cuoc2Text", "cuoc3Text" })
                Get<Component>(slider, field).transform.SetParent(bet);
            Get<Text>(slider, "AllInText").transform.SetParent(Obj("AllIn", bet).transform);
            slider.slider.onValueChanged.AddListener(_ => slider.onChangeSliderBet());
            CardLabel(Get<Button>(mgr, "DatCuocButton").gameObject, "Đặt cược").transform.SetParent(bet);
            // NanBaiPage: the own three cards and the reveal button; DanhGaPage: the pot bet.
            var nanBai = Page(ui, "NanBaiPage");
            Set(mgr, "cardArr", CardImages(Obj("Cards", nanBai).transform, 3));
            CardLabel(Get<Button>(mgr, "latBaiButton").gameObject, "Lật bài").transform.SetParent(nanBai);
            CardLabel(Get<Button>(mgr, "gopGaButton1").gameObject, "Đánh gà").transform.SetParent(Page(ui, "DanhGaPage"));
            CardLabel(Get<Button>(mgr, "menuButton").gameObject, "Rời bàn");
            Obj("UIBaCayProcess", table.transform, typeof(UIBaCayProcess));
            return ui;
        }

        /// <summary>A Ba Cay seat: three cards, side-bet buttons (small, large) with their sprites, marker texts.</summary>
        static void BaCaySeat(PlayerManager seat)
        {
            Set(seat, "cardArr", CardImages(Obj("Cards", seat.transform).transform, 3));
            Set(seat, "normalBien", CardSprite("bien_normal"));
            Set(seat, "choosenBien", CardSprite("bien_choosen"));
            Set(seat, "normalBienSprite", CardSprite("bien_normal"));
            Set(seat, "receivedBienSprite", CardSprite("bien_received"));
            Set(seat, "acceptedBienSprite", CardSprite("bien_accepted"));
            Set(seat, "plusSubPrefab", CardTemplate("PlusSub", typeof(Text)));
            CardLabel(Get<Button>(seat, "ButtonDanhBienNho").gameObject, "");
            CardLabel(Get<Button>(seat, "ButtonDanhBienLon").gameObject, "");
            var accepted = Obj("AcceptedBien", seat.transform);
            Get<Text>(seat, "acceptedDanhBienText").transform.SetParent(accepted.transform);
            Get<Text>(seat, "acceptedDanhBienText").text = "Đã nhận biên";
            accepted.SetActive(false);
            Get<Text>(seat, "scoreText").transform.SetParent(Get<GameObject>(seat, "scoreImage").transform);
            CardLabel(Get<GameObject>(seat, "chuongObject"), "Chương");
            CardLabel(Get<GameObject>(seat, "gaObject"), "Gà");
            CardLabel(Get<GameObject>(seat, "iconExitObject"), "Rời bàn");
        }

        // ---------------- Tien Len ----------------

        static UIManager Scene_TLMN()
        {
            var ui = CardUi("GamePlayPage");
            var table = Obj("Table", ui.UImodules[0]);
            var content = Obj("ContentMgr", table.transform, typeof(ContentMgr)).GetComponent<ContentMgr>();
            CardContent(content, "Player0", TlmnSeat(typeof(TLMNMyPlayer), 40f));
            var other = TlmnSeat(typeof(TLMNOtherPlayer), 10f);
            for (int i = 1; i < 4; i++) CardContent(content, "Player" + i, other);
            foreach (var result in new[] { "Thang", "Thua", "Thangtrang", "ThuaCong", "Thui" })
                CardContent(content, result, CardLabel(CardTemplate(result), result));

            var split = Obj("SplitCardMgr", table.transform, typeof(SplitCardMgr)).GetComponent<SplitCardMgr>();
            var card = CardTemplate("Card", typeof(Image), typeof(Button), typeof(Outline), typeof(TLMNCardHandle), typeof(CardButton));
            Set(split, "cardPrefab", card);

            var mgr = Obj("UITLMNManager", table.transform, typeof(UITLMNManager)).GetComponent<UITLMNManager>();
            Set(mgr, "playerPos", CardSeats(table.transform));
            // The seat prefab at 0 becomes myPlayer; the placeholder must not stand in for it.
            UnityEngine.Object.Destroy(mgr.myPlayer.gameObject);
            mgr.myPlayer = null;
            // Play, sort, cancel and pass, each a ButtonControl button in its own panel, wired as in the inspector.
            var buttons = new (string control, string panel, string label, Action click)[]
            {
                ("btnDanhbai", "DanhbaiPanel", "Đánh bài", mgr.OnClickDanhbai), ("btnXaobai", "XaobaiPanel", "Xếp bài", mgr.OnClickXaoBai),
                ("btnBochon", "BochonPanel", "Bỏ chọn", mgr.OnClickBochon), ("btnBoluot", "BoluotPanel", "Bỏ lượt", mgr.OnClickBoluot),
            };
            foreach (var (control, panelField, label, click) in buttons)
            {
                var go = Get<ButtonControl>(mgr, control).gameObject;
                go.AddComponent<Image>();
                go.AddComponent<Button>().onClick.AddListener(() => click());
                CardLabel(go, label);
                var panel = Get<GameObject>(mgr, panelField);
                go.transform.SetParent(panel.transform);
                panel.SetActive(false);
            }
            Obj("UITienLenMNProcess", table.transform, typeof(UITienLenMNProcess));
            return ui;
        }

        /// <summary>A Tien Len seat: its cards row (cards `spacing` apart), the pass and exit markers and the card count.</summary>
        static GameObject TlmnSeat(Type kind, float spacing)
        {
            var go = CardTemplate(kind.Name, kind);
            var seat = (TLMNPlayer)go.GetComponent(kind);
            seat.XDistance = spacing;
            seat.XDirection = 1;
            typeof(TLMNPlayer).GetField("plusSubPrefab", Field).SetValue(seat, CardTemplate("PlusSub", typeof(Text)));
            CardLabel((GameObject)typeof(TLMNPlayer).GetField("objBoLuot", Field).GetValue(seat), "Bỏ lượt");
            CardLabel(seat.iconExitObject, "Rời bàn");
            seat.textNumberCard.transform.SetParent(Obj("NumberCard", go.transform).transform);
            return go;
        }

        // ---------------- shared ----------------

        /// <summary>
        /// A table scene's UIManager: the given pages (the first is the default) and the MessagePage, which leaves every
        /// other panel as it is (the table's one-line message is MessageMgr's text, outside the pages).
        /// </summary>
        static UIManager CardUi(params string[] pages)
        {
            var list = new List<(string, bool, Type[])>();
            for (int i = 0; i < pages.Length; i++) list.Add((pages[i], i == 0, new Type[0]));
            list.Add(("MessagePage", false, new Type[0]));
            var ui = Ui(list.ToArray());
            var message = ui.pages.Find(p => p.name == "MessagePage");
            foreach (var page in ui.pages)
                if (page != message) message.ignoring_panels.AddRange(page.panels);
            return ui;
        }

        /// <summary>Four seat anchors "Seat0".."Seat3" (0 is the local player's).</summary>
        static Transform[] CardSeats(Transform table)
        {
            var seats = new Transform[4];
            for (int i = 0; i < 4; i++) seats[i] = Obj("Seat" + i, table).transform;
            return seats;
        }

        static Image[] CardImages(Transform parent, int count)
        {
            var cards = new Image[count];
            for (int i = 0; i < count; i++) cards[i] = Obj("Card" + i, parent, typeof(Image)).GetComponent<Image>();
            return cards;
        }

        static void CardContent(ContentMgr content, string key, GameObject prefab) =>
            content.contents.Add(new ContentMgr.ContentAssistantItem { objectName = key, go = prefab });

        /// <summary>An inactive-parented template the game clones (its own Awake/OnEnable wait for the clone).</summary>
        static GameObject CardTemplate(string name, params Type[] components)
        {
            var holder = new GameObject("prefabs");
            holder.SetActive(false);
            return Obj(name, holder.transform, components);
        }

        /// <summary>Gives the object a Text showing the text: its own, or a "Label" child for a button or a graphic.</summary>
        static GameObject CardLabel(GameObject go, string text)
        {
            bool own = go.GetComponent<Graphic>() == null && go.GetComponent<Selectable>() == null;
            (own ? go.AddComponent<Text>() : Obj("Label", go.transform, typeof(Text)).GetComponent<Text>()).text = text;
            return go;
        }

        static Sprite CardSprite(string name) => Sprite.Create(new Texture2D(2, 2) { name = name }, new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));
    }

    /// <summary>Stand-in for the card prefab's inspector wiring: its Button's click goes to TLMNCardHandle.OnClickCard.</summary>
    public sealed class CardButton : MonoBehaviour
    {
        void Awake() => GetComponent<Button>().onClick.AddListener(GetComponent<TLMNCardHandle>().OnClickCard);
    }
}
