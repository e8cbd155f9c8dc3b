using UnityEngine;

namespace BE
{
    /// <summary>The pay table panel of the machine the manager plays.</summary>
    public class UISGPayTable : MonoBehaviour
    {
        public SlotGameMgr slotMgr;

        public void Show(SlotGame slot)
        {
            gameObject.SetActive(true);
        }
    }
}
