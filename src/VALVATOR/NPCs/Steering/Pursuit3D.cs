/*
 * Chases a DetectableObject by aiming SteerForPoint at its position each frame while the NPC can
 * move. Inside arrivalDistance, steering turns off and RaiseArrived fires once; leaving that
 * radius turns steering back on.
 */
using UnityEngine;
using UnitySteer.Behaviors;

namespace VALVATOR.NPCs.Steering
{
    public class Pursuit3D : PursuitBase
    {
        [SerializeField] private float arrivalDistance = 50f;

        [Header("Component References")]
        [SerializeField] private SteerForPoint steerForPoint;

        private bool _arrived;

        protected override void UpdateSteeringForCurrentState()
        {
            steerForPoint.enabled = CanMove() && !_arrived;
        }

        internal override void FollowTarget(DetectableObject newTarget)
        {
            base.FollowTarget(newTarget);
            _arrived = false;
            UpdateSteeringForCurrentState();
        }

        // Arrival is reported once per approach; the target moving away starts a new one.
        private void Update()
        {
            if (Target == null || !CanMove())
            {
                return;
            }

            // Compares squared lengths, so no square root is needed: with the default 50, arrival
            // means sqrMagnitude ≤ 2500.
            bool arrived = (Target.Position - transform.position).sqrMagnitude <= arrivalDistance * arrivalDistance;
            if (arrived && !_arrived)
            {
                RaiseArrived();
            }
            _arrived = arrived;
            steerForPoint.TargetPoint = Target.Position;
            UpdateSteeringForCurrentState();
        }
    }
}
