/*
 * Moves a UI panel with the pointer during a drag, raises it above its siblings on click or drag
 * start, and closes it through UIManager when it is dropped out of bounds.
 */
using UnityEngine;
using UnityEngine.EventSystems;


/// <summary>
/// 드래그로 움직이는 창 UI
/// </summary>
public class DragUIElement : EventTrigger
{
    Vector3 delta;
    /// <summary>
    /// Pointer world position from the previous event; moving by the difference keeps the grab
    /// offset instead of snapping the panel's pivot to the pointer.
    /// </summary>
    Vector3 prePosition;

    public override void OnBeginDrag(PointerEventData data)
    {
        transform.SetAsLastSibling();
        Vector3 worldPos;
        RectTransformUtility.ScreenPointToWorldPointInRectangle(
            GetComponent<RectTransform>(), data.position, data.pressEventCamera, out worldPos);

        prePosition = worldPos;
    }

    public override void OnDrag(PointerEventData data)
    {
        Vector3 worldPos;
        RectTransformUtility.ScreenPointToWorldPointInRectangle(
            GetComponent<RectTransform>(), data.position, data.pressEventCamera, out worldPos);

        delta = worldPos - prePosition;
        transform.position += delta;

        prePosition = worldPos;
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        base.OnPointerClick(eventData);
        transform.SetAsLastSibling();
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        // A drop at local x 1000 exceeds 960, so the panel is closed by its GameObject name.
        if (transform.localPosition.y > 540 || transform.localPosition.y < -540 ||  transform.localPosition.x > 960 || transform.localPosition.x < -960)
        {
            UIManager.Instance.ClosePanel(gameObject.name, null);
        }
    }
}
