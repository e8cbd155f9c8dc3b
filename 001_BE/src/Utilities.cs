using System;
using System.Collections.Generic;
using System.Globalization;
using DG.Tweening;
using KBEngine;
using UnityEngine;

/// <summary>
/// Shared helpers of the game screens: money text, card faces and seats, and the open/close
/// animation of pop-out panels.
/// </summary>
public static class Utilities
{
    /// <summary>Seconds an open or close animation takes.</summary>
    const float AnimTime = 0.25f;

    /// <summary>Seats around a card table; server slots wrap at this count.</summary>
    const int TableSeats = 4;

    /// <summary>Card face sprites by name ("12co"), loaded once from Resources/PlayingCards.</summary>
    static readonly Dictionary<string, Sprite> cardSprites = new Dictionary<string, Sprite>();

    /// <summary>Dots between thousands, as money is written in Vietnamese: 1234567 gives "1.234.567".</summary>
    public static string formatMoney(long money)
    {
        return money.formatMoney_default().Replace(',', '.');
    }

    /// <summary>Commas between thousands: 1234567 gives "1,234,567".</summary>
    public static string formatMoney_default(this long money)
    {
        return money.ToString("#,##0", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Turns a server slot into a seat counted from this client's own slot, so the local player is
    /// always seat 0. With mySlot 2: slot 3 gives 1, slot 1 gives 3.
    /// </summary>
    public static int ConvertPosFromServer(this int pos, int mySlot)
    {
        if (pos >= mySlot)
        {
            return pos - mySlot;
        }
        return TableSeats + pos - mySlot;
    }

    /// <summary>Loads every card face once, so later loadCardSprite calls find them cached.</summary>
    public static void UnitCardSprite()
    {
        foreach (CARDDEF.CARDTYPE type in Enum.GetValues(typeof(CARDDEF.CARDTYPE)))
        {
            for (byte number = 1; number <= 13; number++)
            {
                loadCardSprite(new CardInfo(number, type));
            }
        }
    }

    /// <summary>The face sprite of a card, "PlayingCards/" + the card's name (e.g. "12co").</summary>
    public static Sprite loadCardSprite(CardInfo card)
    {
        string name = card.ToString();
        Sprite sprite;
        if (!cardSprites.TryGetValue(name, out sprite) || sprite == null)
        {
            sprite = Resources.Load<Sprite>("PlayingCards/" + name);
            cardSprites[name] = sprite;
        }
        return sprite;
    }

    /// <summary>
    /// Ba Cay tie-break between two hands: true when the best card of a beats the best card of b.
    /// The ace of RO beats everything; otherwise the suit decides (BICH &lt; TEP &lt; CO &lt; RO), then
    /// the number.
    /// </summary>
    public static bool CompareCardInfosBaCay(List<CardInfo> a, List<CardInfo> b)
    {
        return BestCardBaCay(a) > BestCardBaCay(b);
    }

    static int BestCardBaCay(List<CardInfo> cards)
    {
        List<CARDDEF.CARDTYPE> suitOrder = new List<CARDDEF.CARDTYPE>() { CARDDEF.CARDTYPE.BICH, CARDDEF.CARDTYPE.TEP, CARDDEF.CARDTYPE.CO, CARDDEF.CARDTYPE.RO };
        int best = -1;
        if (cards == null)
        {
            return best;
        }
        foreach (CardInfo card in cards)
        {
            int strength = (card.cardnumber == 1 && card.cardtype == CARDDEF.CARDTYPE.RO)
                ? int.MaxValue
                : suitOrder.IndexOf(card.cardtype) * 100 + card.cardnumber;
            best = Math.Max(best, strength);
        }
        return best;
    }

    /// <summary>
    /// Shows the panel and grows its size from minSize to maxSize; finish runs when it is fully open.
    /// </summary>
    public static void animOpen(RectTransform rect, Vector2 minSize, Vector2 maxSize, Action finish = null)
    {
        rect.gameObject.SetActive(true);
        rect.sizeDelta = minSize;
        TweenSize(rect, minSize, maxSize, finish);
    }

    /// <summary>
    /// Shrinks the panel to minSize, then hides it; finish runs after it is hidden.
    /// </summary>
    public static void animClose(RectTransform rect, Vector2 minSize, Action finish = null)
    {
        TweenSize(rect, rect.sizeDelta, minSize, () =>
        {
            rect.gameObject.SetActive(false);
            if (finish != null)
            {
                finish();
            }
        });
    }

    /// <summary>Unrolls a drop-down list from its closed height to its open height.</summary>
    public static void animOpen(RectTransform rect, float openHeight, float closeHeight)
    {
        rect.gameObject.SetActive(true);
        Vector2 from = new Vector2(rect.sizeDelta.x, closeHeight);
        rect.sizeDelta = from;
        TweenSize(rect, from, new Vector2(rect.sizeDelta.x, openHeight), null);
    }

    /// <summary>Rolls a drop-down list up to its closed height; it stays shown.</summary>
    public static void animClose(RectTransform rect, float closeHeight)
    {
        TweenSize(rect, rect.sizeDelta, new Vector2(rect.sizeDelta.x, closeHeight), null);
    }

    static void TweenSize(RectTransform rect, Vector2 from, Vector2 to, Action finish)
    {
        DOTween.To(() => 0f, t =>
        {
            rect.sizeDelta = new Vector2(from.x + (to.x - from.x) * t, from.y + (to.y - from.y) * t);
        }, 1f, AnimTime).OnComplete(() =>
        {
            rect.sizeDelta = to;
            if (finish != null)
            {
                finish();
            }
        });
    }
}
