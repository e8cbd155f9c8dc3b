/*
 * Defines client-side records built from server data: transaction and slot histories, slot spin
 * and bag state, chat lines, mail headers, mail bodies with attachments, and roulette pool and
 * spin results. The constructors that take a Dictionary<string, object> read named keys and unbox
 * each value with a direct cast. Every key must therefore be present, and each boxed value must
 * have exactly the cast type; otherwise KeyNotFoundException or InvalidCastException is thrown.
 * List fields go through PAIRUtils for element conversion. The derived properties reinterpret the
 * shared spinState and option fields according to the spin type.
 */
namespace KBEngine
{
	public class HISTORY_DATA
	{
		public HISTORY_DATA()
		{
		}

		public long transID { get; set; }
		public ushort serviceID { get; set; }
		public uint transTime { get; set; }
		public int transMoney { get; set; }
		public long money { get; set; }
		public ushort reason { get; set; }
		public string desc { get; set; }

		public byte extra_data_type { get; set; }
		public string extra_data { get; set; }

		public string transIDShow
		{
			// X8 prints uppercase hex padded to at least eight digits, so 255 becomes 000000FF.
			get { return transID.ToString("X8"); }
		}

		public string historyTime
		{
			// Casts transTime to int and formats it day-first with a two-digit year.
			get { return RendaLia.MIUtils.GetTime((int) transTime, "dd/MM/yy HH:mm:ss"); }
		}

		/// <summary>
		/// Comparison for List.Sort that puts larger times first: a.transTime 200 against
		/// b.transTime 100 returns -1, so a sorts ahead of b.
		/// </summary>
		public static int OrderByTime(HISTORY_DATA a, HISTORY_DATA b)
		{
			if (a.transTime > b.transTime)
			{
				return -1;
			}
			if (a.transTime == b.transTime)
			{
				return 0;
			}

			return 1;
		}
	}

	public class SlotHistory
	{
		public SlotHistory(System.Collections.Generic.Dictionary<string, object> dicdata)
		{
			avatar_name = dicdata["avatar_name"].ToString();
			time = (uint) dicdata["time"];
			moneyBet = (long) dicdata["moneyBet"];
			moneyWin = (long) dicdata["moneyWin"];
			desc = dicdata["desc"].ToString();
		}

		public string avatar_name { get; set; }
		public uint time { get; set; }
		public long moneyBet { get; set; }
		public long moneyWin { get; set; }
		public string desc { get; set; }

		public string historyTime
		{
			get { return RendaLia.MIUtils.GetTime((int) time, "dd/MM/yy HH:mm:ss"); }
		}

		/// <summary>
		/// Same larger-time-first ordering as HISTORY_DATA.OrderByTime, keyed on time.
		/// </summary>
		public static int OrderByTime(SlotHistory a, SlotHistory b)
		{
			if (a.time > b.time)
			{
				return -1;
			}
			if (a.time == b.time)
			{
				return 0;
			}

			return 1;
		}
	}

	public class SLOT_SPINDATA
	{
		public SLOT_SPINDATA(System.Collections.Generic.Dictionary<string, object> dicdata)
		{
			// The value is unboxed as int and then converted to the enum, so the payload must hold
			// a boxed int.
			spinType = (CARDDEF.SPIN.TYPE) (int) dicdata["spinType"];
			spinState = (int) dicdata["spinState"];
			itemID = PAIRUtils.ConvertListTo<int>((System.Collections.Generic.List<object>) dicdata["itemID"]);
			itemHeld = PAIRUtils.ConvertListTo<int>((System.Collections.Generic.List<object>) dicdata["itemHeld"]);
			// Each inner element of slot must be a boxed short for the conversion to succeed.
			slot = PAIRUtils.ConvertListOfListTo<short>((System.Collections.Generic.List<object>) dicdata["slot"]);
			showLine = PAIRUtils.ConvertListTo<short>((System.Collections.Generic.List<object>) dicdata["showLine"]);
			showSet = PAIRUtils.ConvertListTo<int>((System.Collections.Generic.List<object>) dicdata["showSet"]);
			moneyWin = PAIRUtils.ConvertListTo<int>((System.Collections.Generic.List<object>) dicdata["moneyWin"]);
			option = (int) dicdata["option"];
		}

