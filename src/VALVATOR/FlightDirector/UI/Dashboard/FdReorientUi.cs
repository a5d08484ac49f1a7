/*
 * Sends a reorient cue to the assigned ship when the button is pressed. The button then stays
 * non-interactable for a set time, so repeat presses within that window are blocked.
 */
using Cysharp.Threading.Tasks;
using VALVATOR.CoreTypes;
using VALVATOR.Scripting;
using VALVATOR.Scripting.Cues;
using UnityEngine;
using UnityEngine.UI;

namespace VALVATOR.FlightDirector.UI.Dashboard
{
    public class FdReorientUi : MonoBehaviour
    {
        [SerializeField]
        private AssignedShip assignedShip;

        [SerializeField]
        private Button reorientButton;

        [SerializeField]
        private float duration = 2.0f; // seconds

        private void OnEnable()
        {
            reorientButton.onClick.AddListener(OnReorientButtonClicked);
        }

        private void OnDisable()
        {
            reorientButton.onClick.RemoveListener(OnReorientButtonClicked);
        }

        private void OnReorientButtonClicked()
        {
            Reorient().Forget();
        }

        private async UniTaskVoid Reorient()
        {
            Cue.CreateAndExecute("Helm.Reorient", new VoidDataObject(), assignedShip.Id);
            reorientButton.interactable = false;

            // Seconds become milliseconds, e.g. 2.0 gives 2000. The wait is tied to this object's
            // destruction and keeps running if the component is only disabled.
            await UniTask.Delay((int)(duration * 1000), cancellationToken: this.GetCancellationTokenOnDestroy());

            reorientButton.interactable = true;
        }
    }
}
