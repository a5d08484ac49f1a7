/*
 * Hands one WeaponsModuleSettings object to both the ammo UI and the fire button UI. The object
 * comes from GetSettings when settings load, or from a new default instance, and is kept in
 * _settings.
 */
using VALVATOR.Config.CrewStations;
using UnityEngine;

namespace VALVATOR.Ship.CrewStations.Weapons
{
    public class WeaponsModuleController : CrewStationModuleController
    {
        /// <summary>
        /// Both UI slots are plain MonoBehaviour for Inspector wiring. ApplySettings tests each one
        /// for IWeaponsModuleSettingsConsumer separately.
        /// </summary>
        [SerializeField] MonoBehaviour ammoUi;
        [SerializeField] MonoBehaviour fireButtonUi;

        private WeaponsModuleSettings _settings;

        protected override void OnSettingsLoaded()
        {
            base.OnSettingsLoaded();

            // A failed lookup leaves both UIs uninitialized and only logs the error.
            _settings = GetSettings<WeaponsModuleSettings>();
            if (_settings != null)
            {
                ApplySettings(_settings);
                return;
            }

            Debug.LogError($"[{nameof(WeaponsModuleController)}] Module '{ModuleConfig.id}' has settings flag but failed to deserialize {nameof(WeaponsModuleSettings)}.");
        }

        protected override void OnDefaultSettings()
        {
            base.OnDefaultSettings();

            _settings = new WeaponsModuleSettings();
            ApplySettings(_settings);
        }

        private void ApplySettings(WeaponsModuleSettings settings)
        {
            // The ammo branch never returns, so the fire button is still initialized when the ammo
            // slot is empty or of the wrong type.
            if (ammoUi is IWeaponsModuleSettingsConsumer ammoConsumer)
            {
                ammoConsumer.Init(settings);
            }
            else if (ammoUi != null)
            {
                Debug.LogError($"[{nameof(WeaponsModuleController)}] {nameof(ammoUi)} ({ammoUi.GetType().Name}) does not implement {nameof(IWeaponsModuleSettingsConsumer)} interface.");
            }

            if (fireButtonUi is IWeaponsModuleSettingsConsumer fireButtonConsumer)
            {
                fireButtonConsumer.Init(settings);
                return;
            }

            if (fireButtonUi != null)
            {
                Debug.LogError($"[{nameof(WeaponsModuleController)}] {nameof(fireButtonUi)} ({fireButtonUi.GetType().Name}) does not implement {nameof(IWeaponsModuleSettingsConsumer)} interface.");
            }
        }
    }
}
