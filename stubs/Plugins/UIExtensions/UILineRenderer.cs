// Stand-in for Unity UI Extensions' UILineRenderer (UnityEngine.UI.Extensions): the line's points as plain values, no drawing.
namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : MaskableGraphic
    {
        /// <summary>Points of the line, in the graphic's local space; callers may write the elements in place.</summary>
        public Vector2[] Points { get; set; } = new Vector2[0];
    }
}
