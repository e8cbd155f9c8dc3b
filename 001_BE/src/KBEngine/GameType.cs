namespace KBEngine
{
	/// <summary>
	/// Game ids as the server and the GameInfos data know them ("gameid"). The number also serves
	/// as the service type in the service-info listener requests (TAIXIU 13, SLOT as BE.ServiceType).
	/// </summary>
	public enum GameType : ushort
	{
		None = 0,
		TLMN = 1,
		BACAY = 2,
		XOCDIA = 6,
		TLMNSOLO = 7,
		LIENG = 8,
		TAIXIU = 13,
		SLOT = 18
	}
}
