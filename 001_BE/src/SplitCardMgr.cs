using System.Collections.Generic;
using KBEngine;
using Lean;
using UnityEngine;

/// <summary>
/// Deals Tien Len cards: takes pooled card objects from the card prefab and hands them to the
/// players, face up to the local player and face down to everyone else in the game.
/// </summary>
public class SplitCardMgr : BSingleton<SplitCardMgr>
{
    /// <summary>The card prefab (root carries TLMNCardHandle); cards return to the pool by DeSpawn.</summary>
    [SerializeField]
    GameObject cardPrefab;

    /// <summary>A pooled card, parented here at the given world position and showing its back.</summary>
    public TLMNCardHandle GetCard(Vector3 worldPos)
    {
        GameObject go = LeanPool.Spawn(cardPrefab);
        go.transform.SetParent(transform);
        go.transform.position = worldPos;
        go.transform.localScale = Vector3.one;
        go.SetActive(true);
        TLMNCardHandle card = go.GetComponent<TLMNCardHandle>();
        card.cardInfo = null;
        card.ShowBackCard();
        return card;
    }

    /// <summary>Deals the local player's hand face up, and as many backs to each other player in the game.</summary>
    public void SplitCard(List<CardInfo> cards, TLMNMyPlayer myPlayer)
    {
        for (int i = 0; i < cards.Count; i++)
        {
            TLMNCardHandle card = GetCard(transform.position);
            myPlayer.DealCard(card);
            card.UpdateLocalPosition(myPlayer.GetPositionCard());
            card.ShowCard(cards[i]);
            card.SetEnableClick(true);
        }
        DealBacksToOthers(cards.Count, myPlayer);
    }

    /// <summary>
    /// Deals count cards to every player in the game after the local hand was set
    /// (SetMyCardInfoList): the local player's turn face up (faces hold their pictures), the
    /// others' stay face down.
    /// </summary>
    public void OnSplitCard(int count, List<Sprite> faces)
    {
        UITLMNManager mgr = BSingleton<UITLMNManager>.Instance;
        TLMNMyPlayer myPlayer = mgr != null ? mgr.myPlayer : null;
        if (myPlayer == null)
        {
            return;
        }
        for (int i = 0; i < count; i++)
        {
            TLMNCardHandle card = GetCard(transform.position);
            myPlayer.DealCard(card);
            card.UpdateLocalPosition(myPlayer.GetPositionCard());
            if (i < myPlayer.myCardInfoList.Count)
            {
                card.ShowCard(myPlayer.myCardInfoList[i]);
                card.SetEnableClick(true);
            }
            else if (faces != null && i < faces.Count && faces[i] != null)
            {
                card.GetComponent<UnityEngine.UI.Image>().sprite = faces[i];
            }
        }
        DealBacksToOthers(count, myPlayer);
    }

    void DealBacksToOthers(int count, TLMNMyPlayer myPlayer)
    {
        UITLMNManager mgr = BSingleton<UITLMNManager>.Instance;
        if (mgr == null)
        {
            return;
        }
        foreach (TLMNPlayer player in mgr.players)
        {
            TLMNOtherPlayer other = player as TLMNOtherPlayer;
            if (other == null || player == myPlayer || !player.isInGame)
            {
                continue;
            }
            for (int i = 0; i < count; i++)
            {
                TLMNCardHandle card = GetCard(transform.position);
                other.DealCard(card);
                card.UpdateLocalPosition(other.GetPositionCard());
            }
        }
    }
}
