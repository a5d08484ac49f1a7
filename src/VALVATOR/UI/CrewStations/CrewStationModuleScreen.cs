using VALVATOR.Config.CrewStations;
using UnityEngine;

namespace VALVATOR.UI.CrewStations
{
    // A crew-station module panel whose settings no member reads yet (reactor, repairs, synthesis lab, weapons,
    // web view, stealth, steering, buttons, viewscreen HUD): it keeps the settings its module controller hands it.
    public class CrewStationModuleScreen : MonoBehaviour, IReactorModuleSettingsConsumer, IRepairsModuleSettingsConsumer,
        ISynthesisLabModuleSettingsConsumer, IWeaponsModuleSettingsConsumer, IWebViewModuleSettingsConsumer,
        IDefenseModuleSettingsConsumer, INavigationModuleSettingsConsumer, IOperationsSensorsModuleSettingsConsumer
    {
        /// <summary>
        /// This is typed as object because any of the eight settings types may arrive. Each Init
        /// overwrites it, so only the last settings handed over are kept, and readers must cast.
        /// </summary>
        public object Settings { get; private set; }

        public void Init(ReactorModuleSettings settings) => Settings = settings;

        public void Init(RepairsModuleSettings settings) => Settings = settings;

        public void Init(SynthesisLabModuleSettings settings) => Settings = settings;

        public void Init(WeaponsModuleSettings settings) => Settings = settings;

        public void Init(WebViewModuleSettings settings) => Settings = settings;

        public void Init(DefenseModuleSettings settings) => Settings = settings;

        public void Init(NavigationModuleSettings settings) => Settings = settings;

        public void Init(OperationsSensorsModuleSettings settings) => Settings = settings;
    }
}
