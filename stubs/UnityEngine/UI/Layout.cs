// Stand-in for Unity UI layout and canvas pieces (UnityEngine.UI ScrollRect, GridLayoutGroup, LayoutElement; UnityEngine Canvas, CanvasGroup): plain values.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        /// <summary>0 = bottom, 1 = top.</summary>
        public float verticalNormalizedPosition { get; set; } = 1f;
    }

    public class GridLayoutGroup : UIBehaviour
    {
        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
        public int constraintCount { get; set; } = 2;
    }

    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout { get; set; }
    }
}

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        /// <summary>Layout is not computed here, so there is nothing to bring up to date.</summary>
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }
}
