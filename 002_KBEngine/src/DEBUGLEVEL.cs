/*
 * Orders log severity levels from DEBUG at 0 to NOLOG at 4.
 */
namespace KBEngine
{
	using UnityEngine;
	using KBEngine;
	
	
	
	public enum DEBUGLEVEL{
		DEBUG = 0,
		INFO = 1,
		WARNING = 2,
		ERROR = 3,
		NOLOG = 4
	};
}
