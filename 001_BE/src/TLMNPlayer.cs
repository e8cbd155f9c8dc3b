/*
 * Base seat for a card-table player. It keeps the hand as a list of card handles, and each
 * handle's position index sets both its x offset and its sibling order. It also shows a
 * fill-circle turn timer and animates pooled money-change labels. Init resets the seat and then
 * fills in name, money and avatar, while subclasses extend Init, DealCard and RemoveCard. Face
 * values come from myCardInfoList, which SetMyCardInfoList must fill before OnDrawFUCards, because
 * that method pairs the list with the cards by index.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;

public class TLMNPlayer : MonoBehaviour
{
    public KBEngine.PLAYER_INFOS playerInfos;
    public List<TLMNCardHandle> cards;
    [SerializeField]
    Transform tfParrentCard;
    [SerializeField]
    Image timeLapseCircle;
    [SerializeField]
    Image avatarImage;
    [SerializeField]
    GameObject objBoLuot;
    public Text nameText;
    public GameObject iconExitObject;
    public Text totalMoneyText;

    int subIndex;
    [SerializeField]
    GameObject plusSubPrefab;
    public List<KBEngine.CardInfo> myCardInfoList = new List<KBEngine.CardInfo>();
    Stack<GameObject> plusSubMoneyList = new Stack<GameObject>();
    public Text textNumberCard;
    public float XStart;
    public float XDistance;
    public float XDirection;//-1 trai <0 phai>
    public bool isInGame;
    bool isPlaying;
    /// <summary>
    /// True while the timer circle has any fill. FinishPlayerTurn and the end of a countdown set
    /// the fill back to 0, so the timer doubles as turn state.
    /// </summary>
    public bool isMyTurn
    {
        get
        {
            return timeLapseCircle.fillAmount > 0;
        }
    }


    public long InputMoney;
    /// <summary>
    /// The running countdown is kept so that a new countdown or FinishPlayerTurn can stop it before
    /// the fill is reset.
    /// </summary>
    Coroutine courotine;

    private void Awake()
    {
        cards = new List<TLMNCardHandle>();
    }

    public virtual void Init(KBEngine.PLAYER_INFOS infos)
    {
        Debug.Log("Init player");
        // ResetPlayer despawns the previous hand and marks the seat as playing before the new info
        // is applied.
        ResetPlayer();
        playerInfos = infos;
        InputMoney = infos.InputMoney;
        ActiveCards(false);
        FinishPlayerTurn();
        nameText.text = infos.name;
        totalMoneyText.text = Utilities.formatMoney(InputMoney);
        // Only the local player uses the app's stored avatar. Other seats, or a missing stored
        // sprite, load one by profile id and fall back to the "ava0" resource when the load yields
        // null.
        if (avatarImage != null && ClientApp.Ins.avatarSpite != null && this is TLMNMyPlayer)
        {
            avatarImage.overrideSprite = ClientApp.Ins.avatarSpite;
        }
        else if (avatarImage != null)
        {
            LoadAssets.Instance.LoadSprite(GameData.AvatarIcon.Get(infos.profile_avatar, 0), (Sprite sp) =>
            {
                if (sp != null)
                {
                    avatarImage.overrideSprite = sp;
                }
                else
                {
                    avatarImage.overrideSprite = Resources.Load<Sprite>("ava0");
                }
            }, null);
        }
    }
    public virtual void DealCard(TLMNCardHandle card)
    {
        cards.Add(card);
        card.transform.SetParent(tfParrentCard);
        card.transform.localScale = Vector3.one;
        // Positions are renumbered 0..Count-1 in list order, so the newest card takes the last
        // slot; transforms are not moved here.
        SortCardByIndex();
    }
    public void OnDrawFDCards()
    {
        ActiveCards(true);
        for (int i = 0; i < cards.Count; i++)
        {
            cards[i].ShowBackCard();
        }
        SortCardByIndex();
    }
    public void OnDrawFUCards()
    {
        ActiveCards(true);
        // This loop walks myCardInfoList, not cards, so the hand needs at least as many cards as
        // infos; any extra cards keep their current face.
        for (int i = 0; i < myCardInfoList.Count; i++)
        {
            cards[i].ShowCard(myCardInfoList[i], true);
        }
        SortCardByIndex();
        UpdatePositionCards();
    }

    public void SetMyCardInfoList(List<KBEngine.CardInfo> cardInfoList)
    {
        myCardInfoList.Clear();
        myCardInfoList.AddRange(cardInfoList);
    }

    public TLMNCardHandle GetCardInfo(KBEngine.CardInfo cardInfo)
    {
        // When no face value matches, the first card is returned; on an empty hand the cards[0]
        // index throws.
        var card = cards[0];
        for (int i = 0; i < cards.Count; i++)
        {
            if (cards[i].cardInfo == null)
            {
                continue;
            }
            if (cardInfo.card == cards[i].cardInfo.card)
            {
                card = cards[i];
                break;
            }
        }
        return card;
    }
    public virtual void RemoveCard(TLMNCardHandle card)
    {
        cards.Remove(card);
        // Cards after the removed one shift down by one so positions stay contiguous: removing
        // position 2 from 0..4 leaves 0,1,2,3.
        var cardThanOthers = cards.FindAll(c => c.GetPosition() > card.GetPosition());
        if (cardThanOthers != null)
        {
            for (int i = 0; i < cardThanOthers.Count; i++)
            {
                cardThanOthers[i].SetPosition(cardThanOthers[i].GetPosition() - 1);
            }
        }
    }
    public void SortCardByIndex()
    {
        for (int i = 0; i < cards.Count; i++)
        {
            cards[i].SetPosition(i);
        }
    }
    void SortIndexLayerCard()
    {
        for (int i = 0; i < cards.Count; i++)
        {
            // Sibling order follows the row direction, and later siblings draw on top. A rightward
            // row uses the position as the index; otherwise the order is reversed, so with 4 cards
            // position 0 gets index 3.
            if (XDistance * XDirection > 0)
            {
                cards[i].transform.SetSiblingIndex(cards[i].GetPosition());
            }
            else
            {
                cards[i].transform.SetSiblingIndex(cards.Count - cards[i].GetPosition() - 1);
            }
        }
    }
    public void ActiveCards(bool isActive)
    {
        foreach (var card in cards)
        {
            card.gameObject.SetActive(isActive);
        }
    }
    // player turn
    public void ShowPlayerTurn(float duration)
    {
        countDown(duration);
    }

    public void FinishPlayerTurn()
    {
        if (courotine != null)
            StopCoroutine(courotine);
        timeLapseCircle.fillAmount = 0;
    }

    public void countDown(float time)
    {
        // Any running countdown is stopped and the circle emptied first, so only one timer fills
        // at a time.
        FinishPlayerTurn();
        courotine = StartCoroutine(countDownEnum(time));
    }

    IEnumerator countDownEnum(float time)
    {
        while (timeLapseCircle.fillAmount < 1)
        {
            // The fill grows by this frame's share of the duration and reaches 1 after about time
            // seconds; with time 10 at 60 fps it adds about 0.0017 per frame. It then drops to 0,
            // so isMyTurn turns false on timeout.
            timeLapseCircle.fillAmount += Time.deltaTime / time;
            yield return new WaitForEndOfFrame();
        }
        timeLapseCircle.fillAmount = 0;
    }
    public void ShowResult()
    {
        FinishPlayerTurn();
        ShowBoLuot(false);
        isPlaying = false;
    }

    public void showPlusSubMoneyFromTotal(long textmoney)
    {
        // The total updates at once; the floating label follows after its delay.
        InputMoney += textmoney;
        totalMoneyText.text = Utilities.formatMoney(InputMoney);
        Debug.Log("--------showPlusSubMoneyFromTotal" + textmoney);
        // subIndex counts labels still waiting or flying, and each new label waits that many
        // seconds before showing. The third overlapping change therefore appears after 2 s.
        StartCoroutine(OnShowPlusSubMoneyFromTotal(subIndex, textmoney));
    }

    IEnumerator OnShowPlusSubMoneyFromTotal(int delay, long textmoney)
    {
        subIndex++;
        yield return new WaitForSeconds(delay * 1);
        GameObject go = GetSubMoneyObject();
        Text MoneyTextPlusSub = go.GetComponent<Text>();
        MoneyTextPlusSub.gameObject.SetActive(true);
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
        if (textmoney > 0) MoneyTextPlusSub.text = "+" + Utilities.formatMoney(textmoney);
        else MoneyTextPlusSub.text = Utilities.formatMoney(textmoney);
        MoneyTextPlusSub.color = textmoney < 0 ? Color.red : Color.green;
        // After a 3-second rise of 150 units the label is hidden and pushed back to the pool,
        // which frees one delay slot.
        MoneyTextPlusSub.transform.DOLocalMoveY(150, 3).OnComplete(() =>
        {
            go.SetActive(false);
            plusSubMoneyList.Push(go);
            subIndex--;
        }
        );
    }
    GameObject GetSubMoneyObject()
    {
        if (plusSubMoneyList.Count > 0)
        {
            return plusSubMoneyList.Pop();
        }
        // When the pool is empty, a new label is created under this seat.
        return Instantiate(plusSubPrefab, Vector3.zero, Quaternion.identity, transform);
    }

    public void SortCard()
    {
        // TLMNHelper gives the sorted order as face values. Each value is matched back to the
        // handle with the same number and type, and that handle takes the index as both position
        // and sibling index.
        var cardSorts = TLMNHelper.GetCardsSort(cards);
        for (int i = 0; i < cardSorts.Count; i++)
        {
            var card = cards.Find(c => c.cardInfo.cardnumber == cardSorts[i].cardnumber && c.cardInfo.cardtype == cardSorts[i].cardtype);
            if (card != null)
            {
                card.SetPosition(i);
                card.transform.SetSiblingIndex(i);
            }
        }
        // This moves the transforms to their new slots and reapplies the direction-based layer
        // order.
        UpdatePositionCards();
    }

    public void UpdatePositionCards()
    {
        for (int i = 0; i < cards.Count; i++)
        {
            // A selected card is laid out from its rest position and lifted again, so the lift
            // never becomes its rest.
            if (cards[i].clicked)
                cards[i].SetNormalPosition();
            // With XStart -200, XDistance 40 and XDirection 1, position 3 goes to x = -80, and y
            // and z are kept.
            var x = XStart + cards[i].GetPosition() * XDistance * XDirection;
            cards[i].UpdateLocalPosition(new Vector3(x, cards[i].transform.localPosition.y, cards[i].transform.localPosition.z));
            if (cards[i].clicked)
                cards[i].SetPositionChooseCard();
        }
        SortIndexLayerCard();
    }

    public void ShowExitIcon(bool isActive)
    {
        // The icon is left untouched while the seat object itself is inactive.
        if (gameObject.activeSelf)
            iconExitObject.SetActive(isActive);
    }
    public void ShowBoLuot(bool isActive)
    {
        // The marker only changes while isPlaying is set. ShowResult hides it before clearing the
        // flag, and ResetPlayer sets the flag again.
        if (isPlaying)
            objBoLuot.SetActive(isActive);
    }
    public void ResetPlayer()
    {
        for (int i = 0; i < cards.Count; i++)
        {
            cards[i].DeSpawn();
        }
        isInGame = false;
        // isPlaying is set before ShowBoLuot below, so that the hide takes effect.
        isPlaying = true;
        cards.Clear();
        ShowExitIcon(false);
        // The null check covers seats that have no count label assigned.
        if (textNumberCard != null)
            textNumberCard.transform.parent.gameObject.SetActive(false);
        FinishPlayerTurn();
        ShowBoLuot(false);
    }
}
