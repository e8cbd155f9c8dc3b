namespace KBEngine
{
	/// <summary>
	/// Codes shared with the game server. Values that travel on the wire keep the server's numbers;
	/// NONE members that only the client uses sit outside the server's range.
	/// </summary>
	public static class CARDDEF
	{
		/// <summary>
		/// Currency unit, also the "unit" of services in the game data. 0 is silver (bac), 1 is ruby.
		/// </summary>
		public enum MONEY : byte
		{
			Gold_Xu_Bac = 0,
			Cash_Ruby = 1,
			NONE = 255
		}

		/// <summary>
		/// Card suit, the low byte of a card. Numeric order is the Tien Len suit order, lowest first.
		/// </summary>
		public enum CARDTYPE : byte
		{
			BICH = 1,
			TEP = 2,
			RO = 3,
			CO = 4
		}

		/// <summary>
		/// Phase of a card table hand, as sent in SMOnSyncPhase and the match data.
		/// </summary>
		public enum PHASE : byte
		{
			NONE,
			WAIT,
			BET,
			DRAW,
			DISCARD,
			SUMMON,
			SKIP,
			DONE
		}

		/// <summary>
		/// The action a failure report refers to; the client only passes it on.
		/// </summary>
		public enum ACTION : ushort
		{
		}

		/// <summary>
		/// Result codes. NOTDEF stands for any code this client does not know.
		/// </summary>
		public enum ERROR_CODE : ushort
		{
			SUCCESS = 0,
			NOTDEF = 65535
		}

		/// <summary>
		/// Maps a raw result code to its ERROR_CODE member, or NOTDEF when the code has none.
		/// </summary>
		public static ERROR_CODE getErrorCode(ushort code)
		{
			if (System.Enum.IsDefined(typeof(ERROR_CODE), code))
			{
				return (ERROR_CODE) code;
			}

			return ERROR_CODE.NOTDEF;
		}

		/// <summary>
		/// Chat channel kinds: 4 is the world channel, 5 the channel of the joined service.
		/// </summary>
		public enum SERVICELISTTYPE : byte
		{
			GLOBAL = 4,
			SERVICE = 5
		}

		/// <summary>
		/// Instant-result option, the low byte of SCORE_DATA.stype. 0 means no special option.
		/// </summary>
		public enum TLMNOPTION : byte
		{
			QUAD_THREE = 1,
			QUAD_TWO = 2,
			ROYAL_FLUSH = 3,
			FLUSH = 4
		}

		/// <summary>
		/// Round state of the Tai Xiu table. NONE is the client's "no state seen yet".
		/// </summary>
		public enum TAIXIU_STATE : byte
		{
			WAIT = 0,
			BET = 1,
			SCORE = 2,
			NONE = 255
		}

		/// <summary>
		/// spinState values that end a special slot round: free and extra rounds end when no spins
		/// are left, the bonus game when its last stage is played.
		/// </summary>
		public enum SLOT_SPINSTATE
		{
			NORMAL_FINISH = 0,
			FREE_FINISH = 0,
			BONUS_FINISH = 3
		}

		public enum ROULETTE_POOLTYPE
		{
			POOLTYPE_DAILY
		}

		public static class SPIN
		{
			public enum TYPE
			{
				NORMAL,
				FREE,
				EXTRA,
				MINIGAME
			}

			public enum WINTYPE
			{
				NONE,
				NORMAL,
				HUGE,
				JACKPOT
			}

			/// <summary>
			/// Bonus game stage carried in spinState; END is the last one.
			/// </summary>
			public enum STATE
			{
				END = 3
			}
		}
	}
}
