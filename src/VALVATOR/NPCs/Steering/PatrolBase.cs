/*
 * Stores the waypoints and the current index for subclasses; BeginPatrol activates the object,
 * turns a null list into an empty one and restarts at index 0.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VALVATOR.NPCs.Steering
{
    // Goes round a list of waypoints.
    public class PatrolBase : MotionControlBase
    {
        protected List<Vector3> Waypoints = new();
        protected int WaypointIndex;

        internal virtual void BeginPatrol(List<Vector3> newWaypoints)
        {
            gameObject.SetActive(true);
            Waypoints = newWaypoints ?? new List<Vector3>();
            WaypointIndex = 0;
            Active = true;
        }
    }
}
