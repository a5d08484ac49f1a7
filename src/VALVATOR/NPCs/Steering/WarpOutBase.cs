/*
 * Stores the vehicle and the dynamic id to despawn later, activates the GameObject and marks the
 * control active; WarpOut3D builds on this.
 */
using UnitySteer.Behaviors;

namespace VALVATOR.NPCs.Steering
{
    // Leaves the stage at warp speed.
    public class WarpOutBase : MotionControlBase
    {
        protected AutonomousVehicle Vehicle;
        protected int SpawnedObjectId;

        internal virtual void WarpOut(AutonomousVehicle vehicle, int spawnedObjectId)
        {
            gameObject.SetActive(true);
            Vehicle = vehicle;
            SpawnedObjectId = spawnedObjectId;
            Active = true;
        }
    }
}
