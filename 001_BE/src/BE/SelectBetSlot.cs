using UnityEngine;
using UnityEngine.UI;

namespace BE
{
    /// <summary>One button of the slot's bet picker: the button and its amount label.</summary>
    public class SelectBetSlot : MonoBehaviour
    {
        public Button SelectBetSlotButton;
        public Text MoneyText;
    }
}
