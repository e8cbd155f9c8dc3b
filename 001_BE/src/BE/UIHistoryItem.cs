/*
 * One history row: SetData copies a SlotHistory's time, avatar name, bet, win and description into
 * its texts, and only the win goes through Utilities.formatMoney.
 */
using KBEngine;
using RendaLia;
using UnityEngine;
using UnityEngine.UI;

namespace BE
{
    public class UIHistoryItem : MonoBehaviour
    {
        public Text thoigianText;
        public Text taikhoan;
        public Text mucdat;
        public Text thang;
        public Text motaText;

        public void SetData(SlotHistory data)
        {
            thoigianText.text = data.historyTime;
            taikhoan.text = data.avatar_name;
            mucdat.text = data.moneyBet.ToString();
            thang.text = Utilities.formatMoney(data.moneyWin);
            motaText.text = data.desc;
        }

        public void SetActive(bool active)
        {
            this.transform.gameObject.SetActive(active);
        }
    }
}
