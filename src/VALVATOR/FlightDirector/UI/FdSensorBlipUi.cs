using UnityEngine;
using VALVATOR.UI.Shared;

namespace VALVATOR.FlightDirector.UI
{
    // The FD sensor screen's blip: shows the object's own sprite and name once the assigned ship has identified it.
    public class FdSensorBlipUi : SensorBlipUiBase
    {
        [SerializeField] private FdSensors fdSensors;

        protected override bool ShouldShowIdentifiedSprite()
        {
            if (SpawnedObject == null || SpawnedObject.CharacterState == null ||
                SpawnedObject.CharacterState.IdentifiedBy == null)
            {
                return false;
            }

            // The assigned ship shows its own sprite without needing its id in IdentifiedBy; every
            // other object needs that id listed.
            if (SpawnedObject.Id == fdSensors.AssignedShip.Id) return true;
            return SpawnedObject.CharacterState.IdentifiedBy.Contains(fdSensors.AssignedShip.Id);
        }
    }
}
