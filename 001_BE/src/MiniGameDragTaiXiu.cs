/*
 * Lets a panel be dragged by adding the world-space pointer delta to its position, bringing it to
 * the front and recording its sibling index in MiniGameMgr when a drag starts. Dropping it with
 * its local position past ±960 on x or ±540 on y closes it through MiniGameMgr. Unlike
 * MiniGameDrag it has no drag flag, doesn't react to clicks and has no fallback close.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MiniGameDragTaiXiu : EventTrigger
{
    Vector3 delta2D;
    Vector3 prePosition2D;

    public override void OnBeginDrag(PointerEventData data)
    {
        SetAsLastSibling();

        Vector3 worldPos;
        RectTransformUtility.ScreenPointToWorldPointInRectangle(GetComponent<RectTransform>(), data.position, data.pressEventCamera, out worldPos);
        prePosition2D = worldPos;
    }

    public override void OnDrag(PointerEventData data)
    {
        Vector3 worldPos;
        RectTransformUtility.ScreenPointToWorldPointInRectangle(GetComponent<RectTransform>(), data.position, data.pressEventCamera, out worldPos);
        delta2D = worldPos - prePosition2D;
        transform.position = transform.position + delta2D;
        prePosition2D = worldPos;
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        // Only the panel's pivot position is tested, so a panel can be mostly off screen and still
        // stay open.
        if (transform.localPosition.y > 540
            || transform.localPosition.y < -540
            || transform.localPosition.x > 960
            || transform.localPosition.x < -960)
        {
            BSingleton<MiniGameMgr>.Instance.CloseMiniGame(gameObject.name);
        }
    }

    void SetAsLastSibling()
    {
        transform.SetAsLastSibling();

        BSingleton<MiniGameMgr>.Instance.LastSiblingIndex = transform.GetSiblingIndex();
    }
}
