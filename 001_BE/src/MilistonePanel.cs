/*
 * Lists the rooms for the chosen currency and, once a room is picked, either enters it directly or
 * opens a bank dialog where the player chooses how much money to bring in. The two currency
 * buttons set moneyType, tell UIGameMgr, and rebuild the room buttons; enabling the panel selects
 * the ruby list. Each room button calls OpenBank, which checks the room and the balance, then sets
 * up the slider, step buttons and OK and Cancel actions for that room. The chosen amount is kept
 * in currentValue, updated by the slider handler, and EnterService sends it in the argument slot
 * for the current currency.
 */
using UnityEngine;
using UnityEngine.UI;
using GameData;
using KBEngine;

public class MilistonePanel : MonoBehaviour
{
    [SerializeField]
    GameObject RoomTypeButtonPrefs;
    [SerializeField]
    Transform RoomTypeParent;
    [SerializeField]
    Button InitXu;
    [SerializeField]
    Button InitRuby;

    [SerializeField]
    Button btnDecreaseMoney;
    [SerializeField]
    Button btnIncreaseMoney;
    [SerializeField]
    Button btnOK;
    [SerializeField]
    Button btnCancel;
    [SerializeField]
    Toggle btnAutoCharge;
    [SerializeField]
    Text curMoney;
    [SerializeField]
    Text MinMoney;
    [SerializeField]
    Text MaxMoney;
    [SerializeField]
    Text selectMoney;
    [SerializeField]
    Slider sliderbar;
    [SerializeField]
    GameObject bankObj;

    public CARDDEF.MONEY moneyType;
    /// <summary>
    /// Step size for the plus and minus buttons and for snapping; equals the room's maxBet.
    /// </summary>
    float UnitPerSlide;
    /// <summary>
    /// Amount sent on OK, after snapping.
    /// </summary>
    float currentValue;

    void Awake()
    {
        InitXu.onClick.AddListener(() => {
            moneyType = CARDDEF.MONEY.Gold_Xu_Bac;
            BSingleton<UIGameMgr>.Instance.SetMoneyType(moneyType);
            initButtonRoomType(moneyType);
        });
        InitRuby.onClick.AddListener(() => {
            moneyType = CARDDEF.MONEY.Cash_Ruby;
            BSingleton<UIGameMgr>.Instance.SetMoneyType(moneyType);
            initButtonRoomType(moneyType);
        });
    }

    // Use this for initialization
    void Start()
    {
    }

    void OnEnable()
    {
        // Simulating the click reuses the button's setup path, so each open starts on rubies.
        InitRuby.onClick.Invoke();
    }

    void OnDestroy()
    {
        InitXu.onClick.RemoveAllListeners();
        InitRuby.onClick.RemoveAllListeners();
    }

    void initButtonRoomType(CARDDEF.MONEY unit)
    {
        foreach (Transform child in RoomTypeParent)
        {
            // Old room buttons are removed before the new list is added; Destroy completes at the
            // end of the frame.
            Destroy(child.gameObject);
        }

        foreach (RoomServices room in BSingleton<UIGameMgr>.Instance.GetRoomList(unit))
        {
            GameObject item = Instantiate(RoomTypeButtonPrefs);
            item.GetComponent<ItemMilestone>().MilestoneSelectButton.onClick.AddListener(() =>
            {
                OpenBank(room.ServiceId);
            });
            Text RoomName = item.transform.GetComponent<ItemMilestone>().MoneyText;
            RoomName.text = room.Name;
            // Ruby rooms are labelled red and gold rooms white, matching the balance colour in
            // OpenBank.
            RoomName.color = (unit == CARDDEF.MONEY.Cash_Ruby ? Color.red : Color.white);
            item.transform.SetParent(RoomTypeParent);
            item.transform.localScale = Vector3.one;
        }
    }

