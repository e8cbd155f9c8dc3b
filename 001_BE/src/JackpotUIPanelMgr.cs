/*
 * Shows the jackpot amounts of slot games for one bet tier ("board") in a scrolling list.
 * OpenBoard and the toggle handlers set the board and, through RegisterSlotService, fire KBEngine
 * events that add or remove a server listener for that board's slot services. The server's answer
 * arrives in OnGetJackpotInfo, which rebuilds dicJackpots by grouping services of the current
 * board by minimum bet and then calls ShowJackpot. ShowJackpot despawns the old rows and spawns
 * pooled rows for the group whose key equals getBet. OnDisable removes the listener, so the board
 * and dicJackpots are the state shared across these calls.
 */
using System.Collections.Generic;
using KBEngine;
using static GameData.Slot;
using Lean;
using UnityEngine;
using UnityEngine.UI;

public class JackpotUIPanelMgr : BSingleton<JackpotUIPanelMgr>
{
    [SerializeField]
    private GameObject jackpotItemObject;

    /// <summary>
    /// Rows currently on screen; ClearItem returns each one to LeanPool before every redraw, so
    /// this list must hold exactly the spawned rows.
    /// </summary>
    private List<JackpotPanelItem> lstItem = new List<JackpotPanelItem>();

    [SerializeField]
    private Transform parrentContent;

    private class jackpotInfo
    {
        public string gameName { get; set; }

        public int serviceId { get; set; }

        public int MinBet { get; set; }

        public int Money { get; set; }
    }

    /// <summary>
    /// Jackpots of the current board keyed by the service's minimum bet; it is cleared and rebuilt
    /// wholly on every OnGetJackpotInfo.
    /// </summary>
    private Dictionary<int, List<jackpotInfo>> dicJackpots = new Dictionary<int, List<jackpotInfo>>();
    // Use this for initialization
    void Start()
    {

    }

    /// <summary>
    /// Maps the board to the dicJackpots key that ShowJackpot reads: board 1 gives 100, 2 gives
    /// 1000 and 3 gives 10000; any other value, including -1 and 0, falls back to 100.
    /// </summary>
    int getBet
    {
        get
        {
            if (board == 1)
            {
                return 100;
            }
            else if (board == 2)
            {
                return 1000;
            }
            else if (board == 3)
            {
                return 10000;
            }

            return 100;
        }
    }
    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Selected tier, -1 while none has been chosen; RegisterSlotService reads a negative value as
    /// "no listener".
    /// </summary>
    private int board = -1;

    /// <summary>
    /// Swaps the server listener from one board to another, removing first and adding second; -1 on
    /// either side skips that half.
    /// </summary>
    void RegisterSlotService(int oldboard, int newboard)
    {
        if (oldboard > -1)
        {
            // The listener key puts the board in the upper 16 bits and negates it, e.g. board 2
            // gives -(2 << 16) = -131072; the add below builds the same key so a later remove
            // matches it.
            int slottype = -(((ushort)oldboard << 16) | 0);
            KBEngine.Event.fireIn(EventName.Avatar.RemoveServiceInfoListenerReq, (object)(ushort)BE.ServiceType.SLOT, (object)slottype);
        }

        if (newboard > -1)
        {
            int slottype = -(((ushort)newboard << 16) | 0);
            KBEngine.Event.fireIn(EventName.Avatar.AddServiceInfoListenerReq, (object)(ushort)BE.ServiceType.SLOT, (object)slottype);
        }
    }

    void OnEnable()
    {
        KBEngine.Event.registerOut(EventName.UI.SPIN.OnGetJackpotInfo, this, "OnGetJackpotInfo");
    }

    void OnDisable()
    {
        // Removes the listener of the current board when the panel is hidden; the board value
        // itself is kept for the next OpenBoard.
        RegisterSlotService(board, -1);
        KBEngine.Event.deregisterOut(EventName.UI.SPIN.OnGetJackpotInfo, this, "OnGetJackpotInfo");
    }

    public void SetActive(bool value)
    {
        gameObject.SetActive(value);

        if (value)
        {
            transform.SetAsLastSibling();
        }
    }

    public void Close()
    {
        BSingleton<MiniGameMgr>.Instance.CloseMiniGame("JackpotUIPanel");
    }

