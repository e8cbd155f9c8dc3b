using System;
using UnityEngine;

/// <summary>
/// A screen part that UIManager shows and hides by name; showing activates its object.
/// </summary>
public class UIPanel : MonoBehaviour
{
    /// <summary>Number of panel show/hide animations running; UIManager waits while it is above 0.</summary>
    public static int uiAnimation = 0;

    /// <summary>A frozen panel keeps its state when UIManager switches pages.</summary>
    public bool freez;

    public void SetVisible(bool visible, bool immediate, Action<bool> onfinish)
    {
        if (gameObject.activeSelf != visible)
            gameObject.SetActive(visible);
        if (onfinish != null)
            onfinish(visible);
    }
}
