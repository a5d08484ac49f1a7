/*
 * Initializes the repairs UI with RepairsModuleSettings, taken from GetSettings or built as a
 * default, and keeps the object in _settings.
 */
using VALVATOR.Config.CrewStations;
using UnityEngine;

namespace VALVATOR.Ship.CrewStations.Repairs
{
    public class RepairsModuleController : CrewStationModuleController
    {
        /// <summary>
        /// Any component can be assigned here. The interface is tested only when settings are
        /// applied.
        /// </summary>
        [SerializeField] MonoBehaviour repairsUi;

        private RepairsModuleSettings _settings;

        protected override void OnSettingsLoaded()
        {
            base.OnSettingsLoaded();

            // A null result applies nothing, so the UI stays uninitialized and only the error is
            // logged.
            _settings = GetSettings<RepairsModuleSettings>();

            if (_settings != null)
            {
                ApplySettings(_settings);
                return;
            }

            Debug.LogError($"[{nameof(RepairsModuleController)}] Module '{ModuleConfig.id}' has settings flag but failed to deserialize {nameof(RepairsModuleSettings)}.");
        }

        protected override void OnDefaultSettings()
        {
            base.OnDefaultSettings();

            _settings = new RepairsModuleSettings();
            ApplySettings(_settings);
        }

        private void ApplySettings(RepairsModuleSettings settings)
        {
            // A component without the interface is reported and skipped, while an empty slot
            // passes silently.
            if (repairsUi is IRepairsModuleSettingsConsumer consumer)
            {
                consumer.Init(settings);
                return;
            }

            if (repairsUi != null)
            {
                Debug.LogError($"[{nameof(RepairsModuleController)}] {nameof(repairsUi)} ({repairsUi.GetType().Name}) does not implement {nameof(IRepairsModuleSettingsConsumer)} interface.");
            }
        }
    }
}
