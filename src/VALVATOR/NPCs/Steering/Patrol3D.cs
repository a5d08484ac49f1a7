/*
 * Steers an NPC round its patrol waypoints with SteerForPoint, going back to the first one after
 * the last. BeginPatrol starts at the first waypoint and aims at it; each arrival that
 * SteerForPoint reports advances the index and aims at the next. Steering is enabled only while
 * the NPC can move and has waypoints.
 */
using System.Collections.Generic;
using UnityEngine;
using UnitySteer.Behaviors;

namespace VALVATOR.NPCs.Steering
{
    public class Patrol3D : PatrolBase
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
            steerForPoint.enabled = CanMove() && Waypoints.Count > 0;
        }

        internal override void BeginPatrol(List<Vector3> newWaypoints)
        {
            base.BeginPatrol(newWaypoints);
            SteerToCurrentWaypoint();
        }

        private void OnArrival(UnitySteer.Behaviors.Steering steering)
        {
            // Wraps the index: with 3 waypoints, index 2 goes back to 0.
            WaypointIndex = (WaypointIndex + 1) % Waypoints.Count;
            SteerToCurrentWaypoint();
        }

        private void SteerToCurrentWaypoint()
        {
            if (Waypoints.Count > 0)
            {
                steerForPoint.TargetPoint = Waypoints[WaypointIndex];
            }
            UpdateSteeringForCurrentState();
        }
    }
}
