/*
 * Orders the cards in a hand for display. Cards whose cardnumber is below 3 are moved to the end,
 * and each group is sorted by cardnumber and then cardtype. For example, numbers 2, 5, 1 come out
 * as 5, 1, 2.
 */
using KBEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TLMNHelper : MonoBehaviour
{
    public static List<CardInfo> GetCardsSort(List<TLMNCardHandle> listOld)
    {
        var lstSort = new List<CardInfo>();
        List<CardInfo> inTurn = new List<CardInfo>();
        for (int i = 0; i < listOld.Count; i++)
        {
            if (listOld[i].cardInfo.cardnumber < 3)
            {
                inTurn.Add(listOld[i].cardInfo);
            }
            else
            {
                lstSort.Add(listOld[i].cardInfo);
            }
        }

        lstSort = lstSort.OrderBy(o => o.cardnumber).ThenBy(o => o.cardtype).ToList();
        inTurn = inTurn.OrderBy(o => o.cardnumber).ThenBy(o => o.cardtype).ToList();
        lstSort.AddRange(inTurn);
        return lstSort;
    }
}