		public CARDDEF.SPIN.TYPE spinType { get; set; }
		public int spinState { get; set; }
		public System.Collections.Generic.List<int> itemID { get; set; }
		public System.Collections.Generic.List<int> itemHeld { get; set; }
		public System.Collections.Generic.List<System.Collections.Generic.List<short>> slot { get; set; }
		public System.Collections.Generic.List<short> showLine { get; set; }
		public System.Collections.Generic.List<int> showSet { get; set; }
		public System.Collections.Generic.List<int> moneyWin { get; set; }
		public int option { get; set; }

		/// <summary>
		/// Only NORMAL spins read option as a win type; every other type reports NONE.
		/// </summary>
		public CARDDEF.SPIN.WINTYPE wintype
		{
			get
			{
				if (spinType == CARDDEF.SPIN.TYPE.NORMAL)
				{
					return (CARDDEF.SPIN.WINTYPE)option;
				}

				return CARDDEF.SPIN.WINTYPE.NONE;
			}
		}

		/// <summary>
		/// Only MINIGAME spins read spinState as a STATE value; every other type reports END.
		/// </summary>
		public CARDDEF.SPIN.STATE rewardState
		{
			get
			{
				if (spinType == CARDDEF.SPIN.TYPE.MINIGAME)
				{
					return (CARDDEF.SPIN.STATE) spinState;
				}

				return CARDDEF.SPIN.STATE.END;
			}
		}

		/// <summary>
		/// FREE and EXTRA spins return spinState as the free-spin figure; other types give 0.
		/// </summary>
		public int FreeSpin
		{
			get
			{
				if (spinType == CARDDEF.SPIN.TYPE.FREE || spinType == CARDDEF.SPIN.TYPE.EXTRA)
					return spinState;
				return 0;
			}
		}

		/// <summary>
		/// FREE and EXTRA spins end when spinState reaches 0, and MINIGAME spins end when
		/// rewardState is END. Any other type counts as ended at once.
		/// </summary>
		public bool isSpinEnded
		{
			get
			{
				if (spinType == CARDDEF.SPIN.TYPE.FREE || spinType == CARDDEF.SPIN.TYPE.EXTRA)
				{
					return spinState == 0;
				}

				if (spinType == CARDDEF.SPIN.TYPE.MINIGAME)
				{
					return rewardState == CARDDEF.SPIN.STATE.END;
				}

				return true;
			}
		}

		/// <summary>
		/// Builds a new dictionary on every read by pairing itemID[i] with itemHeld[i]: itemID [5,
		/// 7] and itemHeld [2, 1] give {5: 2, 7: 1}. A null or empty list on either side yields an
		/// empty dictionary, and a repeated item ID makes Dictionary.Add throw ArgumentException.
		/// </summary>
		public System.Collections.Generic.Dictionary<int, int> dicItem
		{
			get
			{
				System.Collections.Generic.Dictionary<int, int> dic = new System.Collections.Generic.Dictionary<int, int>();

				if (itemID == null || itemID.Count == 0)
				{
					return dic;
				}

				if (itemHeld == null || itemHeld.Count == 0)
				{
					return dic;
				}

				for (int i = 0; i < itemID.Count; i++)
				{
					dic.Add(itemID[i], itemHeld[i]);
				}

				return dic;
			}
		}
	}

	public class SLOT_BAGDATA
	{
		public SLOT_BAGDATA(System.Collections.Generic.Dictionary<string, object> dicdata)
		{
			spinType = (CARDDEF.SPIN.TYPE) (int) dicdata["spinType"];
			spinState = (int) dicdata["spinState"];
			minigameID = (int) dicdata["minigameID"];

			spinData = PAIRUtils.ConvertListOfListTo<int>((System.Collections.Generic.List<object>) dicdata["spinData"]);

			lastMoney = (int) dicdata["lastMoney"];
			x2 = (int) dicdata["x2"];
		}

		public CARDDEF.SPIN.TYPE spinType { get; set; }
		public int spinState { get; set; }
		public int minigameID { get; set; }
		public System.Collections.Generic.List<System.Collections.Generic.List<int>> spinData { get; set; }
		public int lastMoney { get; set; }
		public int x2 { get; set; }
	}

	public class CHAT_HISTORY
	{
		public CHAT_HISTORY(System.Collections.Generic.Dictionary<string, object> his_data)
		{
			name = his_data["name"].ToString();
			msg = his_data["msg"].ToString();
			time = (uint) his_data["time"];
			channelID = (byte) his_data["channelID"];
		}

