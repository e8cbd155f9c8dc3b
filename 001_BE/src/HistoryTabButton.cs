/*
 * Turns a Toggle tab into a history request: selecting it asks HistoryMgr for the history of this
 * tab's type.
 */
using UnityEngine;
using UnityEngine.UI;

public class HistoryTabButton : MonoBehaviour {
	public Toggle toggleButton;
	public PopupTabManager.SubTabEnum subTab;
	public HistoryMgr.Htype type;

	void InitButton()
	{
		// A toggle set in the inspector skips the lookup and listener wiring here; the repeated
		// calls from Awake, Start, OnEnable and getButton wire a found toggle at most once.
		if(toggleButton != null)
		{
			return;
		}
		toggleButton = this.gameObject.GetComponent<Toggle>();
		if(toggleButton != null)
		{
			toggleButton.onValueChanged.RemoveAllListeners();
			toggleButton.onValueChanged.AddListener(OnClick);
		}
	}
	// Use this for initialization
	void Awake() {
		InitButton();
	}

	void Start ()
	{
		InitButton();
	}
	
	void OnEnable ()
	{
		InitButton();
	}

	public Toggle getButton()
	{
		InitButton();
		return toggleButton;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	//button action
	public void OnClick(bool isOn = true) {
		// Deselection passes false and is ignored, so only the newly selected tab sends a request.
		if(isOn)
		{
			BSingleton<HistoryMgr>.Instance.GetCashHistory(this.type);
		}
	}
}
