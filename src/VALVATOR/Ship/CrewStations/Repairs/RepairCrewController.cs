/*
 * Turns on crew-driven repair only while the station's module with moduleId is logged in. It sets
 * up repairCrewState after the base has validated the config and started its loop.
 */
using VALVATOR.Config;
using EditorAttributes;
using UnityEngine;

namespace VALVATOR.Ship.CrewStations.Repairs
{
    public class RepairCrewController : RepairControllerBase
    {
        [Header("Child Class Settings")]
        [SerializeField] private string moduleId = "Repairs";
        [SerializeField, ReadOnly] private bool moduleIsLoggedIn = false;

        internal override void Initialize(RepairsConfig repairsConfig)
        {
            base.Initialize(repairsConfig);
            
            repairCrewState.Initialize(settings);
        }

        protected override bool CrewStationIsLoggedIn()
        {
            // Queried on every repair tick. The copy in the read-only field shows the latest
            // answer in the Inspector.
            moduleIsLoggedIn = crewStationState.IsModuleLoggedIn(moduleId);
            return moduleIsLoggedIn;
        }
    }
}
