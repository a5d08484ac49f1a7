/*
 * Serializable record of one repair crew, holding its id, target system id and status. The record
 * changes only through its setter methods.
 */
using System;
using UnityEngine;

namespace VALVATOR.Ship.CrewStations.Repairs
{
    [Serializable]
    public class RepairCrew
    {
        [SerializeField] private string crewId;
        [SerializeField] private string targetSystem;
        [SerializeField] private RepairCrewStatus status;
        
        public string CrewId => crewId; // for logic
        public string TargetSystem => targetSystem; // for logic
        public RepairCrewStatus Status => status;

        public void SetTargetSystem(string systemId)
        {
            targetSystem = systemId;
        }

        public void SetStatus(RepairCrewStatus value)
        {
            status = value;
        }

        /// <summary>
        /// An empty string, not null, marks no target; HasTargetSystem treats both as unassigned.
        /// </summary>
        public void ClearAssignment()
        {
            targetSystem = string.Empty;
            status = RepairCrewStatus.Idle;
        }

        public bool HasTargetSystem()
        {
            return !string.IsNullOrEmpty(targetSystem);
        }

        public bool IsAssignedToSystem(string systemId)
        {
            // Plain string equality, so null and empty count as different targets here.
            return targetSystem == systemId;
        }
    }
}
