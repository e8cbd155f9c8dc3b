/*
 * Closes the BauCua mini game through MiniGameMgr when invoked.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIBauCuaMgr : MonoBehaviour
{
	public void CloseMiniGame()
	{
		BSingleton<MiniGameMgr>.Instance.CloseMiniGame("BauCua");
	}
}