    public bool isActive
    {
        get
        {
            return gameObject.activeSelf;
        }
    }

    /// <summary>
    /// The argument is adopted only while no board is set; otherwise the current board is kept, and
    /// a listener for it is added without removing any.
    /// </summary>
    public void OpenBoard(int board)
    {
        if (this.board == -1)
        {
            this.board = board;
        }

        RegisterSlotService(-1, this.board);
    }

    public void ClearItem()
    {
        foreach (JackpotPanelItem item in lstItem)
        {
            LeanPool.Despawn(item.gameObject, 0);
        }

        lstItem.Clear();
    }

    /// <summary>
    /// Acts only on the call with true, so only the toggle being switched on changes the board; the
    /// same holds for the two handlers below.
    /// </summary>
    public void On100Click(bool value)
    {
        if (value)
        {
            OnGetJackPot(1);
        }
    }

    public void On1000Click(bool value)
    {
        if (value)
        {
            OnGetJackPot(2);
        }
    }

    public void On10000Click(bool value)
    {
        if (value)
        {
            OnGetJackPot(3);
        }
    }

    public void OnGetJackPot(int board)
    {
        // Must run before the assignment below, because RegisterSlotService needs the old board to
        // remove its listener.
        RegisterSlotService(this.board, board);
        this.board = board;
    }

    public void ShowJackpot()
    {
        // Clearing first means an empty or missing tier leaves the list empty instead of showing
        // the previous tier's rows.
        ClearItem();
        if (dicJackpots.Count == 0)
        {
            return;
        }

        if (!dicJackpots.ContainsKey(getBet))
        {
            return;
        }

        foreach (var item in dicJackpots[getBet])
        {
            GameObject itemObject = LeanPool.Spawn(jackpotItemObject);
            itemObject.transform.SetParent(parrentContent);
            // Position and scale are reset after reparenting so a pooled row sits at the content's
            // origin at unit scale whatever it carried from its last use.
            itemObject.transform.localPosition = new Vector3(0, 0, 0);
            itemObject.transform.localScale = Vector3.one;

            JackpotPanelItem panelItem = itemObject.GetComponent<JackpotPanelItem>();
            lstItem.Add(panelItem);
            panelItem.SetInfo(string.Empty, item.gameName, item.Money);
        }

        // Scrolls the list back to the top (1 is the top in a ScrollRect's normalized position).
        gameObject.GetComponentInChildren<ScrollRect>().verticalNormalizedPosition = 1;
    }

    public void OnGetJackpotInfo(List<ushort> lstSid, List<int> lstMoney)
    {
        dicJackpots.Clear();

        // A board of 0 is treated as board 1, both for the isBoard filter below and for getBet.
        if (board == 0)
        {
            board = 1;
        }

        List<ushort> lstTraceSid = new List<ushort>();
        // lstMoney is read at the same index as lstSid, so it must have at least as many entries.
        for (int i = 0; i < lstSid.Count; i++)
        {
            // Only the first entry of each service id counts; later duplicates and their money are
            // skipped.
            if (lstTraceSid.Contains(lstSid[i]))
            {
                continue;
            }

            ushort sid = lstSid[i];
            int money = lstMoney[i];

            lstTraceSid.Add(sid);

            GameData.Slot.Service serviceData = GameData.AsData<GameData.Slot.Service>.Get(sid);
            // Services with no data entry, of another board, or whose slot has no Machine entry
            // are left out of the list.
            if (serviceData != null && serviceData.isBoard(board))
            {
                var machine = Machine.GetItem(serviceData.slotID);
                if (machine != null)
                {
                    jackpotInfo info = new jackpotInfo()
                    {
                        gameName = GameData.NameDescData.GetDesc(machine.sceneName),
                        MinBet = serviceData.minBet,
                        serviceId = sid,
                        Money = money
                    };

                    // Groups rows by minimum bet, keeping the server's order within each group.
                    if (!dicJackpots.ContainsKey(info.MinBet))
                    {
                        dicJackpots.Add(info.MinBet, new List<jackpotInfo>() { info });
                    }
                    else
                    {
                        dicJackpots[info.MinBet].Add(info);
                    }
                }
            }
        }

        ShowJackpot();
    }
}
