/*
 * On enable, takes the mini game id from the current spin. When resuming from slotMgr.slotBag, it
 * restores the id instead and calls slotMgr.OnShowFree if the saved spin type is FREE.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using RendaLia;

namespace BE
{
    public class UIFreeSpin : MonoBehaviour
    {
        public SlotGameMgr slotMgr;
        bool isInSpin = false;
        private int minigameID = 0;
        // Use this for initialization
        void Start()
        {

        }

        /// <summary>
        /// Clears isWaittingResponse, then 2 s later clears serverResult and sends the box index as
        /// a byte to SpinMiniGame.
        /// </summary>
        IEnumerator ServerMinigameSpin(int boxIndex)
        {
            slotMgr.isWaittingResponse = false;
            yield return new WaitForSeconds(2.0f);
            slotMgr.serverResult = null;
            slotMgr.SpinMiniGame(System.Convert.ToByte(boxIndex));
        }

        private void OnEnable()
        {
            if (slotMgr.serverResult != null)
            {
                minigameID = slotMgr.curSpinData.miniGameID;
            }
            else if (slotMgr.slotBag != null && slotMgr.slotBag.minigameID > 0)
            {
                //Restore status 
                minigameID = slotMgr.slotBag.minigameID;
                List<int> sp = slotMgr.slotBag.spinData[slotMgr.slotBag.spinState];
                if (slotMgr.slotBag.spinType == KBEngine.CARDDEF.SPIN.TYPE.FREE) slotMgr.OnShowFree();
            }
            else
            {
            }
        }
    }
}
