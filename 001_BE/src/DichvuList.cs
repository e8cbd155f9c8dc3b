/*
 * Shows one of four service panels at a time. OpenDefault turns on the matching toggle when one
 * exists for the index and calls OpenTab directly otherwise. OpenTab ignores the tab already shown
 * and always hides the daily list panel.
 */
using UnityEngine;
using UnityEngine.UI;
public class DichvuList : MonoBehaviour {
    [SerializeField]
    GameObject NaptheDtObject;
    [SerializeField]
    GameObject NganhangObject;
    [SerializeField]
    GameObject DailyObject;
    [SerializeField]
    GameObject ItunesObject;
    [SerializeField]
    GameObject DailyListObject;

    [SerializeField]
    Toggle[] toggles;

    public enum TabEnum {
        Napthedt = 0,
        Nganhang = 1,
        Daily = 2,
        Itunes = 3,
        None =4,
    }
    /// <summary>
    /// Starts at None so that the first OpenTab with a real tab is not skipped.
    /// </summary>
    TabEnum currentTab = TabEnum.None;
    public void OpenDefault(int tabEnum)
    {
        // All toggles are turned off first so that only the requested one ends up on.
        foreach(Toggle tg in toggles)
        {
            tg.isOn = false;
        }
        if (tabEnum< toggles.Length)
            toggles[tabEnum].isOn = true;
        else
            OpenTab((TabEnum)tabEnum);
    }
    public void OpenTab(int tabEnum)
    {
        OpenTab((TabEnum)tabEnum);
    }
    public void OpenTab(TabEnum tab)
    {
        if (currentTab == tab)
            return;
        currentTab = tab;
        Debug.LogError(currentTab);

        NaptheDtObject.SetActive(currentTab == TabEnum.Napthedt);
        DailyListObject.SetActive(false);
        NganhangObject.SetActive(currentTab == TabEnum.Nganhang);
        DailyObject.SetActive(currentTab == TabEnum.Daily);
        ItunesObject.SetActive(currentTab == TabEnum.Itunes);
    }
}
