/*
 * Runs the mini slot's bet and currency controls on top of SlotGameMgr. OnStart loads the
 * "MiniSlots" machine and wires three bet buttons and two currency buttons. A currency switch
 * calls SetMoneyType and, when that succeeds, SetBetData lays the matching services onto the bet
 * buttons by rising minBet and selects the cheapest. After each successful switch, only the button
 * of the active currency stays visible. Currency switches are refused with a popup while a spin
 * runs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using KBEngine;

namespace BE
{
    public class MiniSlotViet : SlotGameMgr
    {
        public UnityEngine.UI.Button  icon1k;
        public UnityEngine.UI.Button  icon5k;
        public UnityEngine.UI.Button  icon10k;
        /// <summary>
        /// Ids of the services shown on icon1k, icon5k and icon10k, in that order. The OnButton
        /// handlers pass them to SetBetServceId.
        /// </summary>
        int sid1, sid2, sid3;
        public Button btnRuby;
        public Button btnBac;

        [SerializeField] private GameObject xephangPrefab;
        [SerializeField] private GameObject huongDanPrefab;
        [SerializeField] private GameObject infoPrefab;


        public override void OnStart()
        {

            GameData.Slot.Machine machine = GameData.Slot.Machine.GetItem("MiniSlots");
            isScense = false;
            SetSlotData(machine);

            icon1k.onClick.RemoveAllListeners();
            icon5k.onClick.RemoveAllListeners();
            icon10k.onClick.RemoveAllListeners();
            icon1k.onClick.AddListener(() => { OnButton1K(); });
            icon5k.onClick.AddListener(() => { OnButton5K(); });
            icon10k.onClick.AddListener(() => { OnButton10K(); });

            // btnRuby calls SetMoneyGold and btnBac calls SetMoneyCash. Each switch shows only the
            // button of the new currency, so clicking the visible button always moves to the other
            // currency.
            btnRuby.onClick.RemoveAllListeners();
            btnBac.onClick.RemoveAllListeners();
            btnRuby.onClick.AddListener(() => { SetMoneyGold(); });
            btnBac.onClick.AddListener(() => { SetMoneyCash(); });

        }
        public override void OnUpdate()
        {

        }

        /// <summary>
        /// A successful switch to Cash_Ruby rebuilds the bets, then leaves only btnRuby visible. A
        /// failed switch shows a popup naming myMachine.sceneName and changes neither the buttons
        /// nor the bets.
        /// </summary>
        public void SetMoneyCash()
        {
            if (Slot.InSpin)
            {
                MessageMgr.ShowPopup(GameData.LanguageData.ClientString.id_20003
                , GameData.LanguageData.ClientString.id_20004, null, MessageMgr.MsgType.Ok);
                return;
            }
            if (SetMoneyType(CARDDEF.MONEY.Cash_Ruby) > -1)
            {
                SetBetData();
                btnRuby.gameObject.SetActive(true);
                btnBac.gameObject.SetActive(false);
            }
            else
            {
                MessageMgr.ShowPopup(GameData.LanguageData.ClientString.id_20003
                    , GameData.LanguageData.ClientString.id_20009
                    , new object[] { myMachine.sceneName }, MessageMgr.MsgType.Ok);
            }
        }

        public void SetMoneyGold()
        {
            if (Slot.InSpin)
            {
                MessageMgr.ShowPopup(GameData.LanguageData.ClientString.id_20003
                , GameData.LanguageData.ClientString.id_20004, null, MessageMgr.MsgType.Ok);
                return;
            }
            if (SetMoneyType(CARDDEF.MONEY.Gold_Xu_Bac) > -1)
            {
                SetBetData();
                btnRuby.gameObject.SetActive(false);
                btnBac.gameObject.SetActive(true);
            }
            else
            {
                MessageMgr.ShowPopup(GameData.LanguageData.ClientString.id_20003
                , GameData.LanguageData.ClientString.id_20009
                , new object[] { myMachine.sceneName }, MessageMgr.MsgType.Ok);
            }

        }
        /// <summary>
        /// Same layout as the full-screen popup helper, but the parent comes from
        /// GetCanvas(UIModuleType.Popup). A null prefab or canvas skips the spawn.
        /// </summary>
        private void OpenPrefab(GameObject prefab)
        {
            Transform canvas = SingletonMonoBehaviour<UIManager>.Instance.GetCanvas(UIManager.UIModuleType.Popup);
            if (prefab != null && canvas != null)
            {
                GameObject popup = Lean.LeanPool.Spawn(prefab);
                popup.transform.SetParent(canvas);
                var rectTransform = popup.GetComponent<RectTransform>();
                rectTransform.anchorMax = new Vector2(1, 1);
                rectTransform.anchorMin = new Vector2(0, 0);
                rectTransform.offsetMax = Vector2.zero;
                rectTransform.offsetMin = Vector2.zero;
                popup.transform.localScale = Vector3.one;
                popup.transform.localPosition = Vector3.zero;
                popup.transform.SetAsLastSibling();
            }
        }


        public void OnPressOpenXephang()
        {
            OpenPrefab(xephangPrefab);
        }

        // hướng dẫn 
        public void OnPressOpenHDSD()
        {
            OpenPrefab(huongDanPrefab);
        }

        // thông tin game 
        public void OnPressOpenInfo()
        {
            OpenPrefab(infoPrefab);
        }

        /// <summary>
        /// Prefers Cash_Ruby and falls back to Gold_Xu_Bac, so a machine with a usable Cash_Ruby
        /// service opens on that currency. If both calls fail, the bet and currency buttons are
        /// left untouched.
        /// </summary>
        protected override void OnSetSlotData()
        {
            if (SetMoneyType(CARDDEF.MONEY.Cash_Ruby) > -1)
            {
                SetBetData();
                btnRuby.gameObject.SetActive(true);
                btnBac.gameObject.SetActive(false);
            }
            else if (SetMoneyType(CARDDEF.MONEY.Gold_Xu_Bac) > -1)
            {
                SetBetData();
                btnRuby.gameObject.SetActive(false);
                btnBac.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Keeps only the services whose moneyType matches and sorts them by minBet. The first
        /// three go onto icon1k, icon5k and icon10k with formatted amounts; any more are dropped,
        /// and buttons without a service stay hidden.
        /// </summary>
        protected void SetBetData()
        {
            icon1k.gameObject.SetActive(false);
            icon5k.gameObject.SetActive(false);
            icon10k.gameObject.SetActive(false);

            List<GameData.Slot.Service> list = new List<GameData.Slot.Service>();
            foreach (var o in slotServices)
            {
                if (o.moneyType == moneyType)
                {
                    list.Add(o);
                }
            }
            list = list.OrderBy((o) => o.minBet).ToList();
            for (var i = 0; i < list.Count; i++)
            {
                if (i == 0)
                {
                    icon1k.transform.Find("Text").GetComponent<Text>().text = Utilities.formatMoney(list[i].minBet);
                    sid1 = list[i].id;
                    icon1k.gameObject.SetActive(true);
                }
                else if (i == 1)
                {
                    icon5k.transform.Find("Text").GetComponent<Text>().text = Utilities.formatMoney(list[i].minBet);
                    icon5k.gameObject.SetActive(true);
                    sid2 = list[i].id;
                }
                else if (i == 2)
                {
                    icon10k.transform.Find("Text").GetComponent<Text>().text = Utilities.formatMoney(list[i].minBet);
                    icon10k.gameObject.SetActive(true);
                    sid3 = list[i].id;
                }
            }
            // The cheapest tier is always selected after the buttons are rebuilt.
            OnButton1K();
        }

        /// <summary>
        /// The "icon" child marks the selected button; the other two marks are cleared before the
        /// service id is sent.
        /// </summary>
        public void OnButton1K()
        {
            icon1k.transform.Find("icon").gameObject.SetActive(true);
            icon5k.transform.Find("icon").gameObject.SetActive(false);
            icon10k.transform.Find("icon").gameObject.SetActive(false);
            SetBetServceId(sid1);
        }
        // 5k
        public void OnButton5K()
        {
            icon1k.transform.Find("icon").gameObject.SetActive(false);
            icon5k.transform.Find("icon").gameObject.SetActive(true);
            icon10k.transform.Find("icon").gameObject.SetActive(false);
            SetBetServceId(sid2);
        }
        // 10k
        public void OnButton10K()
        {
            icon1k.transform.Find("icon").gameObject.SetActive(false);
            icon5k.transform.Find("icon").gameObject.SetActive(false);
            icon10k.transform.Find("icon").gameObject.SetActive(true);
            SetBetServceId(sid3);
        }

        /// <summary>
        /// The spin button, the three bet buttons and both currency buttons are locked and unlocked
        /// together.
        /// </summary>
        public override void ButtonEnable(bool bEnable)
        {
            btnSpin.interactable = bEnable;
            icon1k.interactable = bEnable;
            icon5k.interactable = bEnable;
            icon10k.interactable = bEnable;
            btnRuby.interactable = bEnable;
            btnBac.interactable = bEnable;
        }
    }


}
