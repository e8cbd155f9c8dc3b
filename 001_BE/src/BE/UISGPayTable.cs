using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace BE
{
    /// <summary>The pay table: the machine's symbols with their kind, and the number of lines.</summary>
    public class UISGPayTable : MonoBehaviour
    {
        public SlotGameMgr slotMgr;
        public Text textInfo;

        public void Show(SlotGame slot)
        {
            gameObject.SetActive(true);
            if (textInfo == null || slot == null)
            {
                return;
            }
            StringBuilder sb = new StringBuilder();
            foreach (Symbol symbol in slot.Symbols)
            {
                if (symbol != null)
                {
                    sb.AppendLine(symbol.Name + " " + symbol.Type);
                }
            }
            sb.Append(slot.Lines.Count);
            textInfo.text = sb.ToString();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
