// Stand-in for UnityEngine.UI (uGUI): Graphic, Image, Selectable, Button, Toggle, ToggleGroup and Slider as plain
// state holders with their events, following Unity's documented rules; nothing is drawn. And the pointer-click part
// of UnityEngine.EventSystems: the host clicks with OnPointerClick(new PointerEventData(null)), as the event system would.
using System;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour { }

    public class PointerEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1
        }

        public PointerEventData(EventSystem eventSystem) { }

        public InputButton button { get; set; } = InputButton.Left;
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }
    }

    public class Image : Graphic
    {
        [SerializeField] private Sprite m_Sprite;

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }
    }

    public class Selectable : MonoBehaviour
    {
        [SerializeField] private bool m_Interactable = true;

        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }

        /// <summary>Whether user input reaches it: interactable, enabled and active.</summary>
        public bool IsInteractable() => m_Interactable && isActiveAndEnabled;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get => m_OnClick;
            set => m_OnClick = value;
        }

        /// <summary>A left click raises onClick while the button is interactable and active.</summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsInteractable())
            {
                m_OnClick.Invoke();
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_IsOn;
        [SerializeField] private ToggleGroup m_Group;
        [SerializeField] private ToggleEvent m_OnValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        public ToggleGroup group
        {
            get => m_Group;
            set => m_Group = value;
        }

        /// <summary>Raises onValueChanged when the value changes. In an active group, switching on turns the others off,
        /// and the last toggle on cannot be switched off unless the group allows it.</summary>
        public bool isOn
        {
            get => m_IsOn;
            set => Set(value, true);
        }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        /// <summary>A left click flips the toggle while it is interactable and active.</summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsInteractable())
            {
                isOn = !isOn;
            }
        }

        private ToggleGroup ActiveGroup => m_Group != null && m_Group.isActiveAndEnabled && isActiveAndEnabled ? m_Group : null;

        private void Set(bool value, bool notify)
        {
            if (m_IsOn == value)
            {
                return;
            }
            var activeGroup = ActiveGroup;
            if (!value && activeGroup != null && !activeGroup.allowSwitchOff && !activeGroup.Members().Any(t => t != this && t.m_IsOn))
            {
                return;
            }
            m_IsOn = value;
            if (value && activeGroup != null)
            {
                foreach (var other in activeGroup.Members().Where(t => t != this && t.m_IsOn))
                {
                    other.m_IsOn = false;
                    if (notify)
                    {
                        other.m_OnValueChanged.Invoke(false);
                    }
                }
            }
            if (notify)
            {
                m_OnValueChanged.Invoke(value);
            }
        }

        internal void ForceOn(bool value)
        {
            if (m_IsOn != value)
            {
                m_IsOn = value;
                m_OnValueChanged.Invoke(value);
            }
        }
    }

    /// <summary>Its members are the active toggles whose group is this one. At Start it makes the state valid: at most
    /// one toggle on, and one on (the first) unless allowSwitchOff.</summary>
    public class ToggleGroup : MonoBehaviour
    {
        [SerializeField] private bool m_AllowSwitchOff;

        public bool allowSwitchOff
        {
            get => m_AllowSwitchOff;
            set => m_AllowSwitchOff = value;
        }

        internal Toggle[] Members() => FindObjectsByType<Toggle>().Where(t => t.group == this && t.isActiveAndEnabled).ToArray();

        private void Start()
        {
            var members = Members();
            var on = members.Where(t => t.isOn).ToArray();
            foreach (var extra in on.Skip(1))
            {
                extra.ForceOn(false);
            }
            if (on.Length == 0 && !m_AllowSwitchOff && members.Length > 0)
            {
                members[0].ForceOn(true);
            }
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] private float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        public float minValue
        {
            get => m_MinValue;
            set
            {
                m_MinValue = value;
                Set(m_Value, true);
            }
        }

        public float maxValue
        {
            get => m_MaxValue;
            set
            {
                m_MaxValue = value;
                Set(m_Value, true);
            }
        }

        public bool wholeNumbers
        {
            get => m_WholeNumbers;
            set
            {
                m_WholeNumbers = value;
                Set(m_Value, true);
            }
        }

        /// <summary>Clamped to [minValue, maxValue] (rounded when wholeNumbers); onValueChanged runs only on a change.</summary>
        public float value
        {
            get => m_Value;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(float input) => Set(input, false);

        private void Set(float input, bool notify)
        {
            float next = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_WholeNumbers)
            {
                next = Mathf.Round(next);
            }
            if (next == m_Value)
            {
                return;
            }
            m_Value = next;
            if (notify)
            {
                m_OnValueChanged.Invoke(next);
            }
        }
    }
}
