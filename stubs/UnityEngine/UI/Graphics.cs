// Stand-in for UnityEngine.UI graphics (Unity UI): Graphic, Text, Image, RawImage, Outline; values only, no drawing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        string m_Text = string.Empty;

        public virtual string text
        {
            get => m_Text;
            set => m_Text = value ?? string.Empty;
        }

        public int fontSize { get; set; } = 14;
    }

    public class Image : MaskableGraphic
    {
        Sprite m_OverrideSprite;
        float m_FillAmount = 1f;

        public Sprite sprite { get; set; }

        /// <summary>Shown instead of <see cref="sprite"/> while set; reading it gives the sprite shown.</summary>
        public Sprite overrideSprite
        {
            get => m_OverrideSprite ? m_OverrideSprite : sprite;
            set => m_OverrideSprite = value;
        }

        /// <summary>Filled part, kept within 0..1.</summary>
        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = Mathf.Clamp01(value);
        }
    }

    public class RawImage : MaskableGraphic
    {
    }

    public class Outline : UIBehaviour
    {
    }
}
