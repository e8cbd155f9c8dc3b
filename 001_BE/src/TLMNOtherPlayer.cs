/*
 * Opponent's hand: its cards stay unclickable, all share one fixed screen point, and a count label
 * is refreshed after init, after each deal and after each removal.
 */
using UnityEngine;
using KBEngine;

public class TLMNOtherPlayer : TLMNPlayer
{

    public Vector3 v3PositionCard;

    public override void Init(PLAYER_INFOS infos)
    {
        base.Init(infos);
        UpdateNumberCard();
    }
    public override void DealCard(TLMNCardHandle card)
    {
        base.DealCard(card);
        card.SetEnableClick(false);
        UpdateNumberCard();
    }
    public Vector3 GetPositionCard()
    {
        return v3PositionCard;
    }

    public override void RemoveCard(TLMNCardHandle card)
    {
        base.RemoveCard(card);
        UpdateNumberCard();
    }

    private void UpdateNumberCard()
    {
        // The label's parent is hidden at zero cards, so the text itself is only rewritten when
        // there is a count to show.
        textNumberCard.transform.parent.gameObject.SetActive(cards.Count > 0);
        if (cards.Count > 0)
        {
            textNumberCard.text = cards.Count.ToString();
        }
    }
}
