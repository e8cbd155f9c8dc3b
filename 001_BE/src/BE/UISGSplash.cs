using System.Collections;
using UnityEngine;

namespace BE
{
    /// <summary>
    /// The splash shown after a spin (win, big win, jackpot): it stays ShowTime seconds, then tells
    /// the manager it is hidden.
    /// </summary>
    public class UISGSplash : MonoBehaviour
    {
        public SlotGameMgr slotMgr;
        public float ShowTime = 2f;

        public void Show(int value, SlotGame slot)
        {
            gameObject.SetActive(true);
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
