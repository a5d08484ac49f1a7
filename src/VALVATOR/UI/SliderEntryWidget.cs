/*
 * Relays a Unity Slider's value changes through the OnValueChanged event, and can set a value
 * without raising that event.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace VALVATOR.UI
{
    public class SliderEntryWidget : MonoBehaviour
    {
        [SerializeField] private Slider slider;

        public event Action<float> OnValueChanged;

        private void Awake()
        {
            slider.onValueChanged.AddListener(OnSliderValueChanged);
        }

        private void OnDestroy()
        {
            slider.onValueChanged.RemoveListener(OnSliderValueChanged);
        }

        /// <summary>
        /// Raises neither the slider's event nor OnValueChanged, so values set from state don't
        /// loop back as user input.
        /// </summary>
        public void SetValueWithoutNotify(float value)
        {
            slider.SetValueWithoutNotify(value);
        }

        private void OnSliderValueChanged(float value)
        {
            OnValueChanged?.Invoke(value);
        }
    }
}
