using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Clicking the popup background goes back to the previous page.
/// </summary>
public class BackgroundPopup : MonoBehaviour , IPointerClickHandler
{
    
    public void OnPointerClick(PointerEventData eventData)
    {
        UIManager.Instance.ShowPreviousPage();
    }


    // Use this for initialization
    void Start () {
    
    }
    
    // Update is called once per frame
    void Update () {
    
    }
}
