using UnityEngine;

namespace BE
{
    /// <summary>The slot machine's option panel.</summary>
    public class UISGOption : MonoBehaviour
    {
        public SlotGameMgr slotMgr;

        public void Show()
        {
            gameObject.SetActive(true);
        }
    }
}
