/*
 * One Init interface per module type, each taking only that module's settings class, so a screen
 * can implement exactly the modules it shows.
 */
namespace VALVATOR.Config.CrewStations
{
    // Screens that a module controller hands its module's settings to.
    public interface IControlCenterModuleSettingsConsumer
    {
        /// <summary>
        /// This is the only variant that also gets a station name. Nothing in the signature ensures
        /// Validate has run, so an implementation reading nested gizmos may still meet nulls.
        /// </summary>
        void Init(ControlCenterModuleSettings settings, string stationName);
    }

    public interface IDefenseModuleSettingsConsumer
    {
        void Init(DefenseModuleSettings settings);
    }

    public interface IReactorModuleSettingsConsumer
    {
        void Init(ReactorModuleSettings settings);
    }

    public interface IRepairsModuleSettingsConsumer
    {
        void Init(RepairsModuleSettings settings);
    }

    public interface ISynthesisLabModuleSettingsConsumer
    {
        void Init(SynthesisLabModuleSettings settings);
    }

    public interface IWeaponsModuleSettingsConsumer
    {
        void Init(WeaponsModuleSettings settings);
    }

    public interface IWebViewModuleSettingsConsumer
    {
        void Init(WebViewModuleSettings settings);
    }

    public interface INavigationModuleSettingsConsumer
    {
        void Init(NavigationModuleSettings settings);
    }

    public interface IOperationsSensorsModuleSettingsConsumer
    {
        void Init(OperationsSensorsModuleSettings settings);
    }
}
