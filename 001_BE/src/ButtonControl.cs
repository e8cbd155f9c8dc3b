using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Finds its Image and Button on Awake; enabling makes the button clickable at full colour,
/// disabling greys it out and stops clicks.
/// </summary>
public class ButtonControl : MonoBehaviour {
    [SerializeField] Image imgButton;
    [SerializeField] Button button;

    Color colorEnable =Color.white;
    Color colorDisable = new Color(1f, 1f, 1f, 0.3f);

    void Awake()
    {
        imgButton = GetComponent<Image>();
        button = GetComponent<Button>();
    }

    public void EnableButton()
    {
        button.interactable = true;
        imgButton.color = colorEnable;
    }

    public void DisableButton()
    {
        button.interactable = false;
        imgButton.color = colorDisable;
    }
}
