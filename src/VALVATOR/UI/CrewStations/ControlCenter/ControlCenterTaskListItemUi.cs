/*
 * Shows one row of the Control Center task list in one of three looks, each with its own icon and
 * text object. UpdateUi writes the same upper-cased description into all three texts, then enables
 * only the icon and text whose status matches.
 */
using TMPro;
using UnityEngine;

namespace VALVATOR.UI.CrewStations.ControlCenter
{
    public class ControlCenterTaskListItemUi : MonoBehaviour
    {
        [SerializeField] private GameObject completedIcon;
        [SerializeField] private GameObject activeIcon;
        [SerializeField] private GameObject pendingIcon;

        [SerializeField] private TextMeshProUGUI completedText;
        [SerializeField] private TextMeshProUGUI activeText;
        [SerializeField] private TextMeshProUGUI pendingText;

        public void UpdateUi(string taskDescription, ControlCenterTaskStatus status)
        {
            // Invariant upper-casing gives the same result whatever the device culture is.
            var displayText = taskDescription.ToUpperInvariant();

            completedText.SetText(displayText);
            activeText.SetText(displayText);
            pendingText.SetText(displayText);

            // A status outside the three compared values would hide every text and icon.
            completedText.gameObject.SetActive(status == ControlCenterTaskStatus.Completed);
            activeText.gameObject.SetActive(status == ControlCenterTaskStatus.Active);
            pendingText.gameObject.SetActive(status == ControlCenterTaskStatus.Pending);

            completedIcon.SetActive(status == ControlCenterTaskStatus.Completed);
            activeIcon.SetActive(status == ControlCenterTaskStatus.Active);
            pendingIcon.SetActive(status == ControlCenterTaskStatus.Pending);
        }
    }
}
