using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Finds its Image and Button on Awake; the enable and disable methods currently do nothing.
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
    }

    public void DisableButton()
    {
    }
}
