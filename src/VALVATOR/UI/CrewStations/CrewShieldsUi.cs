using VALVATOR.Config.CrewStations;
using VALVATOR.UI.Shared;

namespace VALVATOR.UI.CrewStations
{
    // The Defense module's shields panel on a crew station.
    public class CrewShieldsUi : ShieldsUiBase, IDefenseModuleSettingsConsumer
    {
        public DefenseModuleSettings Settings { get; private set; }

        /// <summary>
        /// This keeps the settings its module controller hands over; nothing in this class reads
        /// them.
        /// </summary>
        public void Init(DefenseModuleSettings settings)
        {
            Settings = settings;
        }
    }
}
