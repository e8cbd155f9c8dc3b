/*
 * Shows the event popup. The button hides itself when the config has no events, and each time it
 * is enabled in the main menu it queues an automatic open through the timer heap. Opening first
 * loads every event's sprites and then loads the ViewEventImage popup.
 */
using UnityEngine;

public class EventsButton : MonoBehaviour
{
    uint openTimer;
    void Start()
    {
        gameObject.SetActive(ClientApp.gameConfig.Events.Count > 0);
    }
    void OnEnable()
    {

        if (ClientApp.Ins.currentScence == ClientApp.ScenceName.MainMenu 
            && ClientApp.gameConfig.Events.Count > 0)
        {
            

            // The id lets OnDisable cancel the automatic open.
            openTimer = Utils.TimerHeap.AddTimer(5000, 0, () =>
            {
                
                OnClick();
            });
        }
    }
    void OnDisable()
    {
        // A banner not yet opened waits for the next enable.
        Utils.TimerHeap.DelTimer(openTimer);
    }
    void Update()
    {
      

    }

    public void OnClick()
    {
        //Open Poup
        UIManager.ShowWaitPanel();
        // The popup opens on the callback that brings nLoad up to the count taken here, for
        // example the third of three events.
        int nCount = ClientApp.gameConfig.Events.Count;
        int nLoad = 0;
        foreach (var v in ClientApp.gameConfig.Events)
        {
            v.LoadAllSprite(() => {
                nLoad++;
                if (nLoad == nCount)
                {
                    OnAllEventLoad();
                    
                }
            });           
        }
    }


    public void OnAllEventLoad()
    {
        SingletonMonoBehaviour<UIManager>.Instance.LoadPanel("ViewEventImage", UIManager.UIModuleType.Popup, (loaded, panel) => 
            {
                // The wait panel closes even when loading fails; only a loaded popup is shown.
                UIManager.CloseWaitPanel();
                if (loaded)
                { 
                    panel.SetVisible(true, false, (show) => { });
                }        
            }
            );
    }
}
