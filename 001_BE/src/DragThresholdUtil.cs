/*
 * Raises the drag pixel threshold in proportion to screen density at startup, and keeps this
 * object alive across scene loads.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DragThresholdUtil : SingletonMonoBehaviour<DragThresholdUtil>
{

    #region Methods

    void Start()
    {
        DontDestroyOnLoad(this);
        
        //버튼 클릭 시 스크롤뷰 움직이지 않음 
        int threshold = EventSystem.current.pixelDragThreshold;
        // For example, a threshold of 5 at 320 dpi becomes 10, while Max keeps 5 when dpi is below
        // 160 or reported as 0.
        EventSystem.current.pixelDragThreshold = Mathf.Max(
            threshold,
            (int)(threshold * Screen.dpi / 160f));
    }

    #endregion

}
