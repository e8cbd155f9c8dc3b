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
