// Stand-in for UnityEngine.EventSystems (Unity UI): UIBehaviour, EventSystem, pointer event data and handler interfaces.
namespace UnityEngine.EventSystems
{
    /// <summary>Base of every UI component.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    /// <summary>
    /// The scene's input hub. Unity scenes carry one; here the first use of <see cref="current"/> creates one
    /// when no EventSystem has been enabled yet.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        static EventSystem s_Current;

        public static EventSystem current
        {
            get
            {
                if (!s_Current)
                {
                    var go = new GameObject("EventSystem");
                    DontDestroyOnLoad(go);
                    s_Current = go.AddComponent<EventSystem>();
                }
                return s_Current;
            }
            set => s_Current = value;
        }

        /// <summary>Pixels a pointer must move before a drag starts.</summary>
        public int pixelDragThreshold { get; set; } = 10;

        protected virtual void OnEnable()
        {
            if (!s_Current) s_Current = this;
        }

        protected virtual void OnDestroy()
        {
            if (s_Current == this) s_Current = null;
        }

        EventTrigger pressed;
        Vector2 pressPosition, lastPosition;
        bool dragging;

        // The input module's part: the press picks the front-most drag handler under the pointer; moving past the
        // threshold begins its drag, each move drags it, the release ends it.
        protected virtual void Update()
        {
            if (s_Current != this) return;
            Vector2 position = Input.mousePosition;
            var data = new PointerEventData { position = position };
            if (Input.GetMouseButtonDown(0))
            {
                pressed = Under(position);
                pressPosition = lastPosition = position;
                dragging = false;
            }
            else if (pressed && Input.GetMouseButton(0))
            {
                if (!dragging && (position - pressPosition).magnitude >= pixelDragThreshold)
                {
                    dragging = true;
                    pressed.OnBeginDrag(data);
                }
                if (dragging && position != lastPosition) pressed.OnDrag(data);
                lastPosition = position;
            }
            if (Input.GetMouseButtonUp(0))
            {
                if (pressed && dragging) pressed.OnEndDrag(data);
                pressed = null;
            }
        }

        static EventTrigger Under(Vector2 position)
        {
            EventTrigger found = null;
            foreach (var handler in FindObjectsOfType<EventTrigger>())
            {
                var rect = (RectTransform)handler.transform;
                if (handler.isActiveAndEnabled && rect.rect.Contains(rect.InverseTransformPoint(position))
                    && (found == null || DrawnOver(handler.transform, found.transform))) found = handler;
            }
            return found;
        }

        // A later sibling, or a child, is drawn over.
        static bool DrawnOver(Transform a, Transform b)
        {
            var x = Path(a);
            var y = Path(b);
            for (int i = 0; i < x.Count && i < y.Count; i++)
                if (x[i] != y[i]) return x[i] > y[i];
            return x.Count > y.Count;
        }

        static System.Collections.Generic.List<int> Path(Transform t)
        {
            var path = new System.Collections.Generic.List<int>();
            for (; t != null; t = t.parent) path.Insert(0, t.GetSiblingIndex());
            return path;
        }
    }

    /// <summary>What a pointer event carries; the host fills it when it plays a click or a drag.</summary>
    public class PointerEventData
    {
        public Vector2 position { get; set; }
        public Camera pressEventCamera { get; set; }
    }

    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }

    /// <summary>Receives pointer events; subclasses override the ones they handle.</summary>
    public class EventTrigger : MonoBehaviour, IPointerClickHandler
    {
        public virtual void OnPointerClick(PointerEventData eventData) { }
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
    }
}
