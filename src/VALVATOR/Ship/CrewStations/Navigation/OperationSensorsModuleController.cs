/*
 * Passes operations-sensors module settings to a target-details UI and a viewscreen HUD UI.
 * OnSettingsLoaded uses the deserialized settings from GetSettings, and OnDefaultSettings uses a
 * freshly constructed default instance. Both paths go through ApplySettings, which gives the same
 * object to each UI that implements IOperationsSensorsModuleSettingsConsumer.
 */
using VALVATOR.Config.CrewStations;
using UnityEngine;


namespace VALVATOR.Ship.CrewStations.Navigation
{
    public class OperationSensorsModuleController : CrewStationModuleController
    {
        [SerializeField] private MonoBehaviour targetDetailsUi;
        [SerializeField] private MonoBehaviour viewscreenHudUi;
        
        private OperationsSensorsModuleSettings _settings;


        protected override void OnSettingsLoaded()
        {
            base.OnSettingsLoaded();
            
            _settings = GetSettings<OperationsSensorsModuleSettings>();
            // If GetSettings returns null, the failure is only logged. No UI receives settings and
            // _settings remains null.
            if (_settings != null)
            {
                ApplySettings(_settings);
            }
            else
            {
                Debug.LogError($"[{nameof(OperationSensorsModuleController)}] Module '{ModuleConfig.id}' has settings flag but failed to deserialize {nameof(OperationsSensorsModuleSettings)}.");
            }
        }

        protected override void OnDefaultSettings()
        {
            base.OnDefaultSettings();

            _settings = new OperationsSensorsModuleSettings();
            ApplySettings(_settings);
        }

        private void ApplySettings(OperationsSensorsModuleSettings settings)
        {
            // The fields are plain MonoBehaviour references, and the consumer interface is checked
            // here by pattern matching rather than enforced by the field type.
            if (targetDetailsUi is IOperationsSensorsModuleSettingsConsumer targetDetailsUiSettingsConsumer)
            {
                targetDetailsUiSettingsConsumer.Init(settings);
            }
            else if (targetDetailsUi)
            {
                Debug.LogError($"[{nameof(OperationSensorsModuleController)}] targetDetailsUi ({targetDetailsUi.GetType().Name}) does not implement {nameof(IOperationsSensorsModuleSettingsConsumer)} interface.");
            }

            // This is handled separately from targetDetailsUi, so one missing or wrong component
            // does not prevent the other from being initialized.
            if (viewscreenHudUi is IOperationsSensorsModuleSettingsConsumer viewscreenHudUiSettingsConsumer)
            {
                viewscreenHudUiSettingsConsumer.Init(settings);
            }
            else if (viewscreenHudUi)
            {
                Debug.LogError($"[{nameof(OperationSensorsModuleController)}] viewscreenHudUi ({viewscreenHudUi.GetType().Name}) does not implement {nameof(IOperationsSensorsModuleSettingsConsumer)} interface.");
            }
        }
    }
}
