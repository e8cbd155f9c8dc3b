/*
 * Runs the mini poker slot's bet and currency controls on top of SlotGameMgr. OnStart loads the
 * "MiniPoker" machine and wires three bet buttons. A currency choice, made through SetMoneyCash,
 * SetMoneyGold or OnSetSlotData, runs SetBetData, which fills those buttons from the matching
 * services and selects the cheapest one. Each bet button passes its service id to SetBetServceId.
 * While a spin runs, currency changes are refused with a popup and nohu is kept hidden; when the
 * spin ends, OnSpinEnd either shows nohu for a jackpot or writes a localized win message into
 * textInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using KBEngine;

namespace BE
{
    public class MiniPoker : SlotGameMgr
    {
        public Button icon1k;
        public Button icon10k;
        public Button icon100k;

        /// <summary>
        /// Service ids behind the three bet buttons, ordered from lowest minBet. SetBetData fills
        /// them and the OnButton handlers hand them to SetBetServceId.
        /// </summary>
        private int sid1, sid2, sid3;
        public Toggle btnRuby;
        public Toggle btnBac;
       
        private float WinShowAge = 0;
        private int WinShowBlinkCount = 2;
        private float WinShowPeriod = 1.2f;
        [SerializeField]
        public Transform nohu;

        [SerializeField] private GameObject xephangPrefab;
        [SerializeField] private GameObject huongDanPrefab;
        [SerializeField] private GameObject infoPrefab;

        /// <summary>
        /// Listeners are removed before they are added, so a repeated OnStart still leaves each bet
        /// button with a single handler.
        /// </summary>
        public override void OnStart()
        {
            isScense = false;
            SetSlotData(GameData.Slot.Machine.GetItem("MiniPoker"));
            icon1k.onClick.RemoveAllListeners();
            icon10k.onClick.RemoveAllListeners();
            icon100k.onClick.RemoveAllListeners();
            nohu.gameObject.SetActive(false);
            icon1k.onClick.AddListener(() =>
            {
                OnButton1K();
            });
            icon10k.onClick.AddListener(() =>
            {
                OnButton5K();
            });
            icon100k.onClick.AddListener(() =>
            {
                OnButton10K();
            });
        }
        public override void OnUpdate()
        {
           
            // This runs every frame, so a jackpot nohu from the last spin disappears as soon as
            // the next spin starts.
            if (Slot.InSpin)
            {
                 nohu.gameObject.SetActive(false);
            }
           
        }
       

        /// <summary>
        /// Switches the bet buttons to Cash_Ruby services. The switch is refused with a popup while
        /// a spin runs, so the currency stays fixed for that spin.
        /// </summary>
        public void SetMoneyCash()
        {
            if (Slot.InSpin) 
            { 
                MessageMgr.ShowPopup(GameData.LanguageData.ClientString.id_20003
                , GameData.LanguageData.ClientString.id_20004, null, MessageMgr.MsgType.Ok); return; 
            }
            // When SetMoneyType returns -1 or lower, the buttons are not rebuilt and a popup
            // formatted with myMachine.sceneName is shown instead.
            if (SetMoneyType(CARDDEF.MONEY.Cash_Ruby) > -1)
            {
                SetBetData();
            }
            else
            {
                MessageMgr.ShowPopup(GameData.LanguageData.ClientString.id_20003
                    , GameData.LanguageData.ClientString.id_20009
                    , new object[] { myMachine.sceneName }, MessageMgr.MsgType.Ok);
            }
        }

        /// <summary>
        /// Same flow as SetMoneyCash, but for Gold_Xu_Bac.
        /// </summary>
        public void SetMoneyGold()
        {
            if (Slot.InSpin) 
            { 
                MessageMgr.ShowPopup(GameData.LanguageData.ClientString.id_20003
                , GameData.LanguageData.ClientString.id_20004, null, MessageMgr.MsgType.Ok); return; 
            }
            if (SetMoneyType(CARDDEF.MONEY.Gold_Xu_Bac) > -1)
            {
                SetBetData();
            }
            else
            {
                MessageMgr.ShowPopup(GameData.LanguageData.ClientString.id_20003
                    , GameData.LanguageData.ClientString.id_20009
                    , new object[] { myMachine.sceneName }, MessageMgr.MsgType.Ok);
            }

        }
        /// <summary>
        /// The currency comes from the toggle that is on, and btnRuby is tried first. If btnRuby is
        /// on but Cash_Ruby fails, the Gold_Xu_Bac branch still runs when btnBac is also on. If
        /// neither toggle is on, nothing is rebuilt.
        /// </summary>
        protected override void OnSetSlotData()
        {
            if (btnRuby.isOn && SetMoneyType(CARDDEF.MONEY.Cash_Ruby) > -1)
            {
                SetBetData();
            }
            else if(btnBac.isOn && SetMoneyType(CARDDEF.MONEY.Gold_Xu_Bac) > -1)
            {
                SetBetData();
            }
        }
        /// <summary>
        /// Takes an instance from the LeanPool and stretches it over UImodules[1]. Anchors 0..1
        /// with zero offsets fill the parent, and SetAsLastSibling draws it above its siblings.
        /// Nothing happens if the prefab or the canvas is null.
        /// </summary>
        private void OpenPrefab(GameObject prefab)
        {
            Transform canvas = SingletonMonoBehaviour<UIManager>.Instance.UImodules[1];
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
        /// Hides all three buttons, then shows one per service of the current moneyType in
        /// ascending minBet order. Example: services with minBet 10000, 1000 and 100000 appear on
        /// icon1k, icon10k and icon100k as 1000, 10000 and 100000. A fourth service or more is
        /// ignored, and with fewer than three services the remaining buttons stay hidden.
        /// </summary>
        protected void SetBetData()
        {
            icon1k.gameObject.SetActive(false);
            icon10k.gameObject.SetActive(false);
            icon100k.gameObject.SetActive(false);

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
                    Text txt1k = icon1k.transform.Find("Text").GetComponent<Text>();
                    txt1k.text = Utilities.formatMoney(list[i].minBet);
                    // Amounts are drawn in red for Cash_Ruby and in white for any other currency.
                    txt1k.color = moneyType == CARDDEF.MONEY.Cash_Ruby ? Color.red : Color.white;

                    sid1 = list[i].id;
                    icon1k.gameObject.SetActive(true);
                }
                else if (i == 1)
                {
                    Text txt10k = icon10k.transform.Find("Text").GetComponent<Text>();
                    txt10k.text = Utilities.formatMoney(list[i].minBet);
                    txt10k.color = moneyType == CARDDEF.MONEY.Cash_Ruby ? Color.red : Color.white;
                    icon10k.gameObject.SetActive(true);
                    sid2 = list[i].id;
                }
                else if (i == 2)
                {
                    Text txt100k = icon100k.transform.Find("Text").GetComponent<Text>();
                    txt100k.text = Utilities.formatMoney(list[i].minBet);
                    txt100k.color = moneyType == CARDDEF.MONEY.Cash_Ruby ? Color.red : Color.white;
                    icon100k.gameObject.SetActive(true);
                    sid3 = list[i].id;
                }
            }
            OnButton1K();
        }

        /// <summary>
        /// Shows the "icon" child only on the chosen button as the selection mark. OnButton5K and
        /// OnButton10K do the same for the second and third cheapest tiers.
        /// </summary>
        public void OnButton1K()
        {
            icon1k.transform.Find("icon").gameObject.SetActive(true);
            icon10k.transform.Find("icon").gameObject.SetActive(false);
            icon100k.transform.Find("icon").gameObject.SetActive(false);
            SetBetServceId(sid1);
        }
        // 5k
        public void OnButton5K()
        {
            icon1k.transform.Find("icon").gameObject.SetActive(false);
            icon10k.transform.Find("icon").gameObject.SetActive(true);
            icon100k.transform.Find("icon").gameObject.SetActive(false);
            SetBetServceId(sid2);
        }
        // 10k
        public void OnButton10K()
        {
            icon1k.transform.Find("icon").gameObject.SetActive(false);
            icon10k.transform.Find("icon").gameObject.SetActive(false);
            icon100k.transform.Find("icon").gameObject.SetActive(true);
            SetBetServceId(sid3);
        }
        
        public override void ButtonEnable(bool bEnable)
        {
            btnSpin.interactable = bEnable;
            icon1k.interactable = bEnable;
            icon10k.interactable = bEnable;
            icon100k.interactable = bEnable;
            btnBac.interactable = bEnable;
            btnRuby.interactable = bEnable;
        }

        /// <summary>
        /// The base handling runs first. A result counts as a win only if winType is not MPWT_NULL
        /// and lineWinIndexs has at least one entry.
        /// </summary>
        public override void OnSpinEnd()
        {
            base.OnSpinEnd();
            if (this.serverResult == null) return;
            if (this.serverResult.winType != lib_mini_poker.MiniPokerWinType.MPWT_NULL && serverResult.lineWinIndexs.Count > 0)
            {
                // The enum value is matched through its name string.
                if (this.serverResult.winType.ToString() == "JACKPOT")
                {
                    nohu.gameObject.SetActive(true);
                    Debug.Log(textInfo.text);
                }
                else
                {
                    int index = this.serverResult.lineWinIndexs[0];
                    int messageId = GameData.LanguageData.FixMessID.MiniPocker + index;
                    textInfo.text = GameData.LanguageData.GetContent(messageId);
                    Utils.Logger.LogDebug("MiniPocker show " , serverResult.lineWinIndexs.Count,index,messageId,textInfo.text);
                }
            }
        }
    }
}
