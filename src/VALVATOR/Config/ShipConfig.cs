using System;
using System.Collections.Generic;
using VALVATOR.Config.CrewStations;

namespace VALVATOR.Config
{
    // A ship config of the content pack (Ships/<id>.json): one section for each state's Initialize.
    [Serializable]
    public class ShipConfig
    {
        public string name;
        public List<CrewStationConfig> crewStations = new List<CrewStationConfig>();
        /// <summary>
        /// Unlike crewStations, these sections have no initializer and stay null when the JSON
        /// omits them.
        /// </summary>
        public ControlCenterConfig controlCenter;
        public InventoryConfig inventory;
        public SystemsConfig systems;
        public PowerConfig power;
        public RepairsConfig repairs;
        public ShipWeaponSystemConfig weapons;
    }
}
