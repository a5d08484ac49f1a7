/*
 * Plain serializable record of one crew station's status, images and module configs; it holds data
 * and has no behavior.
 */
using System;
using System.Collections.Generic;
using VALVATOR.Config.CrewStations;
using UnityEngine;

namespace VALVATOR.Ship.CrewStations
{
    // Local view of one crew station, kept in step with CrewStationState's sync collections.
    [Serializable]
    public class CrewStationDetails
    {
        public string name;
        public bool connected;
        public bool loggedIn;
        public float health;
        public string overlay;
        public int connectionId = -1;
        public string headerImagePath;
        public string loginImagePath;
        public string stationSelectionImagePath;
        public bool noStationControls;
        public Sprite stationSelectionSprite;
        /// <summary>
        /// Created empty, so readers can iterate it before any modules are assigned.
        /// </summary>
        public List<CrewStationModuleConfig> modules = new();
    }
}
