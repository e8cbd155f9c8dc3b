/*
 * Holds list-conversion helpers for server payloads, plus a card value that packs a number and a
 * type into one ushort.
 */
using System.Collections.Generic;

namespace KBEngine
{
	public static class PAIRUtils
	{
		/// <summary>
		/// Every outer element must itself be a List&lt;object&gt;.
		/// </summary>
		public static List<List<T>> ConvertListOfListTo<T>(this List<object> lstresult)
		{
			List<List<T>> Out = new List<List<T>>();

			List<object> items = ConvertListTo<object>(lstresult);

			for (int i = 0; i < items.Count; i++)
			{
				List<T> innerList = ConvertListTo<T>((List<object>) items[i]);
				Out.Add(innerList);
			}

			return Out;
		}

		/// <summary>
		/// The (T) cast unboxes value types exactly, so a boxed int cannot become a short.
		/// </summary>
		public static List<T> ConvertListTo<T>(this List<object> lstresult)
		{
			List<T> Out = new List<T>();
			for (int i = 0; i < lstresult.Count; i++)
				Out.Add((T) lstresult[i]);
			return Out;
		}
	}

	public sealed class CardInfo
	{
		/// <summary>
		/// The high byte is the number and the low byte is the type: 0x0C02 gives number 12 and
		/// type value 2, and card rebuilds 0x0C02.
		/// </summary>
		public CardInfo(ushort card)
		{
			cardnumber = (byte) (card >> 8);
			cardtype = (CARDDEF.CARDTYPE) (byte) (card & 255);
		}

		public CardInfo(byte cardNumber, CARDDEF.CARDTYPE cardtype)
		{
			this.cardnumber = cardNumber;
			this.cardtype = cardtype;
		}

		public byte cardnumber { get; set; }
		public CARDDEF.CARDTYPE cardtype { get; set; }

		public ushort card
		{
			get { return (ushort) ((cardnumber << 8) | (byte) cardtype); }
		}

		public override string ToString()
		{
			return (cardnumber.ToString() + cardtype.ToString()).ToLower();
		}
	}
}
