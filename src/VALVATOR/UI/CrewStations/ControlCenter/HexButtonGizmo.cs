/*
 * Wraps a Unity Button with two texts and an icon sprite. Unlike FlipSwitchGizmo, it shows the
 * texts exactly as given.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VALVATOR.UI.CrewStations.ControlCenter
{
    // A hexagonal push button with a title, a label and an icon.
    public class HexButtonGizmo : MonoBehaviour
    {
        [SerializeField] private Button button;
        [SerializeField] private TextMeshProUGUI titleText;
        [SerializeField] private TextMeshProUGUI labelText;
        [SerializeField] private Image iconImage;

        /// <summary>
        /// Returns the Button's own event, so listeners added here are attached directly to the
        /// Button.
        /// </summary>
        public Button.ButtonClickedEvent OnClick => button.onClick;

        public void PopulateUi(string title, string label)
        {
            titleText.SetText(title);
            labelText.SetText(label);
        }

        public void SetIcon(Sprite icon)
        {
            iconImage.sprite = icon;
        }
    }
}
