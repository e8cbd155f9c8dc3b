/*
 * Lets a mini-game panel be dragged with the pointer. Starting a drag or clicking brings it to the
 * front and records its sibling index in MiniGameMgr. Moving adds the world-space pointer delta to
 * the panel's position. Dropping it with its local position past ±960 on x or ±540 on y closes it
 * through MiniGameMgr, and falls back to UIManager.ClosePanel when MiniGameMgr reports nothing
 * closed.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MiniGameDrag : EventTrigger
{
    Vector3 delta;

    Vector3 prePosition;

    [HideInInspector]
    public bool isDragging = false;

    public override void OnBeginDrag(PointerEventData data)
    {
        SetAsLastSibling();

        Vector3 worldPos;
        RectTransformUtility.ScreenPointToWorldPointInRectangle(GetComponent<RectTransform>(), data.position, data.pressEventCamera, out worldPos);
        prePosition = worldPos;

        isDragging = true;
    }

    public override void OnDrag(PointerEventData data)
    {
        Vector3 worldPos;
        RectTransformUtility.ScreenPointToWorldPointInRectangle(GetComponent<RectTransform>(), data.position, data.pressEventCamera, out worldPos);
        // Moving by the delta between consecutive pointer points keeps the grab offset, so the
        // panel doesn't jump to put its pivot under the pointer.
        delta = worldPos - prePosition;
        transform.position = transform.position + delta;
        prePosition = worldPos;
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        base.OnPointerClick(eventData);

        SetAsLastSibling();
    }

    public override void OnEndDrag(PointerEventData eventData)
    {	
		isDragging = false;
		
        if (transform.localPosition.y > 540
            || transform.localPosition.y < -540
            || transform.localPosition.x > 960
            || transform.localPosition.x < -960)
        {
            BSingleton<MiniGameMgr>.Instance.CloseMiniGame(gameObject.name, (closed) =>
            {
                // MiniGameMgr reports false only when it found a matching entry that was already
                // inactive; the panel is then closed as an ordinary UI panel.
                if (!closed)
                {
                    SingletonMonoBehaviour<UIManager>.Instance.ClosePanel(gameObject.name);
                }
            });
        }
    }

    void SetAsLastSibling()
    {
        transform.SetAsLastSibling();

        BSingleton<MiniGameMgr>.Instance.LastSiblingIndex = transform.GetSiblingIndex();
    }

}
