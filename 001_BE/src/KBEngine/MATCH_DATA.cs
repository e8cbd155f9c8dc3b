namespace KBEngine
{
	using System.Collections.Generic;

	/// <summary>
	/// Card table records built from the server's dictionaries. Keys equal the member names and
	/// each cast unboxes, so every value must be boxed as exactly the member's type (lists as
	/// List&lt;object&gt;); a missing key throws KeyNotFoundException.
	/// </summary>
	public class PLAYER_INFOS
	{
		public PLAYER_INFOS(Dictionary<string, object> info)
		{
			playerId = (int) info["playerId"];
			name = info["name"].ToString();
			slot = (int) info["slot"];
			money = (long) info["money"];
			profile_avatar = (int) info["profile_avatar"];
		}

		public int playerId { get; set; }
		public string name { get; set; }

		/// <summary>
		/// Seat number on the server's side of the table.
		/// </summary>
		public int slot { get; set; }

		/// <summary>
		/// Money the player has at the table; the seat views change it as bets are won or lost.
		/// </summary>
		public long money { get; set; }

		public int profile_avatar { get; set; }

		/// <summary>
		/// The money the player sat down with, as the seat views first show it.
		/// </summary>
		public long InputMoney
		{
			get { return money; }
		}
	}

	public class HAND_DATA
	{
		public HAND_DATA(Dictionary<string, object> hand)
		{
			playerId = (int) hand["playerId"];
			phase = (CARDDEF.PHASE) (byte) hand["phase"];
			duration = (uint) hand["duration"];
			hand_len = (int) hand["hand_len"];
			summon = ((List<object>) hand["summon"]).ConvertListOfListTo<ushort>();
		}

		public int playerId { get; set; }
		public CARDDEF.PHASE phase { get; set; }

		/// <summary>
		/// Seconds left in the phase.
		/// </summary>
		public uint duration { get; set; }

		/// <summary>
		/// Number of cards still in the hand.
		/// </summary>
		public int hand_len { get; set; }

		/// <summary>
		/// Card sets already played from this hand, each a list of packed cards (see CardInfo).
		/// </summary>
		public List<List<ushort>> summon { get; set; }
	}

	/// <summary>
	/// State of the running match, sent to a player who joins a table mid-game.
	/// </summary>
	public class MATCH_DATA
	{
		public MATCH_DATA(Dictionary<string, object> match)
		{
			serviceID = (ushort) match["serviceID"];
			hands = new List<HAND_DATA>();
			foreach (object hand in (List<object>) match["hands"])
			{
				hands.Add(new HAND_DATA((Dictionary<string, object>) hand));
			}
		}

		public ushort serviceID { get; set; }
		public List<HAND_DATA> hands { get; set; }
	}

	/// <summary>
	/// One player's result at the end of a match.
	/// </summary>
	public class SCORE_DATA
	{
		public SCORE_DATA(Dictionary<string, object> score_data)
		{
			playerId = (int) score_data["playerId"];
			score = (int) score_data["score"];
			srank = (int) score_data["srank"];
			stype = (ushort) score_data["stype"];
			// Only scores that point at particular cards carry a hint; otherwise hint stays null.
			if (score_data.ContainsKey("hint"))
			{
				hint = ((List<object>) score_data["hint"]).ConvertListTo<ushort>();
			}
		}

		public int playerId { get; set; }
		public int score { get; set; }
		public int srank { get; set; }

		/// <summary>
		/// High byte: result kind (2 instant win, 3 instant loss); low byte: CARDDEF.TLMNOPTION.
		/// </summary>
		public ushort stype { get; set; }

		public List<ushort> hint { get; set; }
	}

	/// <summary>
	/// A set of cards played together from a 52-card deck.
	/// </summary>
	public class CARD_COMBINE52
	{
		public CARD_COMBINE52(Dictionary<string, object> combine)
		{
			cbtype = (byte) combine["cbtype"];
			cards = new List<CardInfo>();
			foreach (object card in (List<object>) combine["cards"])
			{
				cards.Add(new CardInfo((ushort) card));
			}
		}

		/// <summary>
		/// Kind of combination, as the server classifies it.
		/// </summary>
		public byte cbtype { get; set; }

		public List<CardInfo> cards { get; set; }
	}
}
