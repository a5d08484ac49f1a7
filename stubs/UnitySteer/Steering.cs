// Stand-in for UnitySteer's steering behaviours (UnitySteer.Behaviors): Steering, SteerForPoint and SteerForForward.
// An enabled behaviour on an active object adds the velocity it asks for to its vehicle's steering.
using System;
using UnityEngine;

namespace UnitySteer.Behaviors
{
    public abstract class Steering : MonoBehaviour
    {
        /// <summary>The velocity (units per second, at most maxSpeed) this behaviour asks of the vehicle moving body.</summary>
        internal abstract Vector3 DesiredVelocity(Transform body, float maxSpeed, float deltaTime);
    }

    /// <summary>Steers to a point and reports the arrival there once.</summary>
    public class SteerForPoint : Steering
    {
        [SerializeField] private float arrivalRadius = 1f;

        private Vector3 _targetPoint;
        private bool _seeking;

        public Action<Steering> OnArrival;

        /// <summary>Setting a point starts a new approach, whose arrival is reported once.</summary>
        public Vector3 TargetPoint
        {
            get => _targetPoint;
            set
            {
                _targetPoint = value;
                _seeking = true;
            }
        }

        internal override Vector3 DesiredVelocity(Transform body, float maxSpeed, float deltaTime)
        {
            if (!_seeking)
            {
                return Vector3.zero;
            }
            var offset = _targetPoint - body.position;
            float distance = offset.magnitude;
            if (distance <= arrivalRadius)
            {
                _seeking = false;
                OnArrival?.Invoke(this);
                return Vector3.zero;
            }
            // No faster than reaches the point within this frame, so the vehicle does not overshoot it.
            return offset / distance * Mathf.Min(maxSpeed, distance / deltaTime);
        }
    }

    /// <summary>Keeps the vehicle moving the way it faces.</summary>
    public class SteerForForward : Steering
    {
        internal override Vector3 DesiredVelocity(Transform body, float maxSpeed, float deltaTime) => body.forward * maxSpeed;
    }
}
