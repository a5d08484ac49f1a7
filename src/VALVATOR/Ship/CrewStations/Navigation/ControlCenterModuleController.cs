/*
 * Passes ControlCenterModuleSettings, either loaded through GetSettings or built fresh as
 * defaults, to a single UI component together with the station's name.
 */
using VALVATOR.Config.CrewStations;
using UnityEngine;

namespace VALVATOR.Ship.CrewStations.Navigation
{
    public class ControlCenterModuleController : CrewStationModuleController
    {
        /// <summary>
        /// Kept as MonoBehaviour for Inspector wiring. The IControlCenterModuleSettingsConsumer
        /// check happens in ApplySettings, and a null slot is skipped silently.
        /// </summary>
        [SerializeField] MonoBehaviour controlCenterUi;

        private ControlCenterModuleSettings _settings;

        protected override void OnSettingsLoaded()
        {
            base.OnSettingsLoaded();

            // On null nothing is initialized, _settings keeps the null and only the error is
            // logged.
            _settings = GetSettings<ControlCenterModuleSettings>();

            if (_settings != null)
            {
                ApplySettings(_settings);
                return;
            }

            Debug.LogError($"[{nameof(ControlCenterModuleController)}] Module '{ModuleConfig.id}' has settings flag but failed to deserialize {nameof(ControlCenterModuleSettings)}.");
        }

        protected override void OnDefaultSettings()
        {
            base.OnDefaultSettings();

            _settings = new ControlCenterModuleSettings();
            ApplySettings(_settings);
        }

        private void ApplySettings(ControlCenterModuleSettings settings)
        {
            if (controlCenterUi is IControlCenterModuleSettingsConsumer consumer)
            {
                // Unlike the other module controllers here, this consumer also receives
                // StationName from the base class.
                consumer.Init(settings, StationName);
                return;
            }

            if (controlCenterUi != null)
            {
                Debug.LogError($"[{nameof(ControlCenterModuleController)}] {nameof(controlCenterUi)} ({controlCenterUi.GetType().Name}) does not implement {nameof(IControlCenterModuleSettingsConsumer)} interface.");
            }
        }
    }
}
