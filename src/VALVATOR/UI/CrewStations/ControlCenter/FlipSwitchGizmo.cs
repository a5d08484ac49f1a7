/*
 * Wraps a Unity Toggle, showing an uppercased label and passing each value change on through
 * OnSwitched.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VALVATOR.UI.CrewStations.ControlCenter
{
    // A two-state flip switch with a label.
    public class FlipSwitchGizmo : MonoBehaviour
    {
        [SerializeField] private Toggle toggle;
        [SerializeField] private TextMeshProUGUI labelText;

        public event Action<bool> OnSwitched;

        public bool CurrentState => toggle.isOn;

        /// <summary>
        /// Null becomes empty, then the text is trimmed and uppercased invariantly, so "  main
        /// power " becomes "MAIN POWER".
        /// </summary>
        public static string StyleStringForGizmo(string text) => (text ?? string.Empty).Trim().ToUpperInvariant();

        private void Awake()
        {
            toggle.onValueChanged.AddListener(OnToggleChanged);
        }

        private void OnDestroy()
        {
            toggle.onValueChanged.RemoveListener(OnToggleChanged);
        }

        public void PopulateUi(string label)
        {
            labelText.SetText(StyleStringForGizmo(label));
        }

        private void OnToggleChanged(bool value)
        {
            // This also fires when code sets toggle.isOn, because Toggle raises onValueChanged for
            // those changes too.
            OnSwitched?.Invoke(value);
        }
    }
}
