/*
 * Hands navigation module settings to two UI components assigned in the inspector. In
 * OnSettingsLoaded it reads the settings through GetSettings; in OnDefaultSettings it builds a new
 * default instance. Either path then calls ApplySettings, which gives the same settings object to
 * each UI that implements the consumer interface.
 */
using VALVATOR.Config.CrewStations;
using UnityEngine;


namespace VALVATOR.Ship.CrewStations.Navigation
{
    public class NavigationModuleController : CrewStationModuleController
    {
        [SerializeField] private MonoBehaviour steeringUi;
        [SerializeField] private MonoBehaviour buttonsUi;

        private NavigationModuleSettings _settings;

        protected override void OnSettingsLoaded()
        {
            base.OnSettingsLoaded();

            _settings = GetSettings<NavigationModuleSettings>();
            // A null result means the settings could not be deserialized. The error is logged,
            // _settings stays null, and neither UI is initialized.
            if (_settings != null)
            {
                ApplySettings(_settings);
            }
            else
            {
                Debug.LogError($"[{nameof(NavigationModuleController)}] Module '{ModuleConfig.id}' has settings flag but failed to deserialize {nameof(NavigationModuleSettings)}.");
            }
        }

        protected override void OnDefaultSettings()
        {
            base.OnDefaultSettings();

            _settings = new NavigationModuleSettings();
            ApplySettings(_settings);
        }

        private void ApplySettings(NavigationModuleSettings settings)
        {
            // Both fields are typed MonoBehaviour so any component can be assigned in the
            // inspector. Whether it actually consumes settings is only checked here, at runtime.
            if (steeringUi is INavigationModuleSettingsConsumer steeringUiSettingsConsumer)
            {
                steeringUiSettingsConsumer.Init(settings);
            }
            else if (steeringUi)
            {
                Debug.LogError($"[{nameof(NavigationModuleController)}] steeringUi ({steeringUi.GetType().Name}) does not implement {nameof(INavigationModuleSettingsConsumer)} interface.");
            }

            // This check is independent of the one above, so a bad steeringUi does not stop
            // buttonsUi from being initialized.
            if (buttonsUi is INavigationModuleSettingsConsumer buttonsUiSettingsConsumer)
            {
                buttonsUiSettingsConsumer.Init(settings);
            }
            else if (buttonsUi)
            {
                Debug.LogError($"[{nameof(NavigationModuleController)}] buttonsUi ({buttonsUi.GetType().Name}) does not implement {nameof(INavigationModuleSettingsConsumer)} interface.");
            }
        }
    }
}
