/*
 * Drives the NPC straight ahead at warp speed with SteerForForward, then removes it. WarpOut
 * raises the vehicle's max speed and force to warpSpeed and resets the timer. Update adds frame
 * time only while the NPC can move. Once secondsUntilDespawn is reached, it dispatches a single
 * despawn-by-dynamic-id command, which CharacterSpawner handles.
 */
using deVoid.Utils;
using UnityEngine;
using UnitySteer.Behaviors;
using VALVATOR.CoreTypes.Messaging;

namespace VALVATOR.NPCs.Steering
{
    public class WarpOut3D : WarpOutBase
    {
        [SerializeField] private float warpSpeed = 100000f;
        [SerializeField] private float secondsUntilDespawn = 2f;

        [Header("Component References")]
        [SerializeField] private SteerForForward steerForForward;

        private float _warpTime;
        /// <summary>
        /// Ensures the command is sent once per warp, although the object lives on until it is
        /// destroyed.
        /// </summary>
        private bool _despawnRequested;

        protected override void UpdateSteeringForCurrentState()
        {
            steerForForward.enabled = CanMove();
        }

        internal override void WarpOut(AutonomousVehicle vehicle, int spawnedObjectId)
        {
            base.WarpOut(vehicle, spawnedObjectId);
            vehicle.MaxSpeed = warpSpeed;
            vehicle.MaxForce = warpSpeed;
            _warpTime = 0f;
            _despawnRequested = false;
            UpdateSteeringForCurrentState();
        }

        // Counts warp time only while the NPC can move, then leaves the stage.
        private void Update()
        {
            if (!CanMove() || _despawnRequested)
            {
                return;
            }

            _warpTime += Time.deltaTime;
            if (_warpTime >= secondsUntilDespawn)
            {
                _despawnRequested = true;
                Signals.Get<DespawnCharacterByDynamicIdCommandSignal>().Dispatch(SpawnedObjectId);
            }
        }
    }
}
