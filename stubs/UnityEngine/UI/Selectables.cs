// Stand-in for UnityEngine.UI controls (Unity UI): Selectable, Button, Toggle, ToggleGroup, InputField, Dropdown, Slider, Scrollbar; values and events only.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct SpriteState
    {
        public Sprite disabledSprite { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        Image m_Image;

        public bool interactable { get; set; } = true;

        public SpriteState spriteState { get; set; }

        /// <summary>The control's target image: the Image on the same object (added if the object has none, as a prefab would have it).</summary>
        public Image image
        {
            get
            {
                if (m_Image) return m_Image;
                var own = GetComponent<Image>();
                return m_Image = own ? own : gameObject.AddComponent<Image>();
            }
            set => m_Image = value;
        }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        bool m_IsOn;
        ToggleGroup m_Group;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        /// <summary>Joining a group while on turns the group's other toggles off.</summary>
        public ToggleGroup group
        {
            get => m_Group;
            set
            {
                m_Group = value;
                if (m_Group && m_IsOn) m_Group.NotifyToggleOn(this);
            }
        }

        /// <summary>
        /// Setting a new value fires onValueChanged. In a group, turning one on turns the others off, and the last
        /// one on stays on.
        /// </summary>
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                if (m_Group && (m_IsOn || !m_Group.AnyTogglesOn()))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this);
                }
                onValueChanged.Invoke(m_IsOn);
            }
        }
    }

    /// <summary>The active toggles whose group is this one; at most one of them stays on.</summary>
    public class ToggleGroup : UIBehaviour
    {
        Toggle[] Members() => Array.FindAll(FindObjectsOfType<Toggle>(), t => t.group == this);

        internal void NotifyToggleOn(Toggle toggle)
        {
            foreach (var other in Members())
                if (other != toggle) other.isOn = false;
        }

        internal bool AnyTogglesOn() => Array.Exists(Members(), t => t.isOn);
    }

    public class InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        string m_Text = string.Empty;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        /// <summary>Setting a different text fires onValueChanged.</summary>
        public string text
        {
            get => m_Text;
            set
            {
                value ??= string.Empty;
                if (m_Text == value) return;
                m_Text = value;
                onValueChanged.Invoke(m_Text);
            }
        }

        /// <summary>Whether the field has the keyboard focus; the host sets it when it types into the field.</summary>
        public bool isFocused { get; set; }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [Serializable]
        public class OptionData
        {
            public OptionData(string text) => this.text = text;

            public string text { get; set; }
            public Sprite image { get; set; }
        }

        int m_Value;

        public List<OptionData> options { get; set; } = new List<OptionData>();

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        /// <summary>
        /// Selected index. As in Unity, a set is ignored when it equals the current value or there are no
        /// options; otherwise the value is clamped into the options and onValueChanged fires (so setting -1 on
        /// index 0 fires with 0).
        /// </summary>
        public int value
        {
            get => m_Value;
            set
            {
                if (value == m_Value || options.Count == 0) return;
                m_Value = Mathf.Clamp(value, 0, options.Count - 1);
                onValueChanged.Invoke(m_Value);
            }
        }

        public void AddOptions(List<OptionData> options) => this.options.AddRange(options);

        /// <summary>Removes every option and resets the value to 0 without an event.</summary>
        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        float m_Value, m_MinValue, m_MaxValue = 1f;
        bool m_WholeNumbers;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value); } }

        /// <summary>Kept between minValue and maxValue (rounded when wholeNumbers); a change fires onValueChanged.</summary>
        public float value { get => m_Value; set => Set(value); }

        void Set(float input)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_WholeNumbers) v = Mathf.Round(v);
            if (v == m_Value) return;
            m_Value = v;
            onValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable
    {
        float m_Value;

        /// <summary>Scroll position, kept within 0..1.</summary>
        public float value { get => m_Value; set => m_Value = Mathf.Clamp01(value); }
    }
}
