using System;
using UnityEngine;

namespace VALVATOR.UI.CrewStations.ControlCenter
{
    // A two-state flip switch with a label.
    public class FlipSwitchGizmo : MonoBehaviour
    {
        public event Action<bool> OnSwitched;

        public string Label { get; private set; }
        public bool CurrentState { get; private set; }

        public static string StyleStringForGizmo(string text) => (text ?? string.Empty).Trim().ToUpperInvariant();

        public void PopulateUi(string label)
        {
            Label = StyleStringForGizmo(label);
        }

        // Flips the switch, as the player does.
        public void Switch()
        {
            CurrentState = !CurrentState;
            OnSwitched?.Invoke(CurrentState);
        }
    }
}
