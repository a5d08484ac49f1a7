/*
 * Drives an NPC to a single point with SteerForPoint and reports each arrival back to NpcMotion.
 * The arrival handler is attached only while this component is enabled.
 */
using UnitySteer.Behaviors;
using UnityEngine;

namespace VALVATOR.NPCs.Steering
{
    public class GoToPoint3D : GoToPointBase
    {
        [Header("Component References")]
        [SerializeField] private SteerForPoint steerForPoint;

        private void OnEnable()
        {
            steerForPoint.OnArrival += OnArrival;
        }

        private void OnDisable()
        {
            steerForPoint.OnArrival -= OnArrival;
        }
        
        protected override void UpdateSteeringForCurrentState()
        {
            steerForPoint.enabled = CanMove();
        }

        internal override void GoToPoint(Vector3 newPoint)
        {
            base.GoToPoint(newPoint);

            steerForPoint.TargetPoint = newPoint;
            // Runs after the point is set, so steering turns on only when CanMove allows and it
            // already heads for the new point.
            UpdateSteeringForCurrentState();
        }

        private void OnArrival(UnitySteer.Behaviors.Steering steering)
        {
            npcMotion.OnArrivedAtDestination();
        }
    }
}
