/*
 * Hands one DefenseModuleSettings object to both the shields UI and the stealth UI. The settings
 * come from GetSettings in the OnSettingsLoaded override, or from a newly built default object in
 * OnDefaultSettings. Both routes store the object in _settings and end in ApplySettings.
 */
using VALVATOR.Config.CrewStations;
using UnityEngine;

namespace VALVATOR.Ship.CrewStations.Defense
{
    public class DefenseModuleController : CrewStationModuleController
    {
        /// <summary>
        /// Typed as MonoBehaviour so any component can be wired in the Inspector. ApplySettings
        /// checks for the consumer interface at run time, and an empty slot is skipped without a
        /// log.
        /// </summary>
        [SerializeField] MonoBehaviour shieldsUi;
        [SerializeField] MonoBehaviour stealthUi;

        private DefenseModuleSettings _settings;

        protected override void OnSettingsLoaded()
        {
            base.OnSettingsLoaded();

            // A null result leaves _settings null and skips ApplySettings, so neither UI receives
            // Init on this path and only the error below is logged.
            _settings = GetSettings<DefenseModuleSettings>();
            if (_settings != null)
            {
                ApplySettings(_settings);
                return;
            }

            Debug.LogError($"[{nameof(DefenseModuleController)}] Module '{ModuleConfig.id}' has settings flag but failed to deserialize {nameof(DefenseModuleSettings)}.");
        }

        protected override void OnDefaultSettings()
        {
            base.OnDefaultSettings();

            _settings = new DefenseModuleSettings();
            ApplySettings(_settings);
        }

        private void ApplySettings(DefenseModuleSettings settings)
        {
            // The shields branch never returns, so stealth is still initialized when shields is
            // missing or of the wrong type.
            if (shieldsUi is IDefenseModuleSettingsConsumer shieldsConsumer)
            {
                shieldsConsumer.Init(settings);
            }
            else if (shieldsUi != null)
            {
                Debug.LogError($"[{nameof(DefenseModuleController)}] {nameof(shieldsUi)} ({shieldsUi.GetType().Name}) does not implement {nameof(IDefenseModuleSettingsConsumer)} interface.");
            }

            if (stealthUi is IDefenseModuleSettingsConsumer stealthConsumer)
            {
                stealthConsumer.Init(settings);
                return;
            }

            if (stealthUi != null)
            {
                Debug.LogError($"[{nameof(DefenseModuleController)}] {nameof(stealthUi)} ({stealthUi.GetType().Name}) does not implement {nameof(IDefenseModuleSettingsConsumer)} interface.");
            }
        }
    }
}
