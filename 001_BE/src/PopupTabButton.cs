/*
 * Opens a tab of the popup page from either a Button or a Toggle on the same object. Both paths
 * show a wait panel and ask UIManager for the PopupPage. Once it reports visible, they have
 * PopupTabManager open Tab and subTab. isOpen records that the page is up, so later toggle changes
 * only switch tabs, and it is cleared when this object is disabled.
 */
using UnityEngine;
using UnityEngine.UI;


public class PopupTabButton : MonoBehaviour {
    public PopupTabManager.TabEnum Tab;
    public PopupTabManager.SubTabEnum subTab;
    private bool isOpen = false;
    Button targetButton;
    Toggle togleButton;
    void InitButton()
    {
        // After the first call finds either component, later calls return, so the listeners are
        // added once.
        if(targetButton != null || togleButton != null)
        {
            return;
        }
        targetButton = this.gameObject.GetComponent<Button>();
        if (targetButton != null)
        {
            targetButton.onClick.RemoveAllListeners();
            targetButton.onClick.AddListener(OnButtonClick);
        }
        togleButton = this.gameObject.GetComponent<Toggle>();
        if (togleButton != null)
        {
            togleButton.onValueChanged.RemoveAllListeners();
            togleButton.onValueChanged.AddListener(OnTogleValueChagne);
        }
    }
    

    // Use this for initialization
    void Awake () {
        InitButton();
    }

    void Start()
    {
        InitButton();
    }
    void OnEnable ()
    {
        InitButton();
    }
    void OnDisable()
    {
        isOpen = false;
    }

    
    // Update is called once per frame
    void Update () {
	
	}
    public void OnButtonClick()
    {
        UIManager.ShowWaitPanel();
        SingletonMonoBehaviour<UIManager>.Instance.ShowPage("PopupPage", (visible)=>
        {
            // The wait panel is closed whether or not the page became visible.
            UIManager.CloseWaitPanel();
            if (visible)
            {
                BSingleton<PopupTabManager>.Instance.OpenDefault(Tab, subTab);
                isOpen = true;
            }
        });

    }
    public void OnTogleValueChagne(bool isOn)
    {
        if (isOn)
        {
            // Only the first selection after enabling loads the page; later ones switch tabs
            // directly.
            if (!isOpen)
            {
                UIManager.ShowWaitPanel();
                SingletonMonoBehaviour<UIManager>.Instance.ShowPage("PopupPage", (visible) =>
                {
                    UIManager.CloseWaitPanel();
                    if (visible)
                    {
                        BSingleton<PopupTabManager>.Instance.OpenTab(Tab, subTab);
                        isOpen = true;
                    }
                });

            }
            else
            {
                BSingleton<PopupTabManager>.Instance.OpenTab(Tab, subTab);
            }
        }
    }
}
