/*
 * Wanders an NPC between random points inside a sphere of radius maxDistFromCenter around the
 * position where meandering began. BeginMeander and each arrival at a point pick a fresh point and
 * hand it to SteerForPoint. SteerForPoint stays enabled only while CanMove holds.
 */
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.Setup;
using UnityEngine;
using UnitySteer.Behaviors;
using UnitySteer.Helpers;
using Random = UnityEngine.Random;

namespace VALVATOR.NPCs.Steering
{
    public class Meander3D : MeanderBase
    {
        [SerializeField] private int maxDistFromCenter = 5000;
        
        [Header("Debugging")]
        [SerializeField] private bool drawGizmos;
        
        [Header("Component References")]
        [SerializeField] private SteerForPoint steerForPoint;

        private Vector3 _targetPoint;

        private void OnEnable()
        {
            steerForPoint.OnArrival += OnArrival;
        }

        private void OnDisable()
        {
            steerForPoint.OnArrival -= OnArrival;
        }

        /// <summary>
        /// Arriving at a point immediately picks the next one, so the NPC keeps wandering.
        /// </summary>
        private void OnArrival(UnitySteer.Behaviors.Steering steering)
        {
            FindNewTarget();
        }
        
        protected override void UpdateSteeringForCurrentState()
        {
            steerForPoint.enabled = CanMove();
        }

        protected override void FindNewTarget()
        {
            // The base call records the pick time, which MeanderBase uses to abandon a point that
            // is never reached.
            base.FindNewTarget();
            
            // Example: a Center of (0,0,0) with the default radius of 5000 gives a point anywhere
            // within 5000 units, including points near the centre.
            _targetPoint = Center + Random.insideUnitSphere * maxDistFromCenter;
            steerForPoint.TargetPoint = _targetPoint;
            
            UpdateSteeringForCurrentState();
        }

        internal override void BeginMeander()
        {
            base.BeginMeander();

            FindNewTarget();
            UpdateSteeringForCurrentState();
        }

        private void OnDrawGizmosSelected()
        {
            if (!drawGizmos)
            {
                return;
            }

            Gizmos.color = Color.red;
            Gizmos.DrawSphere(_targetPoint, 5);
        }
    }
}
