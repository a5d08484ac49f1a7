/*
 * One crew station of a ship: name, a no-controls switch, starting health (100 unless set),
 * default overlay, three image paths and its module configs.
 */
using System;
using System.Collections.Generic;

namespace VALVATOR.Config.CrewStations
{
    [Serializable]
    public class CrewStationConfig
    {
        public string name;
        public bool noStationControls;
        public float defaultHealth = 100f;
        public string defaultOverlay;
        public string headerImagePath;
        public string loginImagePath;
        public string stationSelectionImagePath;
        public List<CrewStationModuleConfig> modules = new();
    }
}
