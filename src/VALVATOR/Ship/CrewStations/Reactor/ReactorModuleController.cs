/*
 * Initializes the reactor UI with ReactorModuleSettings, using either the loaded settings from
 * GetSettings or a new default object, and keeps that object in _settings.
 */
using VALVATOR.Config.CrewStations;
using UnityEngine;

namespace VALVATOR.Ship.CrewStations.Reactor
{
    public class ReactorModuleController : CrewStationModuleController
    {
        /// <summary>
        /// Any component can be assigned here. The interface is tested only when settings are
        /// applied.
        /// </summary>
        [SerializeField] MonoBehaviour reactorUi;

        private ReactorModuleSettings _settings;

        protected override void OnSettingsLoaded()
        {
            base.OnSettingsLoaded();

            // A failed lookup applies nothing, so the reactor UI stays uninitialized and only the
            // error is logged.
            _settings = GetSettings<ReactorModuleSettings>();
            if (_settings != null)
            {
                ApplySettings(_settings);
                return;
            }

            Debug.LogError($"[{nameof(ReactorModuleController)}] Module '{ModuleConfig.id}' has settings flag but failed to deserialize {nameof(ReactorModuleSettings)}.");
        }

        protected override void OnDefaultSettings()
        {
            base.OnDefaultSettings();

            _settings = new ReactorModuleSettings();
            ApplySettings(_settings);
        }

        private void ApplySettings(ReactorModuleSettings settings)
        {
            // A component without the interface is reported and left uninitialized, while an empty
            // slot passes without a log.
            if (reactorUi is IReactorModuleSettingsConsumer consumer)
            {
                consumer.Init(settings);
                return;
            }

            if (reactorUi != null)
            {
                Debug.LogError($"[{nameof(ReactorModuleController)}] {nameof(reactorUi)} ({reactorUi.GetType().Name}) does not implement {nameof(IReactorModuleSettingsConsumer)} interface.");
            }
        }
    }
}
