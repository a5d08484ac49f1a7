using VALVATOR.Config.CrewStations;
using VALVATOR.UI.Shared;

namespace VALVATOR.UI.CrewStations
{
    // The selected-target panel of the Operations and Navigation sensors screens on a crew station.
    public class CrewSensorsTargetDetailsUi : SensorsTargetDetailsUiBase, IOperationsSensorsModuleSettingsConsumer, INavigationModuleSettingsConsumer
    {
        public object Settings { get; private set; }

        public void Init(OperationsSensorsModuleSettings settings)
        {
            Settings = settings;
        }

        public void Init(NavigationModuleSettings settings)
        {
            Settings = settings;
        }
    }
}