		public string name { get; set; }

		public string msg { get; set; }

		public uint time { get; set; }

		public byte channelID { get; set; }
	}

	public class MAIL_INFO
	{
		public MAIL_INFO(System.Collections.Generic.Dictionary<string, object> mail_data)
		{
			mail_id = (long) mail_data["mail_id"];
			from = mail_data["from"].ToString();
			title = mail_data["title"].ToString();
			state = (uint) mail_data["state"];
			type = (byte) mail_data["type"];
			time = (uint) mail_data["time"];
		}

		public long mail_id { get; set; }

		public string from { get; set; }

		public string title { get; set; }

		public uint state { get; set; }

		public byte type { get; set; }

		public uint time { get; set; }

		/// <summary>
		/// The constructor does not fill isNew, detail or attach.
		/// </summary>
		public bool isNew { get; set; }

		public MAIL_DETAIL detail;
		public ATTACHMENT attach;
	}

	public class MAIL_DETAIL
	{
		public MAIL_DETAIL(System.Collections.Generic.Dictionary<string, object> mail_data)
		{
			mail_id = (long) mail_data["mail_id"];
			from = mail_data["from"].ToString();
			title = mail_data["title"].ToString();
			state = (uint) mail_data["state"];
			type = (byte) mail_data["type"];
			time = (uint) mail_data["time"];
			name = mail_data["name"].ToString();
			text = mail_data["text"].ToString();
			timeout = (uint) mail_data["timeout"];
			attachment = PAIRUtils.ConvertListTo<uint>((System.Collections.Generic.List<object>) mail_data["attachment"]);
		}

		public long mail_id { get; set; }

		public string from { get; set; }

		public string title { get; set; }

		public string name { get; set; }

		public uint state { get; set; }

		public byte type { get; set; }

		public uint time { get; set; }

		public string text { get; set; }

		public System.Collections.Generic.List<uint> attachment { get; set; }

		public uint timeout { get; set; }
	}

	public class ATTACHMENT
	{
		public ATTACHMENT(System.Collections.Generic.Dictionary<string, object> dicAttach)
		{
			id = PAIRUtils.ConvertListTo<uint>((System.Collections.Generic.List<object>) dicAttach["id"]);
			held = PAIRUtils.ConvertListTo<uint>((System.Collections.Generic.List<object>) dicAttach["held"]);
		}

		public System.Collections.Generic.List<uint> id { get; set; }
		public System.Collections.Generic.List<uint> held { get; set; }
	}

	public class ROULETTE_BAGDATA
	{
		public ROULETTE_BAGDATA()
		{
			// The construction time serves as the base from which StopDate counts.
			recDate = System.DateTime.Now;
		}

		public int pool_id { get; set; }

		private int _count;

		/// <summary>
		/// A non-positive duration forces the count to 0 and also clears the stored value, so a
		/// later positive duration does not bring the old count back.
		/// </summary>
		public int count
		{
			get
			{
				if (duration <= 0)
				{
					_count = 0;
				}

				return _count;
			}
			set { _count = value; }
		}

		public int duration { get; set; }

		private System.DateTime recDate;

		public System.DateTime StopDate
		{
			// A duration of 90 gives a stop time 90 seconds after this object was created.
			get { return recDate.AddSeconds(duration); }
		}

		/// <summary>
		/// Returns early when the stored count is already 0 or when pool_id has no pool entry. For
		/// a daily pool with a positive duration, it adds a timer with delay 1000 * duration (90
		/// gives 90000) that sets the count to 0.
		/// </summary>
		public void SetTimeOut()
		{
			if (_count == 0)
			{
				return;
			}

			GameData.Roulette.SpinData.Pool pool = GameData.AsData<GameData.Roulette.SpinData.Pool>.Get(pool_id);

			if (pool == null)
			{
				return;
			}

			if (pool.pool_type == CARDDEF.ROULETTE_POOLTYPE.POOLTYPE_DAILY && duration > 0)
			{
				Utils.TimerHeap.AddTimer((uint) (1000 * duration), 0, () => { _count = 0; });
			}
		}
	}

	public class ROULETTE_SPINDATA
	{
		public ROULETTE_SPINDATA()
		{
		}

		public int roule_id { get; set; }

		public int rew_idx { get; set; }

		public int itemID { get; set; }

		public int itemHeld { get; set; }
	}
}
