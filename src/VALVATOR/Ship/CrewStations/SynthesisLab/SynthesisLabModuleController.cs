/*
 * Gives the synthesis lab UI its SynthesisLabModuleSettings, using the loaded object from
 * GetSettings or a newly built default, and keeps it in _settings.
 */
using VALVATOR.Config.CrewStations;
using UnityEngine;

namespace VALVATOR.Ship.CrewStations.SynthesisLab
{
    public class SynthesisLabModuleController : CrewStationModuleController
    {
        /// <summary>
        /// Kept as MonoBehaviour for Inspector wiring. The consumer interface is tested at run time
        /// in ApplySettings.
        /// </summary>
        [SerializeField] MonoBehaviour synthesisLabUi;

        private SynthesisLabModuleSettings _settings;

        protected override void OnSettingsLoaded()
        {
            base.OnSettingsLoaded();

            // On null, ApplySettings is skipped, the UI never receives Init and only the error is
            // logged.
            _settings = GetSettings<SynthesisLabModuleSettings>();

            if (_settings != null)
            {
                ApplySettings(_settings);
                return;
            }

            Debug.LogError($"[{nameof(SynthesisLabModuleController)}] Module '{ModuleConfig.id}' has settings flag but failed to deserialize {nameof(SynthesisLabModuleSettings)}.");
        }

        protected override void OnDefaultSettings()
        {
            base.OnDefaultSettings();

            _settings = new SynthesisLabModuleSettings();
            ApplySettings(_settings);
        }

        private void ApplySettings(SynthesisLabModuleSettings settings)
        {
            // A wrongly typed component is reported and left uninitialized, while an unassigned
            // slot produces no log.
            if (synthesisLabUi is ISynthesisLabModuleSettingsConsumer consumer)
            {
                consumer.Init(settings);
                return;
            }

            if (synthesisLabUi != null)
            {
                Debug.LogError($"[{nameof(SynthesisLabModuleController)}] {nameof(synthesisLabUi)} ({synthesisLabUi.GetType().Name}) does not implement {nameof(ISynthesisLabModuleSettingsConsumer)} interface.");
            }
        }
    }
}
