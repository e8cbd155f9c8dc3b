/*
 * Keeps one static registry of bets keyed by order id, shared by all callers until Reset clears
 * it. Adding a bet replaces any entry with the same id. Lookup scans for a bet that matches
 * sender, type, receiver and status, and status updates skip unknown ids.
 */
using System.Collections.Generic;

public class BaCayBetInfo
{
    public BaCayBetInfo() { }
    public static Dictionary<long, BaCayBetInfo> maps = new Dictionary<long, BaCayBetInfo>();
    public enum STATUS { BET, ACCEPT, REJECT, ERROR, WIN, LOSE}
    public int fromplayerId { get; set; }
    public byte toetype { get; set; }
    public int toplayerid { get; set; }
    public long orderid { get; set; }
    public long money { get; set; }
    public BaCayBetInfo.STATUS status { get; set; }

    public static void Reset()
    {
        maps.Clear();
    }

    public static void Add(int fromplayerid, byte toetype, int toplayerid, long orderid, long money, BaCayBetInfo.STATUS status = STATUS.BET)
    {
        BaCayBetInfo bet = new BaCayBetInfo();
        bet.fromplayerId = fromplayerid;
        bet.toetype = toetype;
        bet.toplayerid = toplayerid;
        bet.orderid = orderid;
        bet.money = money;
        bet.status = status;

        // A repeated order id overwrites the stored bet instead of throwing, as Dictionary.Add
        // would.
        if (maps.ContainsKey(orderid))
        {
            maps[orderid] = bet;
        }
        else
        {
            maps.Add(orderid, bet);
        }
    }

    public static long getOrderId(int fromplayerid, byte toetype, int toplayerid, STATUS status)
    {
        // Dictionary enumeration order is not specified, so when several bets match, which key
        // comes back is not defined.
        foreach (KeyValuePair<long, BaCayBetInfo> entry in maps)
        {
            if (entry.Value.fromplayerId == fromplayerid && entry.Value.toetype == toetype && entry.Value.toplayerid == toplayerid
                && entry.Value.status == status)
            {
                return entry.Key;
            }
        }
        // 0 is returned when no bet matches all four fields.
        return 0;
    }

    public static void UpdateStatus(long orderid, STATUS status)
    {
        // Unknown order ids leave the map unchanged and create no entry.
        if (maps.ContainsKey(orderid))
        {
            maps[orderid].status = status;
        }
    }
};
