using UnityEngine;

namespace BE
{
    /// <summary>The slot machine's shop panel.</summary>
    public class UISGShop : MonoBehaviour
    {
        public SlotGameMgr slotMgr;

        public void Show()
        {
            gameObject.SetActive(true);
        }
    }
}
