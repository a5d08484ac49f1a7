using VALVATOR.Config.CrewStations;
using UnityEngine;

namespace VALVATOR.Ship.CrewStations
{
    // Base of a crew-station module screen's controller: the station screen hands it its module config.
    public class CrewStationModuleController : MonoBehaviour
    {
        public CrewStationModuleConfig ModuleConfig { get; private set; }
        public string StationName { get; private set; }

        /// <summary>
        /// The config and station name are stored before either hook runs, so overrides can read
        /// them. A null config, or one without settings, gets OnDefaultSettings.
        /// </summary>
        public void Init(CrewStationModuleConfig moduleConfig, string stationName)
        {
            ModuleConfig = moduleConfig;
            StationName = stationName;

            if (moduleConfig != null && moduleConfig.HasSettings())
            {
                OnSettingsLoaded();
            }
            else
            {
                OnDefaultSettings();
            }
        }

        /// <summary>
        /// Returns null when there is no config.
        /// </summary>
        protected T GetSettings<T>() where T : class => ModuleConfig?.GetSettings<T>();

        protected virtual void OnSettingsLoaded() { }

        protected virtual void OnDefaultSettings() { }
    }
}
