using UnityEngine;
using UnityEngine.UI;

public class MoreButtonUI : MonoBehaviour
{

    [SerializeField]
    private Animation anim;
    [SerializeField]
    private Transform Panel;
    [SerializeField]
    private Toggle toglgtBtn;

    public void OnPressButton(bool isOpen)
    {
        if (isOpen)
        {
            anim.Play("Open");
            Panel.gameObject.SetActive(true);
        }
        else
        {
            // The panel is hidden at once, so it is not shown while the close animation plays.
            anim.Play("Close");
            Panel.gameObject.SetActive(false);
        }
    }

    public void ClosePanel()
    {
        anim.Play("Close");
        // Closed through its toggle, as the mini game menu collapses, so the panel hides and the
        // next press opens it.
        toglgtBtn.isOn = false;
    }

    public void GiftCodeClick()
    {
    }
}
