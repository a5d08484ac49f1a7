using System;
using UnityEngine;
using UnityEngine.UI;

namespace VALVATOR.UI
{
    // A slider whose value can be set from state without raising OnValueChanged again.
    public class CycleProtectedSlider : MonoBehaviour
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

        public void SafeSetValue(float value)
        {
            slider.SetValueWithoutNotify(value);
        }

        private void OnSliderValueChanged(float value)
        {
            OnValueChanged?.Invoke(value);
        }
    }
}
