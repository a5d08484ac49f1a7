/*
 * Turns a Unity Slider into whole-number steps sized by a label list, and reports values as ints.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace VALVATOR.UI.CrewStations.ControlCenter
{
    // A stepped slider: one step per increment label.
    public class SliderGizmo : MonoBehaviour
    {
        [SerializeField] private Slider slider;
        [SerializeField] private TextMeshProUGUI titleText;

        public UnityEvent<int> OnSliderValueChanged = new();

        /// <summary>
        /// Rounds because wholeNumbers is only set in PopulateUi, so before that call the slider
        /// can hold fractions.
        /// </summary>
        public int CurrentValue => Mathf.RoundToInt(slider.value);

        private void Awake()
        {
            slider.onValueChanged.AddListener(OnValueChanged);
        }

        private void OnDestroy()
        {
            slider.onValueChanged.RemoveListener(OnValueChanged);
        }

        public void PopulateUi(string title, string[] incrementLabels)
        {
            titleText.SetText(title);
            slider.wholeNumbers = true;
            slider.minValue = 0;
            // Index range 0..count-1: three labels give 0 to 2, and null or empty gives 0 to 0.
            // The labels themselves are not displayed.
            slider.maxValue = Mathf.Max(0, (incrementLabels?.Length ?? 0) - 1);
        }

        private void OnValueChanged(float value)
        {
            OnSliderValueChanged.Invoke(Mathf.RoundToInt(value));
        }
    }
}
