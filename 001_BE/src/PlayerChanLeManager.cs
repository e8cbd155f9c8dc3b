/*
 * One player's seat on the table: it shows the player's name and money, a countdown ring, a dealer
 * marker and an exit icon, and it animates a flying chip and rising plus or minus money labels.
 * Init has to run before the chip flies, because it records the chip's resting position that each
 * flight returns to. Every tween is tagged with the seat itself, so OnBattleStop can complete all
 * of them at once. Used money labels are kept in a stack and reused instead of being created
 * again.
 */
using DG.Tweening;
using KBEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;



public class PlayerChanLeManager : MonoBehaviour
{
    public enum DanhBienCase
    {
        flippedCard,
        battleStop,
        chuaRequestDanhBien,
        receivedRequestedDanhBien,
        acceptedDanhBien,
    }

    public PLAYER_INFOS playerInfos;
    [SerializeField] Image timeLapseCircle;
    Vector3 originPosMoneyText;
    public Text nameText, totalMoneyText;
    public int playerID;
    [SerializeField] GameObject iconExitObject;
    /// <summary>
    /// Number of money labels that are waiting or still rising; each new label waits that many
    /// seconds, so labels started in the same frame appear 0, 1 and 2 seconds apart.
    /// </summary>
    private int subIndex;
    [SerializeField] GameObject plusSubPrefab;
    [SerializeField] GameObject chuongObject;
    public Transform ChipFly;
    Vector3 originPosChipFly;

    /// <summary>
    /// Hidden labels ready for reuse; GetSubMoneyObject takes from here before it creates a new
    /// one.
    /// </summary>
    Stack<GameObject> plusSubMoneyList = new Stack<GameObject>();
    DanhBienCase currentDanhBienCase = DanhBienCase.chuaRequestDanhBien;

    public void Init(PLAYER_INFOS infos)
    {
        playerInfos = infos;
        // ResetChipPos moves the chip back to this position after every flight, so Init must come
        // before FlyMoney.
        originPosChipFly = ChipFly.position;
        nameText.text = infos.name;
        totalMoneyText.text = Utilities.formatMoney(infos.money);
        playerID = infos.playerId;
    }


    void OnEnable()
    {
        // With -1 the dealer marker stays hidden unless this seat's playerID is itself -1.
        UpdateChuong(-1);
        ShowExitIcon(false);
        timeLapseCircle.fillAmount = 0;
    }
    void Disable()
    {

    }




    public void FlyMoney(Transform desPos)
    {
         ChipFly.gameObject.SetActive(true);
        // Each flight starts from the seat, wherever the previous flight left the chip.
        ChipFly.position = transform.position;
        // The tween carries the seat as its id, so OnBattleStop completes it and the chip goes
        // back to rest at once.
        ChipFly.DOMove(desPos.transform.position, 1.5f).SetId(this).OnComplete(() =>
         {
             ResetChipPos();
         });
    }

    public void FlyMoneyChiken()
    {
        FlyMoney(UIBacayManager.Instance.chickenTrans);
    }

    void ResetChipPos()
    {
        ChipFly.position = originPosChipFly;
        ChipFly.gameObject.SetActive(false);
    }

    /// <summary>
    /// The total changes at once and only the label is delayed; for example a total of 50000 with
    /// -1000 shows 49000 right away.
    /// </summary>
    public void showPlusSubMoneyFromTotal(int textmoney)
    {
        long money = this.playerInfos.money;
        money += textmoney;
        this.playerInfos.money = money;
        totalMoneyText.text = Utilities.formatMoney(money);

        // StartCoroutine runs the coroutine up to its first wait before returning, so subIndex is
        // already raised when the next call reads it.
        StartCoroutine(OnShowPlusSubMoneyFromTotal(subIndex, textmoney));
    }

    IEnumerator OnShowPlusSubMoneyFromTotal(int delay, int textmoney)
    {
        subIndex += 1;
        yield return new WaitForSeconds(delay * 1f);
        var go = GetSubMoneyObject();
        var MoneyTextPlusSub = go.GetComponent<Text>();
        MoneyTextPlusSub.gameObject.SetActive(true);
        // A reused label ends its last rise at y 150, so it has to be moved back to the seat
        // first.
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
        // Zero takes the else branch and is shown with no sign, and it is coloured green because
        // it is not below zero.
        if (textmoney > 0)
        {
            MoneyTextPlusSub.text = "+" + Utilities.formatMoney(textmoney);
        }
        else
            MoneyTextPlusSub.text = Utilities.formatMoney(textmoney);

        MoneyTextPlusSub.color = textmoney < 0 ? Color.red : Color.green;
        // The label rises 150 units over 3 seconds, then goes back to the pool and gives up its
        // delay slot.
        MoneyTextPlusSub.transform.DOLocalMoveY(150, 3).SetId(this).OnComplete(() =>
        {
            go.SetActive(false);
            plusSubMoneyList.Push(go);
            subIndex -= 1;
        });
    }



    GameObject GetSubMoneyObject()
    {
        if (plusSubMoneyList.Count > 0)
        {
            return plusSubMoneyList.Pop();
        }
        else
        {
            // New labels are children of the seat, so their local position of zero is the seat's
            // centre.
            return Instantiate(plusSubPrefab, Vector3.zero, Quaternion.identity, this.transform);

        }
    }


    public void countDown(float time)
    {
        // Stops the previous countdown and resets the ring to empty first, so a restarted countdown
        // always fills from zero.
        DOTween.Kill(timeLapseCircle);
        timeLapseCircle.fillAmount = 0;

        // The ring fills linearly from empty to full over the given seconds, then goes empty
        // again.
        timeLapseCircle.DOFillAmount(1, time).SetEase(Ease.Linear).SetId(this).OnComplete(() =>
        {
            timeLapseCircle.fillAmount = 0;
        });

    }

    IEnumerator countDownEnum(float time)
    {
        // Fills by deltaTime divided by time each frame; with time 2 the ring gains about half its
        // size per second.
        while (timeLapseCircle.fillAmount < 1)
        {
            timeLapseCircle.fillAmount += Time.deltaTime / time;
            yield return new WaitForEndOfFrame();
        }
        timeLapseCircle.fillAmount = 0;
    }

    public void OnBattleStop()
    {
        
            // Labels still in their wait are stopped before they take a pooled object, so nothing
            // stays out of the pool.
            StopAllCoroutines();
        // Completes only this seat's tweens, so the chip and the labels go back to rest; the labels
        // stopped while waiting leave no delay behind.
        DOTween.Kill(this, true);
        // Completing the tweens runs their callbacks, which lower subIndex, but stopped coroutines
        // never do, so the counter is set to zero here.
        subIndex = 0;
        timeLapseCircle.fillAmount = 0;
    }

    public void UpdateChuong(int playerIDChuong)
    {
        // Inactive seats keep their marker as it is.
        if (gameObject.activeSelf)
        {
            chuongObject.SetActive(playerID == playerIDChuong);
        }

    }

    public void ShowExitIcon(bool isActive)
    {
        if (gameObject.activeSelf)
            iconExitObject.SetActive(isActive);
    }
}