    void OpenBank(int ServiceId) {
        RoomServices room = AsData<RoomServices>.Get(ServiceId);
        // Nothing happens for a disabled room or when the balance is below the room's maxBet.
        if (room.enable == 0) return;
        if (room.maxBet > ClientApp.thePlayer.availableMoney(moneyType)) return;// tk khong du dieu kien
        if(BSingleton<UIGameMgr>.Instance.gameInfo.fixMoney == 1)//khong hien bang dieu khien
        {
            BSingleton<UIGameMgr>.Instance.EnterService(ServiceId, 0, 0,0);
        }
        else
        {
            // The range runs from maxBet to ten times maxBet, capped at the balance; for example
            // maxBet 1000 with 7500 available gives 1000 to 7500 in steps of 1000.
            long MinValue = room.maxBet, MaxValue = room.maxBet * 10;
            if (MaxValue > ClientApp.thePlayer.availableMoney(moneyType))
                MaxValue = ClientApp.thePlayer.availableMoney(moneyType);

            if (moneyType == CARDDEF.MONEY.Cash_Ruby)
            {
                curMoney.text = Utilities.formatMoney(ClientApp.thePlayer.availableCash);
                curMoney.color = Color.red;
            }
            else
            {
                curMoney.text = Utilities.formatMoney(ClientApp.thePlayer.availableGold);
                curMoney.color = Color.white;
            }
            sliderbar.wholeNumbers = true;
            UnitPerSlide = MinValue;
            MinMoney.text = Utilities.formatMoney(MinValue);
            sliderbar.minValue = MinValue;
            sliderbar.value = MinValue;

            // The dialog is shared by all rooms, so old listeners are removed before adding ones
            // that capture this room's limits.
            btnDecreaseMoney.onClick.RemoveAllListeners();
            btnDecreaseMoney.onClick.AddListener(() =>
            {
                // The step buttons move by one maxBet and clamp to the range; the slider event
                // then snaps the result.
                sliderbar.value = Mathf.Clamp(sliderbar.value - UnitPerSlide, MinValue, MaxValue);
            });

            // Set directly so OK sends the minimum even if the slider never moves.
            currentValue = MinValue;
            selectMoney.text = Utilities.formatMoney(MinValue);
            MaxMoney.text = Utilities.formatMoney(MaxValue);
            sliderbar.maxValue = MaxValue;

            btnIncreaseMoney.onClick.RemoveAllListeners();
            btnIncreaseMoney.onClick.AddListener(() =>
            {
                sliderbar.value = Mathf.Clamp(sliderbar.value + UnitPerSlide, MinValue, MaxValue);
            });

            sliderbar.onValueChanged.RemoveAllListeners();
            sliderbar.onValueChanged.AddListener(value => {
                ValueChangeCheck();
            });

            btnOK.onClick.RemoveAllListeners();
            btnOK.onClick.AddListener(() => {
                EnterService(room);
            });

            btnCancel.onClick.RemoveAllListeners();
            btnCancel.onClick.AddListener(delegate {
                bankObj.SetActive(false);
            });
            bankObj.SetActive(true);
        }
    }

    void EnterService(RoomServices room) {
        long moneyToJoin = (long)currentValue;
        // Auto-charge is sent as 1 or 0 from the toggle.
        int autoCharge = btnAutoCharge.isOn ? 1 : 0;
        bankObj.SetActive(false);

        // Ruby amounts go in the third argument and gold amounts in the second, with the other
        // left at 0.
        if (moneyType == CARDDEF.MONEY.Cash_Ruby)
        {
            BSingleton<UIGameMgr>.Instance.EnterService(room.id, 0, moneyToJoin, autoCharge);
        }
        else
        {
            BSingleton<UIGameMgr>.Instance.EnterService(room.id, moneyToJoin, 0, autoCharge);
        }
    }

    void ValueChangeCheck()
    {
        // Snaps the value to a multiple of maxBet. With a step of 1000, 2400 becomes 2000 and 2600
        // becomes 3000. At a capped maximum that is not a multiple, the snapped value is held at the
        // cap, so it never asks for more than the balance.
        currentValue = Mathf.Clamp(Mathf.Round(sliderbar.value / (UnitPerSlide)) * (UnitPerSlide), sliderbar.minValue, sliderbar.maxValue);
        selectMoney.text = Utilities.formatMoney((long)currentValue);
    }
}
