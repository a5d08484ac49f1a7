using TMPro;
using UnityEngine;
using VALVATOR.Config.CrewStations;
using VALVATOR.NPCs.Spawning;
using VALVATOR.UI.Shared;

namespace VALVATOR.UI.Operations
{
    // The Operations station's target-details panel: the base details plus the description and the deep-scan state.
    public class OperationsTargetDetailsUi : SensorsTargetDetailsUiBase, IOperationsSensorsModuleSettingsConsumer
    {
        [SerializeField] private TextMeshProUGUI targetDescription;
        [SerializeField] private GameObject deepScannedIndicator;

        /// <summary>
        /// Kept empty so the panel still fits the controller's consumer interface.
        /// </summary>
        public void Init(OperationsSensorsModuleSettings settings)
        {
            // The details panel takes no module settings; the controller hands them to every consumer.
        }

        protected override void UpdateSelection(SpawnedObject selectedObject)
        {
            base.UpdateSelection(selectedObject);
            // With no selection or no character state, the description and indicator keep their
            // previous values.
            if (selectedObject == null || selectedObject.CharacterState == null) return;

            // An unidentified target shows no description.
            targetDescription.text = IsTargetIdentified ? selectedObject.CharacterState.Description : string.Empty;
            deepScannedIndicator.SetActive(IsDeepScanned(selectedObject));
        }
    }
}
