// Stand-in for the prefabs of the small tables (Tai Xiu with its dice rig and popups, High-Low, Bau Cua) and the
// ChanLeScene, as the game loads them by name (see Scenes.cs). Labels on result markers stand for their images.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace Player
{
    public static partial class Scenes
    {
        /// <summary>An inactive root for a prefab template: its behaviours wake only in the game's copies.</summary>
        static GameObject TxTemplate(string name, params Type[] components)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            foreach (var t in components) go.AddComponent(t);
            return go;
        }

        /// <summary>A child carrying a Text with the given label.</summary>
        static Text TxLabel(string name, Transform parent, string text)
        {
            var label = Obj(name, parent, typeof(Text)).GetComponent<Text>();
            label.text = text;
            return label;
        }

        /// <summary>Gives a wired placeholder object a Text with the given label.</summary>
        static void TxLabelled(GameObject go, string text) => (go.GetComponent<Text>() ?? go.AddComponent<Text>()).text = text;

        static T[] TxChildren<T>(Transform parent, string prefix, int count) where T : Component
        {
            var list = new T[count];
            for (int i = 0; i < count; i++)
                list[i] = Obj(prefix + i, parent, typeof(T)).GetComponent<T>();
            return list;
        }

        // ---- Tai Xiu (MiniGames/TaiXiu/TaiXiu) ----

        static GameObject Prefab_TaiXiu()
        {
            var root = TxTemplate("TaiXiu", typeof(UITaiXiuProcess), typeof(UITaiXiuManager), typeof(MiniGameDragTaiXiu));
            var tx = root.GetComponent<UITaiXiuManager>();
            Set(tx, "Dice3DPrefab", Resources.Load<GameObject>("TaiXiuDice3D"));
            Set(tx, "soiCauPrefab", Resources.Load<GameObject>("TaiXiuSoiCau"));
            Set(tx, "chitietPhien", Resources.Load<GameObject>("TaiXiuChiTietPhien"));
            Set(tx, "xephangPrefab", Resources.Load<GameObject>("TaiXiuXepHang"));
            Set(tx, "huongDanPrefab", Resources.Load<GameObject>("TaiXiuHuongDan"));
            Set(tx, "infoPrefab", Resources.Load<GameObject>("TaiXiuInfo"));
            foreach (var field in new[] { "Dice3DPrefab", "soiCauPrefab", "chitietPhien", "xephangPrefab", "huongDanPrefab", "infoPrefab" })
                UnityEngine.Object.DestroyImmediate(root.transform.Find(field).gameObject);
            // The score's countdown is shown inside a box the game hides and shows as a whole.
            var scoreBox = Obj("ScoreBox", root.transform);
            tx.timerTextScoring.transform.SetParent(scoreBox.transform);
            TxLabelled(Get<GameObject>(tx, "taiTransform"), "TÀI");
            TxLabelled(Get<GameObject>(tx, "xiuTransform"), "XỈU");
            var notes = Obj("Notes", root.transform);
            for (int i = 0; i < 10; i++)
            {
                var note = Obj("Note" + i, notes.transform, typeof(NoteLuotUIView)).GetComponent<NoteLuotUIView>();
                TxLabelled(note.LuotTai, "T");
                TxLabelled(note.LuotXiu, "X");
                TxLabelled(note.border, "?");
                note.gameObject.SetActive(false);
                tx.lstNotes.Add(note);
            }
            return root;
        }

        /// <summary>The dice rig: a camera, its drag child holding DiceMgr and three DiceMaster dice.</summary>
        static GameObject Prefab_TaiXiuDice3D()
        {
            var root = TxTemplate("Dice3D", typeof(Camera));
            var drag = Obj("DiceDrag", root.transform, typeof(DiceMgr));
            var mgr = drag.GetComponent<DiceMgr>();
            var dice = new GameObject[3];
            for (int i = 0; i < 3; i++)
                dice[i] = Obj("Die" + (i + 1), drag.transform, typeof(DiceMaster.Thrower), typeof(DiceMaster.Spinner), typeof(DiceMaster.Dice));
            Set(mgr, "dieces", dice);
            mgr.configList.Add(Resources.Load<TaixiuConfig>("GameConfiguration/TaixiuConfig"));
            return root;
        }

        static GameObject Prefab_TaiXiuSoiCau()
        {
            var root = TxTemplate("TaiXiuSoiCau", typeof(SoicauMgr));
            var sc = root.GetComponent<SoicauMgr>();
            // Rows of the per-die chart: die value v sits at y = 40 v.
            var rows = Obj("DiceRows", root.transform).transform;
            var dices = new Transform[6];
            for (int v = 1; v <= 6; v++)
            {
                dices[v - 1] = Obj("dice" + v, rows).transform;
                dices[v - 1].localPosition = new Vector3(0, 40 * v, 0);
            }
            Set(sc, "dices", dices);
            foreach (var nodes in new[] { "Nodes1", "Nodes2", "Nodes3" })
            {
                var parent = Get<Transform>(sc, nodes);
                for (int i = 0; i < 20; i++)
                    Obj("n" + i, parent).transform.localPosition = new Vector3(-400 + 40 * i, 0, 0);
            }
            Get<Transform>(sc, "score3").localPosition = new Vector3(0, -150, 0);
            Get<Transform>(sc, "score18").localPosition = new Vector3(0, 150, 0);
            foreach (var marker in new[] { "taiprefab", "xiuprefab" })
            {
                var go = Get<GameObject>(sc, marker);
                go.AddComponent<Text>();
                go.SetActive(false);
            }
            return root;
        }

        static GameObject Prefab_TaiXiuChiTietPhien()
        {
            var root = TxTemplate("TaiXiuChiTietPhien", typeof(ChiTietPhienMgr));
            var ct = root.GetComponent<ChiTietPhienMgr>();
            Set(ct, "lstTai", TxChildren<ChietTietPhienListUIView>(Obj("TaiRows", root.transform).transform, "Tai", 5));
            Set(ct, "lstXiu", TxChildren<ChietTietPhienListUIView>(Obj("XiuRows", root.transform).transform, "Xiu", 5));
            foreach (var (field, text) in new[] { ("btnRubby", "Ruby"), ("btnXu", "Xu") })
            {
                var button = Get<Button>(ct, field);
                button.gameObject.AddComponent<Image>();
                TxLabel("Text", button.transform, text);
            }
            var mats = new List<Sprite>();
            for (int v = 1; v <= 6; v++) mats.Add(Resources.Load<Sprite>("TaiXiu/dice" + v));
            Set(ct, "mats", mats);
            TxLabelled(Get<Transform>(ct, "taiTransform").gameObject, "TÀI");
            TxLabelled(Get<Transform>(ct, "xiuTransform").gameObject, "XỈU");
            ct.pages = new List<PageNumberItem>(TxChildren<PageNumberItem>(Obj("Pages", root.transform).transform, "Page", 5));
            return root;
        }

        static GameObject Prefab_TaiXiuXepHang()
        {
            var root = TxTemplate("TaiXiuXepHang", typeof(XepHangTaiXiuMgr));
            TxLabel("Title", root.transform, "Xếp hạng");
            return root;
        }

        static GameObject Prefab_TaiXiuHuongDan() => TxClosablePopup("TaiXiuHuongDan", "Hướng dẫn");

        static GameObject Prefab_TaiXiuInfo() => TxClosablePopup("TaiXiuInfo", "Thông tin");

        static GameObject TxClosablePopup(string name, string title)
        {
            var root = TxTemplate(name, typeof(ClosePopup));
            var close = root.GetComponent<ClosePopup>();
            UnityEngine.Object.DestroyImmediate(Get<GameObject>(close, "go"));
            Set(close, "go", root);
            TxLabel("Title", root.transform, title);
            return root;
        }

        /// <summary>The dice rig's drag anchor follows the main camera's screen point, so the menu needs one.</summary>
        static void MainMenu_TaiXiu(UIManager ui)
        {
            if (GameObject.FindGameObjectWithTag("MainCamera") == null)
                Obj("Main Camera", null, typeof(Camera)).tag = "MainCamera";
        }

        // ---- High-Low (MiniGames/HighLow/HighLow) ----

        static GameObject Prefab_HighLow()
        {
            var root = TxTemplate("HighLow", typeof(UIHighLowManager));
            var hl = root.GetComponent<UIHighLowManager>();
            var aces = Obj("Aces", root.transform).transform;
            Set(hl, "A_ObjectFront", TxChildren<Transform>(aces, "AceFront", 3).Select(t => t.gameObject).ToArray());
            Set(hl, "A_ObjectAfter", TxChildren<Transform>(aces, "AceBack", 3).Select(t => t.gameObject).ToArray());
            var history = Get<Transform>(hl, "historyTrans");
            for (int i = 0; i < 8; i++)
                Obj("Card" + i, history, typeof(Text), typeof(Image)).SetActive(false);
            return root;
        }

        // ---- Bau Cua (MiniGames/BauCua/BauCua) ----

        static GameObject Prefab_BauCua()
        {
            var root = TxTemplate("BauCua", typeof(UIBauCuaMgr));
            TxLabel("Title", root.transform, "Bầu Cua");
            return root;
        }

        // ---- Chan Le (scene ChanLeScene) ----

        static UIManager Scene_ChanLeScene()
        {
            // Seats: one template per seat position, pooled by ContentMgr as "Player0".."Player3".
            var content = Obj("ContentMgr", null, typeof(ContentMgr)).GetComponent<ContentMgr>();
            var seats = Obj("Seats", content.transform);
            seats.SetActive(false);
            for (int i = 0; i < 4; i++)
            {
                var seat = Obj("Seat" + i, seats.transform, typeof(PlayerChanLeManager));
                var label = Get<GameObject>(seat.GetComponent<PlayerChanLeManager>(), "plusSubPrefab");
                label.AddComponent<Text>();
                label.SetActive(false);
                content.contents.Add(new ContentMgr.ContentAssistantItem { go = seat, objectName = "Player" + i });
            }

            var ui = Ui(("GamePlayPage", true, new[] { typeof(UIChanLeManager), typeof(UIChanLeProcess) }));
            var table = ui.GetComponentInChildren<UIChanLeManager>(true);
            var places = Obj("Places", table.transform).transform;
            Set(table, "playerPos", TxChildren<Transform>(places, "Pos", 4));
            var discs = Obj("Discs", table.transform).transform;
            table.DiaImageList = TxChildren<Image>(discs, "Disc", 4);
            table.spriteDia = new[] { Resources.Load<Sprite>("ChanLe/dia_trang"), Resources.Load<Sprite>("ChanLe/dia_do") };
            // Messages show over the table, which stays up.
            var message = new UIManager.Page { name = "MessagePage" };
            message.panels.Add(table.GetComponent<UIPanel>());
            ui.pages.Add(message);
            // The panel list as the scene saves it, so pages can be shown while the scene wakes.
            ui.panels.AddRange(ui.GetComponentsInChildren<UIPanel>(true));
            return ui;
        }
    }
}
