using UnityEngine;

/// <summary>
/// The in-game web page (store checkout, event links): keeps the address it was asked to show.
/// </summary>
public class CardWebView : SingletonMonoBehaviour<CardWebView>
{
    public string currentUrl;

    public void LoadUrl(string url)
    {
        currentUrl = url;
        Utils.Logger.LogInfo("CardWebView.LoadUrl", url);
    }

    public void CloseWebView()
    {
        currentUrl = null;
        if (UIManager.Instance != null)
            UIManager.Instance.SetPanelVisible("WebView", false, true, null);
    }
}
