/*
 * Drives the slot game scene on top of SlotGameMgr. It publishes the live instance, switches the
 * scene's buttons on or off together, shows or hides a free-spin background as splash screens
 * change, and reports winning lines in the info text once a spin ends.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Linq;
using DG;

namespace BE
{
	public class SceneSlotGame : SlotGameMgr
	{
        public static SceneSlotGame Instance;

        public Button btnBuy;
        public Button btnMenu;
        public Button btnPayTable;
        public Button btnMaxLine;
        public Button btnLines;
        public Button btnBet;
        public GameObject FreeSpinBackground;

        protected override void Awake()
        {
            // Instance is set before base.Awake runs, so anything that reads
            // SceneSlotGame.Instance during base initialization already finds it.
            Instance = this;
            base.Awake();
        }

        public override void OnStart()
		{
            base.OnStart();
        }

        public override void OnUpdate()
		{
            base.OnUpdate();
            
        }

        protected override void OnSetSlotData()
        {
            base.OnSetSlotData();

        }

        public override void ButtonEnable(bool bEnable)
        {
            btnBuy.interactable = bEnable;
            btnPayTable.interactable = bEnable;
            btnMaxLine.interactable = bEnable;
            btnLines.interactable = bEnable;
            btnBet.interactable = bEnable;
            btnSpin.interactable = bEnable;
            btnchoibac.interactable = bEnable;
        }
        /// <summary>
        /// Works like ButtonEnable but leaves btnBuy untouched and keeps btnSpin on even when
        /// bEnable is false.
        /// </summary>
        public override void ButtonEnable_Extra(bool bEnable)
        {
            btnPayTable.interactable = bEnable;
            btnMaxLine.interactable = bEnable;
            btnLines.interactable = bEnable;
            btnBet.interactable = bEnable;
            btnSpin.interactable = true;
            btnchoibac.interactable = bEnable;
        }
        public override void OnSplashShow(int value)
        {
            base.OnSplashShow(value);
            // The background is optional; without it only the base splash handling runs.
            if (FreeSpinBackground == null)
                return;
            // Value 3 turns the background on, 4 turns it off, and any other value leaves it as it
            // is.
            if (value == 3)
                FreeSpinBackground.SetActive(true);
            else if (value == 4)
                FreeSpinBackground.SetActive(false);
        }

        public override void OnSplashEnd()
        {
            base.OnSplashEnd();
        }

        public override void OnSpinEnd()
        {
            base.OnSpinEnd();
            // The text changes only when Wins is non-empty, yet the number passed to content 20001
            // is the count of serverResult.lineWinIndexs.
            if (Slot.gameResult.Wins.Count != 0)
            {
                textInfo.text = GameData.LanguageData.GetContent(20001, serverResult.lineWinIndexs.Count);
            }
        }
    }
}
