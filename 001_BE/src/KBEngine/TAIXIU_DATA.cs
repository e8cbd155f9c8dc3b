namespace KBEngine
{
	using System.Collections.Generic;

	/// <summary>
	/// Tai Xiu (high/low dice) records built from the server's dictionaries. Keys equal the member
	/// names and each cast unboxes, so values must be boxed as exactly the member's type (lists as
	/// List&lt;object&gt;). Two-entry arrays are indexed 0 = xiu (low), 1 = tai (high).
	/// </summary>
	public class TAIXIU_INFO
	{
		public TAIXIU_INFO(Dictionary<string, object> info)
		{
			matchID = (long) info["matchID"];
			state = (CARDDEF.TAIXIU_STATE) (byte) info["state"];
			duration = (uint) info["duration"];
			bet = ((List<object>) info["bet"]).ConvertListTo<long>();
			team = ((List<object>) info["team"]).ConvertListTo<int>();
		}

		public long matchID { get; set; }
		public CARDDEF.TAIXIU_STATE state { get; set; }

		/// <summary>
		/// Seconds left in the current state.
		/// </summary>
		public uint duration { get; set; }

		/// <summary>
		/// Total money bet on each side.
		/// </summary>
		public List<long> bet { get; set; }

		/// <summary>
		/// Number of players betting on each side.
		/// </summary>
		public List<int> team { get; set; }
	}

	public class TAIXIU_RESULT
	{
		public TAIXIU_RESULT(Dictionary<string, object> result)
		{
			dices = ((List<object>) result["dices"]).ConvertListTo<byte>();
		}

		/// <summary>
		/// The three dice, each 1 to 6.
		/// </summary>
		public List<byte> dices { get; set; }
	}

	/// <summary>
	/// One finished round: its dice, their sum and the side that won (tai from 11 up).
	/// </summary>
	public class TaiXiuHistory
	{
		public TaiXiuHistory(Dictionary<string, object> his)
			: this((long) his["matchID"], ((List<object>) his["dices"]).ConvertListTo<byte>())
		{
		}

		public TaiXiuHistory(long matchId, List<byte> dices)
		{
			matchID = matchId;
			dice1 = dices[0];
			dice2 = dices[1];
			dice3 = dices[2];
			score = dice1 + dice2 + dice3;
			isTai = score >= 11;
		}

		public long matchID { get; set; }
		public int dice1 { get; set; }
		public int dice2 { get; set; }
		public int dice3 { get; set; }
		public int score { get; set; }
		public bool isTai { get; set; }

		/// <summary>
		/// Comparison for List.Sort that puts the oldest round first; match ids grow with time.
		/// </summary>
		public static int OrderByTime(TaiXiuHistory a, TaiXiuHistory b)
		{
			return a.matchID.CompareTo(b.matchID);
		}
	}

	/// <summary>
	/// A round's summary for the round detail view: its result, start time and the totals bet and
	/// returned per side and currency.
	/// </summary>
	public class TaiXiuMatchInfo : TaiXiuHistory
	{
		public TaiXiuMatchInfo(Dictionary<string, object> info)
			: base(info)
		{
			matchTime = (uint) info["matchTime"];
			totalLowCashBet = (long) info["totalLowCashBet"];
			totalLowCashRet = (long) info["totalLowCashRet"];
			totalHiCashBet = (long) info["totalHiCashBet"];
			totalHiCashRet = (long) info["totalHiCashRet"];
			totalLowGoldBet = (long) info["totalLowGoldBet"];
			totalLowGoldRet = (long) info["totalLowGoldRet"];
			totalHiGoldBet = (long) info["totalHiGoldBet"];
			totalHiGoldRet = (long) info["totalHiGoldRet"];
		}

		/// <summary>
		/// Unix time in seconds.
		/// </summary>
		public uint matchTime { get; set; }

		public long totalLowCashBet { get; set; }
		public long totalLowCashRet { get; set; }
		public long totalHiCashBet { get; set; }
		public long totalHiCashRet { get; set; }
		public long totalLowGoldBet { get; set; }
		public long totalLowGoldRet { get; set; }
		public long totalHiGoldBet { get; set; }
		public long totalHiGoldRet { get; set; }
	}

	/// <summary>
	/// One bet of a round: who, when, how much, and how much was returned.
	/// </summary>
	public class TaiXiuMatchDetail
	{
		public TaiXiuMatchDetail(Dictionary<string, object> detail)
		{
			name = detail["name"].ToString();
			timeBet = (uint) detail["timeBet"];
			moneyBet = (long) detail["moneyBet"];
			moneyRet = (long) detail["moneyRet"];
		}

		public string name { get; set; }

		/// <summary>
		/// Unix time in seconds.
		/// </summary>
		public uint timeBet { get; set; }

		public long moneyBet { get; set; }
		public long moneyRet { get; set; }
	}
}
