/*
 * Asks GameCardMenuPanel to switch to the page set on this button, and can recolor the button's
 * texts.
 */
using UnityEngine;
using static GameData.GameButtonData;
using UnityEngine.UI;

public class MainPageButton : MonoBehaviour {
    [SerializeField]
    public PageType showPage;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
    public void ShowPage()
    {
       BSingleton<GameCardMenuPanel>.Instance.ChangePage(showPage);
    }

    public void ChangeColor(Color cl)
    {
        // This overload returns only active child Text components, so hidden texts keep their
        // color.
        Text[] txt = this.gameObject.GetComponentsInChildren<Text>();
        foreach (Text t in txt)
        {
            t.color = cl;
        }
    }
}
