using System;
using UnityEngine;
using UnityEngine.Events;

namespace VALVATOR.UI.CrewStations.ControlCenter
{
    // A stepped slider: one step per increment label.
    public class SliderGizmo : MonoBehaviour
    {
        public UnityEvent<int> OnSliderValueChanged = new();

        public string Title { get; private set; }
        public string[] IncrementLabels { get; private set; } = Array.Empty<string>();
        public int CurrentValue { get; private set; }

        public void PopulateUi(string title, string[] incrementLabels)
        {
            Title = title;
            IncrementLabels = incrementLabels ?? Array.Empty<string>();
            CurrentValue = Mathf.Clamp(CurrentValue, 0, MaxValue);
        }

        // Moves the slider to a step, as the player drags it.
        public void SetValue(int value)
        {
            value = Mathf.Clamp(value, 0, MaxValue);
            if (value == CurrentValue)
            {
                return;
            }

            CurrentValue = value;
            OnSliderValueChanged.Invoke(value);
        }

        private int MaxValue => Mathf.Max(0, IncrementLabels.Length - 1);
    }
}
