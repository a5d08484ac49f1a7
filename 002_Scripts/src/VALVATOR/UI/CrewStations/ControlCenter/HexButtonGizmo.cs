using UnityEngine;
using UnityEngine.Events;

namespace VALVATOR.UI.CrewStations.ControlCenter
{
    // A hexagonal push button with a title, a label and an icon.
    public class HexButtonGizmo : MonoBehaviour
    {
        public UnityEvent OnClick = new();

        public string Title { get; private set; }
        public string Label { get; private set; }
        public Sprite Icon { get; private set; }

        public void PopulateUi(string title, string label)
        {
            Title = title;
            Label = label;
        }

        public void SetIcon(Sprite icon)
        {
            Icon = icon;
        }

        // Presses the button, as the player does.
        public void Press()
        {
            OnClick.Invoke();
        }
    }
}
