/*
 * Drives one seat at a card table. Init fills in the name, money and avatar, and sets the two
 * DanhBien amounts from the game's min and max bet. Later calls from the game managers flip and
 * highlight cards, fly chips, float money changes and run a countdown ring. Cards are kept in
 * myCardInfoList, which FlipCard, SetMyCardInfoList, ShowCardMax and GetCardsInfo share.
 * SetDanhBienCase moves the two DanhBien buttons through their cases and sends bets or acceptances
 * to UIBacayManager. OnBattleStop ends the DOTween animations tagged with this seat or with the
 * ring, then resets the seat to its waiting look.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using KBEngine;
using DG.Tweening;


public partial class PlayerManager : MonoBehaviour {

    public PLAYER_INFOS playerInfos;

    /// <summary>
    /// Running money total shown in totalMoneyText; Init sets it from the player info and
    /// showPlusSubMoneyFromTotal adds each change to it.
    /// </summary>
    public long InputMoney;
    [SerializeField]
    private Image timeLapseCircle;
    [SerializeField]
    private Image avatarImage;
    private Vector3 originPosMoneyText;

    public GameObject WinImage;

    public Text nameText;
    public Text totalMoneyText;
    public int playerID;
    public Text TextBetMoney;
    [SerializeField]
    private Transform cashTransform;
    public Transform ChipFly;
    /// <summary>
    /// Captured in Init; ResetChipPos puts the chip back here after each flight, so Init has to run
    /// before FlyMoney.
    /// </summary>
    private Vector3 originPosChipFly;

    public Image[] cardArr;
    /// <summary>
    /// Filled by SetMyCardInfoList and FlipCard, read by ShowCardMax and GetSpriteCardInfoList, and
    /// handed out live by GetCardsInfo.
    /// </summary>
    private List<CardInfo> myCardInfoList = new List<CardInfo>();
    /// <summary>
    /// Pool of finished floating money texts, reused by GetSubMoneyObject before any new one is
    /// instantiated.
    /// </summary>
    private Stack<GameObject> plusSubMoneyList = new Stack<GameObject>();

    #region DANHBIEN

    [SerializeField]
    private Button ButtonDanhBienNho;
    [SerializeField]
    private Button ButtonDanhBienLon;
    [SerializeField]
    private GameObject objectChapNhanDanhBienNho;
    [SerializeField]
    private GameObject objectChapNhanDanhBienLon;
    [SerializeField]
    private Text acceptedDanhBienText;
    [SerializeField]
    private GameObject iconExitObject;
    [SerializeField]
    private GameObject scoreImage;
    [SerializeField]
    private Text scoreText;

    private long moneyBienNho;
    private long moneyBienLon;

    public Sprite choosenBien;
    public Sprite normalBien;

    /// <summary>
    /// Only the chuaRequestDanhBien and receivedRequestedDanhBien cases write this; flippedCard
    /// reads it.
    /// </summary>
    private PlayerManager.DanhBienCase currentDanhBienCase = PlayerManager.DanhBienCase.chuaRequestDanhBien;


    #endregion
    /// <summary>
    /// Number of floating money texts started and not yet finished; each new one waits this many
    /// seconds, and OnBattleStop sets it back to 0.
    /// </summary>
    private int subIndex = 0;

    [SerializeField]
    private GameObject plusSubPrefab;
    [SerializeField]
    private GameObject chuongObject;
    [SerializeField]
    private GameObject gaObject;

    [SerializeField]
    private Sprite normalBienSprite;
    [SerializeField]
    private Sprite receivedBienSprite;
    [SerializeField]
    private Sprite acceptedBienSprite;

    public void Init(PLAYER_INFOS infos)
    {
        // The small and large DanhBien amounts are the table's min and max bet;
        // receivedRequestedDanhBien compares incoming money against the small one.
        moneyBienNho = BSingleton<UIGameProcess>.Instance.GameInfo.minBet;
        moneyBienLon = BSingleton<UIGameProcess>.Instance.GameInfo.maxBet;

        if (ButtonDanhBienLon != null)
            ButtonDanhBienLon.transform.GetComponentInChildren<Text>(true).text = Utilities.formatMoney(moneyBienLon);

        if (ButtonDanhBienNho != null)
            ButtonDanhBienNho.transform.GetComponentInChildren<Text>(true).text = Utilities.formatMoney(moneyBienNho);

        this.playerInfos = infos;
        this.InputMoney = infos.InputMoney;

        // The local player's own seat uses the sprite held by ClientApp; any other seat loads its
        // sprite asynchronously from profile_avatar, falling back to "ava0" when loading yields
        // null.
        if (avatarImage != null && ClientApp.Ins.avatarSpite != null && BSingleton<UIGameProcess>.Instance.playerID == infos.playerId)
        {
            avatarImage.overrideSprite = ClientApp.Ins.avatarSpite;
        }
        else if (avatarImage != null)
        {
            SingletonMonoBehaviour<LoadAssets>.Instance.LoadSprite(GameData.AvatarIcon.Get(infos.profile_avatar), (Sprite sp) => {
                if (sp != null)
                    avatarImage.overrideSprite = sp;
                else
                    avatarImage.overrideSprite = Resources.Load<Sprite>("ava0");
            });
        }

        originPosChipFly = ChipFly.position;
        nameText.text = infos.name;
        totalMoneyText.text = Utilities.formatMoney(InputMoney);
        playerID = infos.playerId;
        // A new seat starts with its cards hidden until FlipCard shows them.
        ActiveCards(false);
    }

    private void OnEnable()
    {
        if (ButtonDanhBienLon != null)
            ButtonDanhBienLon.gameObject.SetActive(false);
        if (ButtonDanhBienNho != null)
            ButtonDanhBienNho.gameObject.SetActive(false);

        // Passing -1 hides chuongObject for any playerID other than -1.
        UpdateChuong(-1);
        ResetCard();
        scoreImage.SetActive(false);
        ShowExitIcon(false);
        showGa(false);
        timeLapseCircle.fillAmount = 0;
        SetBetMoney(0);
    }

    private void Disable()
    {
        if (ButtonDanhBienLon != null)
            ButtonDanhBienLon.onClick.RemoveAllListeners();
        if (ButtonDanhBienNho != null)
            ButtonDanhBienNho.onClick.RemoveAllListeners();
    }

    public void SetBetMoney(long betMoney)
    {
        TextBetMoney.text = Utilities.formatMoney(betMoney);
    }

    public void FlyMoney(Transform desPos)
    {
        ChipFly.gameObject.SetActive(true);
        ChipFly.position = cashTransform.position;
        // Tagged with this seat so that OnBattleStop's Kill(this, true) completes the flight and
        // the chip still returns through ResetChipPos.
        ChipFly.transform.DOMove(desPos.transform.position, 1.5f).SetId(this).OnComplete(ResetChipPos);
    }

    public void FlyMoneyChiken()
    {
        showGa(true);
        // gaObject stays visible after the flight; only showGa(false), for example in
        // OnBattleStop, hides it again.
        FlyMoney(BSingleton<UIBacayManager>.Instance.chickenTrans);
    }

    private void ResetChipPos()
    {
        ChipFly.position = originPosChipFly;
        ChipFly.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns one sprite per stored card, in list order.
    /// </summary>
    public List<Sprite> GetSpriteCardInfoList()
    {
        List<Sprite> cardInfoSpriteList = new List<Sprite>();
        foreach (var cardinfo in myCardInfoList)
        {
            cardInfoSpriteList.Add(Utilities.loadCardSprite(cardinfo));
        }

        return cardInfoSpriteList;
    }

    /// <summary>
    /// Stores the cards without showing or flipping them; the card images stay hidden until
    /// FlipCard.
    /// </summary>
    public void SetMyCardInfoList(List<CardInfo> cardInfoList)
    {
        ActiveCards(false);
        myCardInfoList.Clear();
        myCardInfoList.AddRange(cardInfoList);
    }

    public void PushDownAll()
    {
        // A copy: FlipCard refills myCardInfoList from its argument.
        FlipCard(new List<CardInfo>(myCardInfoList));
    }

    public void FlipCard(List<CardInfo> cardInfoList)
    {
        // cardArr needs at least as many images as cardInfoList has entries, or the indexing below
        // goes out of range.
        ActiveCards(true);
        myCardInfoList.Clear();
        myCardInfoList.AddRange(cardInfoList);

        for (int i = 0; i < cardInfoList.Count; i++)
        {
            Debug.Log("FlipCard: " + cardInfoList[i].cardnumber + " - " + cardInfoList[i].cardtype);
            // A per-iteration copy, so each completion callback sets the sprite of its own card
            // rather than the last one.
            int index = i;
            // The card turns edge-on over 0.75 s and its face sprite is swapped while it is
            // invisible. The second tween then starts 0.75 s later and turns it back, so one flip
            // takes 1.5 s.
            cardArr[index].transform.DORotate(new Vector3(0f, 90.0f, 0f), 0.75f).OnComplete(() =>
            {
                cardArr[index].sprite = Utilities.loadCardSprite(cardInfoList[index]);
            });
            cardArr[index].transform.DORotate(new Vector3(0f, 0f, 0f), 0.75f).SetDelay(0.75f);
        }
    }

    private void ResetCard()
    {
        BSingleton<UIGameMgr>.Instance.ShowMessage("CHỜ VÁN MỚI BẮT ĐẦU", 0);
        // Every card gets this back sprite once loading finishes, which can be after ResetCard
        // returns.
        string uri = "PlayingCards/matsau1";
        SingletonMonoBehaviour<LoadAssets>.Instance.LoadSprite(uri, (Sprite sprite) =>
        {
            if (sprite != null)
            {
                for (int i = 0; i < cardArr.Length; i++)
                {
                    cardArr[i].sprite = sprite;
                    Vector3 pos = cardArr[i].transform.localPosition;
                    // Local y 7 is the resting height; ShowCardMax raises one card to 47, and this
                    // puts it back.
                    pos.y = 7;
                    cardArr[i].transform.localPosition = pos;
                }
            }
            else
            {
                Debug.LogWarning("not found sprite" + uri);
            }
        });
    }

    public void SetDanhBienCase(PlayerManager.DanhBienCase danhbienCase, long orderid = 0, long money = 0)
    {
        // Both buttons must exist; a seat without them ignores every case.
        if (ButtonDanhBienLon == null || ButtonDanhBienNho == null) return;
        // Listeners are cleared first, so after each call only the listeners added in that call
        // remain. The battleStop, flippedCard and acceptedDanhBien cases therefore leave both
        // buttons without a click action.
        ButtonDanhBienLon.onClick.RemoveAllListeners();
        ButtonDanhBienNho.onClick.RemoveAllListeners();

        switch (danhbienCase)
        {
            case PlayerManager.DanhBienCase.flippedCard:
                //nếu đã đc chấp nhận danh biên thì ko cho chọn nữa
                if (currentDanhBienCase != PlayerManager.DanhBienCase.acceptedDanhBien)
                {
                    ButtonDanhBienLon.gameObject.SetActive(false);
                    ButtonDanhBienNho.gameObject.SetActive(false);
                }
                break;
            case PlayerManager.DanhBienCase.battleStop:
                ButtonDanhBienLon.gameObject.SetActive(false);
                ButtonDanhBienNho.gameObject.SetActive(false);
                ButtonDanhBienNho.image.sprite = normalBien;
                ButtonDanhBienLon.image.sprite = normalBien;
                acceptedDanhBienText.transform.parent.gameObject.SetActive(false);
                break;
            case PlayerManager.DanhBienCase.chuaRequestDanhBien:
                currentDanhBienCase = PlayerManager.DanhBienCase.chuaRequestDanhBien;
                ButtonDanhBienNho.image.sprite = normalBien;
                ButtonDanhBienLon.image.sprite = normalBien;
                // The seat whose playerID matches chuongPlayerId gets no DanhBien buttons; every
                // other seat shows both.
                if (playerID != BSingleton<UIBacayManager>.Instance.chuongPlayerId)
                {
                    ButtonDanhBienNho.gameObject.SetActive(true);
                    ButtonDanhBienNho.onClick.AddListener(() =>
                    {
                        Debug.LogWarning("ButtonDanhBienNho Click");
                        // Choosing one amount hides the other button and marks the chosen one with
                        // receivedBienSprite. acceptedDanhBien later reads that sprite to know
                        // which one was chosen.
                        ButtonDanhBienLon.gameObject.SetActive(false);
                        ButtonDanhBienNho.image.sprite = receivedBienSprite;
                        // The long amount is cast to uint for BetToPlayer.
                        BSingleton<UIBacayManager>.Instance.BetToPlayer(playerID, (uint)moneyBienNho);
                    });

                    ButtonDanhBienLon.gameObject.SetActive(true);
                    ButtonDanhBienLon.onClick.AddListener(() =>
                    {
                        Debug.LogWarning("ButtonDanhBienLon Click");
                        ButtonDanhBienNho.gameObject.SetActive(false);
                        ButtonDanhBienLon.image.sprite = receivedBienSprite;
                        BSingleton<UIBacayManager>.Instance.BetToPlayer(playerID, (uint)moneyBienLon);
                    });
                }

                break;
            case PlayerManager.DanhBienCase.receivedRequestedDanhBien:
                currentDanhBienCase = PlayerManager.DanhBienCase.receivedRequestedDanhBien;
                // Only an exact match with the small amount selects the small button; any other
                // amount goes to the large one. With minBet 1000, money 1000 picks the small
                // button and 5000 the large one. This case does not activate either button.
                if (money == moneyBienNho)
                {
                    ButtonDanhBienNho.image.sprite = receivedBienSprite;
                    ButtonDanhBienNho.onClick.AddListener(() =>
                    {
                        Debug.LogWarning("ButtonDanhBienNho Accept");
                        // Clicking the marked button accepts the request identified by orderid.
                        BSingleton<UIBacayManager>.Instance.AcceptBet(playerID, orderid);
                    });
                }
                else
                {
                    ButtonDanhBienLon.image.sprite = receivedBienSprite;
                    ButtonDanhBienLon.onClick.AddListener(() =>
                    {
                        Debug.LogWarning("ButtonDanhBienLon Accept");
                        BSingleton<UIBacayManager>.Instance.AcceptBet(playerID, orderid);
                    });
                }
                break;
            case PlayerManager.DanhBienCase.acceptedDanhBien:
                
                // The sprite reference is the record of which amount was requested: that button
                // becomes acceptedBienSprite and the other one is hidden.
                if (ButtonDanhBienLon.image.sprite == receivedBienSprite)
                {
                    ButtonDanhBienLon.image.sprite = acceptedBienSprite;
                    ButtonDanhBienNho.gameObject.SetActive(false);
                }
                if (ButtonDanhBienNho.image.sprite == receivedBienSprite)
                {
                    ButtonDanhBienNho.image.sprite = acceptedBienSprite;
                    ButtonDanhBienLon.gameObject.SetActive(false);
                }
                acceptedDanhBienText.transform.parent.gameObject.SetActive(true);
                break;
        }
    }

    public void showPlusSubMoneyFromTotal(long textmoney)
    {
        // The total changes at once, while the floating text for the change may appear later.
        InputMoney += textmoney;
        totalMoneyText.text = Utilities.formatMoney(InputMoney);
        Debug.Log("--------showPlusSubMoneyFromTotal" + textmoney);
        // The current subIndex becomes the delay in seconds, so changes arriving together show one
        // second apart: three calls in a row wait 0, 1 and 2 s.
        StartCoroutine(OnShowPlusSubMoneyFromTotal(subIndex, textmoney));
    }

    private IEnumerator OnShowPlusSubMoneyFromTotal(int delay, long textmoney)
    {
        // This runs before the first yield, so the increment is in place before the next
        // showPlusSubMoneyFromTotal call reads subIndex.
        subIndex++;
        yield return new WaitForSeconds(delay * 1f);

        // The plusSubPrefab object must carry a Text component, which GetComponent below relies
        // on.
        GameObject go = GetSubMoneyObject();
        Text MoneyTextPlusSub = go.GetComponent<Text>();
        MoneyTextPlusSub.gameObject.SetActive(true);
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;

        // Only positive amounts get a "+" prefix; zero and negative amounts are formatted as they
        // are.
        if (textmoney > 0)
        {
            MoneyTextPlusSub.text = "+" + Utilities.formatMoney(textmoney);
        }
        else
        {
            MoneyTextPlusSub.text = Utilities.formatMoney(textmoney);
        }

        // Negative amounts are red; zero and positive amounts are green.
        MoneyTextPlusSub.color = textmoney < 0 ? Color.red : Color.green;
        // The text rises to local y 150 over 3 s and then goes back into the pool; tagging it with
        // this seat lets OnBattleStop finish it early.
        MoneyTextPlusSub.transform.DOLocalMoveY(150f, 3f).SetId(this)
            .OnComplete(() =>
            {
                go.SetActive(false);
                plusSubMoneyList.Push(go);
                subIndex--;
            });
    }

    private GameObject GetSubMoneyObject()
    {
        if (plusSubMoneyList.Count > 0)
        {
            return plusSubMoneyList.Pop();
        }
        else
        {
            // New texts are parented to this seat, so the local reset positions in the coroutine
            // are relative to it.
            return Instantiate(plusSubPrefab, Vector3.zero, Quaternion.identity, transform);
        }
    }

    #region COUNTDOWNTIMER
    public void UpdatePhasePlayer(CARDDEF.PHASE phase, float duration)
    {
        // No case does anything, so every phase reaches countDown with the given duration.
        switch (phase)
        {
            case CARDDEF.PHASE.NONE:
                break;
            case CARDDEF.PHASE.WAIT:
                break;
            case CARDDEF.PHASE.BET:
                break;
            case CARDDEF.PHASE.DRAW:
                break;
            case CARDDEF.PHASE.DISCARD:
                break;
            case CARDDEF.PHASE.SUMMON:
                break;
            case CARDDEF.PHASE.SKIP:
                break;
            case CARDDEF.PHASE.DONE:
                break;
            default:
                break;
        }
        countDown(duration);
        
    }

    /// <summary>
    /// Fills the ring linearly from 0 to 1 over the given seconds, then clears it; starting again
    /// stops the earlier countdown and resets the fill to 0 first.
    /// </summary>
    public void countDown(float time)
    {
        // The tween's id is the ring itself, which is what DOTween.Kill here and in OnBattleStop
        // match against.
        DOTween.Kill(timeLapseCircle);
        timeLapseCircle.fillAmount = 0f;
        DOTween.To(() => timeLapseCircle.fillAmount, x => timeLapseCircle.fillAmount = x, 1.0f, time).SetId(timeLapseCircle).SetEase(Ease.Linear).OnComplete(() =>
        {
            timeLapseCircle.fillAmount = 0f;
        });
    }

    private IEnumerator countDownEnum(float time)
    {
        // Each frame adds deltaTime / time, so the ring fills in about time seconds.
        while (timeLapseCircle.fillAmount < 1)
        {
            timeLapseCircle.fillAmount += Time.deltaTime / time;
            yield return new WaitForEndOfFrame();
        }
        timeLapseCircle.fillAmount = 0.0f;
    }
    #endregion

    public void OnBattleStop()
    {
        // Stops the floating money coroutines still in their delay.
        StopAllCoroutines();
        // Only this seat's tweens stop: the chip and the floating money texts run to their end first
        // and go back as on arrival; the texts still waiting no longer count for the delay.
        DOTween.Kill(this, true);
        DOTween.Kill(timeLapseCircle);
        // Zeroed after the kill, so later money changes start again without delay.
        subIndex = 0;
        // Hides both DanhBien buttons, restores their normal sprite and hides the accepted text.
        SetDanhBienCase(PlayerManager.DanhBienCase.battleStop);
        SetBetMoney(0);
        showGa(false);
        ResetCard();
        scoreImage.SetActive(false);
        timeLapseCircle.fillAmount = 0;
        ActiveCards(false);
    }

    public void UpdateChuong(int playerIDChuong)
    {
        // Calls made while the seat is inactive are ignored and leave chuongObject as it was; the
        // same holds for showGa and ShowExitIcon.
        if (gameObject.activeSelf)
            chuongObject.SetActive(playerID == playerIDChuong);
    }

    public void showGa(bool isShow)
    {
        if (gameObject.activeSelf)
            gaObject.SetActive(isShow);
    }

    public void ShowScore(int score)
    {
        // The score badge stays up until OnEnable or OnBattleStop hides it.
        scoreImage.SetActive(true);
        scoreText.text = score.ToString();
    }

    public void ShowExitIcon(bool isShowLeaveRoom = false)
    {
        if (gameObject.activeSelf)
            iconExitObject.SetActive(isShowLeaveRoom);
    }

    /// <summary>
    /// Highlight thẻ lớn nhất.
    /// </summary>
    public void ShowCardMax()
    {
        // Index of the card to raise; it stays 0 when the list is empty, so cardArr must hold at
        // least one image.
        int numOfCardShowMax = 0;
        // Starts at number 0 with BICH, so the first BICH card already beats it.
        int strongestNumCard = 0;
        CARDDEF.CARDTYPE strongestCardType = CARDDEF.CARDTYPE.BICH;
        // Suit strength rises along this list: BICH, TEP, CO, RO.
        List<CARDDEF.CARDTYPE> cardTypeOrderList = new List<CARDDEF.CARDTYPE>() { CARDDEF.CARDTYPE.BICH, CARDDEF.CARDTYPE.TEP, CARDDEF.CARDTYPE.CO, CARDDEF.CARDTYPE.RO };
        for (int i = 0; i < myCardInfoList.Count; i++)
        {
            CardInfo cardinfo = myCardInfoList[i];

            // Number 1 of RO wins at once and ends the search.
            if (cardinfo.cardnumber == 1 && cardinfo.cardtype == CARDDEF.CARDTYPE.RO)
            {
                numOfCardShowMax = i;
                break;
            }

            // A stronger suit wins whatever its number. For 5 TEP, 9 BICH, 2 CO: 5 TEP beats the
            // start, 9 BICH loses on suit and 2 CO wins on suit, so index 2 is raised.
            if (cardTypeOrderList.FindIndex(x => x == cardinfo.cardtype) > cardTypeOrderList.FindIndex(x => x == strongestCardType))
            {
                strongestNumCard = cardinfo.cardnumber;
                strongestCardType = cardinfo.cardtype;
                numOfCardShowMax = i;
                continue;
            }
            else if (cardTypeOrderList.FindIndex(x => x == cardinfo.cardtype) == cardTypeOrderList.FindIndex(x => x == strongestCardType) && cardinfo.cardnumber > strongestNumCard)
            {               
                strongestNumCard = cardinfo.cardnumber;
                strongestCardType = cardinfo.cardtype;
                numOfCardShowMax = i;
                continue;
            } 
        }

        // Raised from the resting y 7; ResetCard brings it back down.
        cardArr[numOfCardShowMax].transform.DOLocalMoveY(47, 0.5f);
    }

    /// <summary>
    /// Bật tắt hiển thị thẻ.
    /// </summary>
    public void ActiveCards(bool isActive)
    {
        foreach (Image card in cardArr)
        {
            card.gameObject.SetActive(isActive);
        }
    }

    /// <summary>
    /// Lấy ra danh sách thẻ người chơi.
    /// </summary>
    public List<CardInfo> GetCardsInfo()
    {
        // This is the live list, so later SetMyCardInfoList or FlipCard calls change what the
        // caller holds.
        return this.myCardInfoList;
    }
}
