/*
 * Local high-low card mini game. Play shows a random first card; each up or down guess draws a new
 * random card after a short shuffle animation and compares it with the current card by rank, with
 * aces high. A wrong guess shows a loss message and restarts after 4 seconds, and equal ranks let
 * play go on. A 120-second idle timer runs only while a guess is awaited and restarts the game
 * when it reaches zero. The drawn cards feed both the last-eight history strip and three ace
 * markers, and a third ace shows the jackpot message.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using KBEngine;
public class UIHighLowManager : SingletonMonoBehaviour<UIHighLowManager>
{
    [SerializeField] Image cardImage;
    [SerializeField] Sprite cardMatSau;
    [SerializeField] Sprite cardMatSau2;

    [SerializeField] GameObject buttonPlay;
    [SerializeField] Text messageText;

    [SerializeField] GameObject[] A_ObjectFront;
    [SerializeField] GameObject[] A_ObjectAfter;

    [SerializeField] Button upButton;
    [SerializeField] Button downButton;

    [SerializeField] Sprite coSprite;
    [SerializeField] Sprite roSprite;
    [SerializeField] Sprite tepSprite;
    [SerializeField] Sprite bichSprite;
    [SerializeField] Transform historyTrans;

    bool isPlay;
    private CardInfo currentCard;
    /// <summary>
    /// Direction of the last guess, read by OnShowCard when it compares the cards.
    /// </summary>
    private bool isUp;
    List<CardInfo> history = new List<CardInfo>();
     private void OnEnable()
    {
        messageText.text = "Click Play để chọn lá bài đầu tiên";

        isPlay = false;
        upButton.interactable = false;
        downButton.interactable = false;
        isTimeDown = false;
    }

    public void OnPressPlay()
    {
        if (isPlay)
        {
            return;
        }

        isPlay = true;

        buttonPlay.SetActive(false);
        messageText.text = string.Empty;

        historyTrans.gameObject.SetActive(true);

        // Random.Range with ints leaves out its upper bound, so ranks run 1 to 13 and suits 1 to
        // 4.
        ShowCard(new CardInfo((byte)Random.Range(1, 14), (CARDDEF.CARDTYPE)Random.Range(1, 5)));
        isTimeDown = false;

    }
    public void Restart()
    {
        isPlay = false;
        cardImage.overrideSprite = cardMatSau;

        upButton.interactable = false;
        downButton.interactable = false;

        buttonPlay.SetActive(true);
        messageText.text = "Click Play để chọn lá bài đầu tiên";
        history.Clear();
        ShowHistory(history);
        currentCard = null;

        CheckNoHu(history);
        isTimeDown = false;
    }

    [SerializeField] Text timeText;
    bool isTimeDown=false;
    float timer;
    /// <summary>
    /// The timer is held at 120 while no guess is awaited and counts down only after a card is
    /// shown; for example 75.4 seconds is shown as "01:15".
    /// </summary>
    void Update()
    {
        if (isTimeDown)
        {
            if (timer > 0)
            {
                timer -= Time.deltaTime;
            }
            else
            {
                Restart();
            }
        }
        else
        {
            timer = 120;//120s
        }
        timeText.text = Mathf.Floor(timer / 60).ToString("00") + ":" + Mathf.Floor(timer % 60).ToString("00");
    }

    public void CloseMiniGame()
    {
        BSingleton<MiniGameMgr>.Instance.CloseMiniGame("HighLow", null, false);
    }

    public void OnPressUpButton()
    {
        if (!isPlay)
        {
            return;
        }

        // Both buttons stay off until the reveal ends, and isTimeDown pauses the idle timer during
        // the shuffle.
        upButton.interactable = false;
        downButton.interactable = false;
        isUp = true;

        ShowCard(new CardInfo((byte)Random.Range(1, 14), (CARDDEF.CARDTYPE)Random.Range(1, 5)));
        isTimeDown = false;
    }

    public void OnPRessDownButton()
    {
        if (!isPlay)
        {
            return;
        }
        upButton.interactable = false;
        downButton.interactable = false;
        isUp = false;
        ShowCard(new CardInfo((byte)Random.Range(1, 14), (CARDDEF.CARDTYPE)Random.Range(1, 5)));
        isTimeDown = false;
    }


    public void ShowCard(CardInfo card)
    {
        StartCoroutine(OnShowCard(card));
    }

    IEnumerator OnShowCard(CardInfo card)
    {
        // Flashes 30 random faces 0.07 seconds apart, about 2.1 seconds in all, before the real
        // card is shown.
        for (int i = 0; i < 30; i++)
        {
            var cardRandom = new CardInfo((byte)Random.Range(1, 14), (CARDDEF.CARDTYPE)Random.Range(1, 5));
            cardImage.overrideSprite = Utilities.loadCardSprite(cardRandom);
            yield return new WaitForSeconds(0.07f);
        }


        cardImage.overrideSprite = Utilities.loadCardSprite(card);
        // The card is added before the comparison, so a losing card is part of the history too.
        history.Add(card);

        if (currentCard != null)
        {
            int compare = CompareCard(currentCard, card);
            if (compare == 0)
            {
                Debug.Log("Hoa");
            }
            else if ((compare == -1 && !isUp) || (compare == 1 && isUp))
            {
                Debug.Log("Thua");
                messageText.text = "Bạn đã thua.Chúc bạn may mắn lần sau";
                historyTrans.gameObject.SetActive(false);
                yield return new WaitForSeconds(4);
                // Restart clears isPlay, so the block below is skipped after a loss.
                Restart();
            }
            else
            {
                Debug.Log("Thang");
            }
        }

        if (isPlay)
        {
            currentCard = card;
            ShowHistory(history);
            CheckNoHu(history);
            // An ace, the highest rank, turns off up, and a 2, the lowest rank, turns off down.
            upButton.interactable = !(currentCard.cardnumber == 1);
            downButton.interactable = !(currentCard.cardnumber == 2);
            isTimeDown = true;
        }
    }




    /// <summary>
    /// Ace is moved from 1 to 14 before comparing, so ace against king compares 14 with 13 and
    /// returns 1.
    /// </summary>
    private int CompareCard(CardInfo card1, CardInfo card2)
    {
        int rank1 = card1.cardnumber;
        int rank2 = card2.cardnumber;

        if (rank1 == 1)
        {
            rank1 = 14;
        }

        if (rank2 == 1)
        {
            rank2 = 14;
        }
        if (rank1 < rank2)
        {
            return -1;
        }
        else if (rank1 > rank2)
        {
            return 1;
        }
        return 0;

    }

    public void OnPressDatCuocButton(int value)
    {

    }

    private void CheckNoHu(List<CardInfo> _history)
    {
        // All three markers are reset first, so A_ObjectAfter and A_ObjectFront each need at least
        // three entries.
        for (int i = 0; i < 3; i++)
        {
            A_ObjectAfter[i].SetActive(true);
            A_ObjectFront[i].SetActive(false);
        }
        int dem = 0;
        foreach (var item in _history)
        {
            if (item.cardnumber == 1 && dem < 3)
            {
                // Only three markers exist; aces after the third leave them as they are.
                A_ObjectAfter[dem].SetActive(false);
                A_ObjectFront[dem].SetActive(true);
                dem++;
            }
            if (dem >= 3)
            {
                messageText.text = "Nổ hũ, Giàu to";
            }
        }

    }
    private void ShowHistory(List<CardInfo> history)
    {
        int showCount = 8;
        // With 11 cards the start is 3, so cards 3 to 10 fill children 0 to 7; historyTrans needs
        // at least eight children.
        int startCount = history.Count < showCount ? 0 : history.Count - showCount;

        foreach (Transform item in historyTrans)
        {
            item.gameObject.SetActive(false);
        }

        for (int i = startCount; i < history.Count; i++)
        {
            Transform item = historyTrans.GetChild(i - startCount);
            item.gameObject.SetActive(true);
            string label = string.Empty;
            switch (history[i].cardnumber)
            {
                case 11: label = "J"; break;
                case 12: label = "Q"; break;
                case 13: label = "K"; break;
                // Rank 14 is labelled A as well, although cards here are drawn only from 1 to 13.
                case 14:
                case 1: label = "A"; break;
                default: label = history[i].cardnumber.ToString(); break;
            }

            item.GetComponentInChildren<Text>().text = label;


            Sprite sprite = null;
            switch (history[i].cardtype)
            {
                case CARDDEF.CARDTYPE.CO: sprite = coSprite; break;
                case CARDDEF.CARDTYPE.RO: sprite = roSprite; break;
                case CARDDEF.CARDTYPE.TEP: sprite = tepSprite; break;
                case CARDDEF.CARDTYPE.BICH: sprite = bichSprite; break;
                default:
                    break;
            }
            // A suit matching none of the four cases leaves the icon with a null override sprite.
            item.GetComponentInChildren<Image>().overrideSprite = sprite;
        }
    }
}
