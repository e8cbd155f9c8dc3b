/*
 * Opens the jackpot mini game and then its board 1, or closes the game if it is already open;
 * isProcess ignores presses while a request is in flight.
 */
using UnityEngine;
using UnityEngine.UI;
public class JackpotButton : MonoBehaviour {
    bool isOpen = false;
    bool isProcess;
    void Start () {
	
	}

    // Update is called once per frame
    void Update () {
	
	}
    public void OnClick()
    {
        if (isProcess)
            return;
        // When the panel manager exists, its isActive overrides the cached isOpen, so a state
        // changed elsewhere is picked up.
        if (BSingleton<JackpotUIPanelMgr>.Instance != null)
        {
            isOpen = BSingleton<JackpotUIPanelMgr>.Instance.isActive;
        }
        if (!isOpen)
        {
             isProcess = true;
            BSingleton<MiniGameMgr>.Instance.OpenMiniGame("JackpotUIPanel", (b) => {
                isOpen = b;
                if (isOpen)
                {
                       BSingleton<JackpotUIPanelMgr>.Instance.OpenBoard(1);
                }
                isProcess = false;
            });
        }
        else
        {
            isProcess = true;
            BSingleton<MiniGameMgr>.Instance.CloseMiniGame("JackpotUIPanel",  (closed) =>
                {
                    isProcess = false;
                });
                
            // isOpen clears at once, without waiting for the close callback.
            isOpen = false;
        }
    }

    void OnDisable()
    {
        isOpen = false;;
    }
}
