namespace KBEngine
{
	/// <summary>
	/// Game ids as the server and the GameInfos data know them ("gameid"). The number also serves
	/// as the service type in the service-info listener requests (TAIXIU 13, SLOT as BE.ServiceType).
	/// </summary>
	public enum GameType : ushort
	{
		None = 0,
		BACAY = 1,
		XOCDIA = 2,
		TLMN = 3,
		TLMNSOLO = 4,
		LIENG = 5,
		TAIXIU = 13,
		SLOT = 18
	}
}
