using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace BE
{
    /// <summary>
    /// The splash shown after a spin (win, big win, jackpot): it stays ShowTime seconds, then tells
    /// the manager it is hidden.
    /// </summary>
    public class UISGSplash : MonoBehaviour
    {
        public SlotGameMgr slotMgr;
        /// <summary>One object per splash kind (SlotGame.SPLASH_*); the shown kind's is active.</summary>
        public GameObject[] splashes;
        public Text textWin;
        public float ShowTime = 2f;

        public void Show(int value, SlotGame slot)
        {
            gameObject.SetActive(true);
            for (int i = 0; splashes != null && i < splashes.Length; i++)
            {
                if (splashes[i] != null) splashes[i].SetActive(i == value);
            }
            if (textWin != null && slotMgr != null && slotMgr.serverResult != null)
            {
                textWin.text = Utilities.formatMoney_default(slotMgr.serverResult.moneyWin);
            }
            StopAllCoroutines();
            StartCoroutine(HideLater(value));
        }

        IEnumerator HideLater(int value)
        {
            yield return new WaitForSeconds(ShowTime);
            if (slotMgr != null)
            {
                slotMgr.OnSplashHide(value);
            }
            gameObject.SetActive(false);
        }
    }
}
