/*
 * Local player's hand: its dealt cards are clickable, and the next card slot follows the row
 * layout values it inherits.
 */
using UnityEngine;

public class TLMNMyPlayer : TLMNPlayer
{

    public override void Init(KBEngine.PLAYER_INFOS infos)
    {
        base.Init(infos);
    }

    public override void DealCard(TLMNCardHandle card)
    {
        base.DealCard(card);
        card.SetEnableClick(true);
    }

    public Vector3 GetPositionCard()
    {
        // Count-1 is the last card's slot: with three cards, XStart 0, XDistance 50 and XDirection
        // 1, x is 100.
        var countCardDealt = cards.Count - 1;
        var x = XStart + (countCardDealt * XDistance) * XDirection;
        return new Vector3(x, 0, 0);
    }

    public void SetEnableListCard(bool isEnable)
    {
        foreach (var card in cards)
        {
            card.SetEnableClick(isEnable);
        }
    }
}
