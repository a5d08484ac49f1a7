/*
 * Steers an NPC around its attack target by repeatedly picking a random point near a spot ahead of
 * the target and handing that point to SteerForPoint. AttackTarget stores the target, re-rolls the
 * pick interval and enables both steering behaviours when CanMove allows. Update then picks a new
 * point each time the current interval has elapsed since the last pick. The interval is re-rolled
 * between the two serialized bounds at Start, on each new target and on each pick, so the course
 * changes at irregular times.
 */
using System;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.Setup;
using UnityEngine;
using UnitySteer;
using UnitySteer.Behaviors;
using UnitySteer.Helpers;
using Random = UnityEngine.Random;

namespace VALVATOR.NPCs.Steering
{
    public class CombatMotion3D : CombatMotionBase
    {
        [Header("Parameters")]
        [SerializeField] private float minUpdateInterval = 1f;
        [SerializeField] private float maxUpdateInterval = 3f;
        /// <summary>
        /// Distance along the target's forward axis at which the centre of the random pick sphere
        /// sits.
        /// </summary>
        [SerializeField] private float offsetFromTarget = 400;
        /// <summary>
        /// Radius of the sphere around that centre from which each point is drawn.
        /// </summary>
        [SerializeField] private float randomPointRadius = 200;

        [Header("Debugging")]
        [SerializeField] private bool drawGizmos;
        
        [Header("Component References")]
        [SerializeField] private SteerForForward steerForForward;
        [SerializeField] private SteerForPoint steerForPoint;
        
        /// <summary>
        /// Start replaces this value with a random one before the first Update.
        /// </summary>
        private float _updateInterval = 2;
        /// <summary>
        /// Starts at 0, so the first pick happens once Time.time passes the first interval.
        /// </summary>
        private float _lastUpdateTime;
        private DetectableObject _target;
        private Vector3 _targetPointCenter;
        private Vector3 _targetPoint;

        protected override void UpdateSteeringForCurrentState()
        {
            steerForForward.enabled = CanMove();
            steerForPoint.enabled = CanMove();
        }

        internal override void AttackTarget(DetectableObject newTarget)
        {
            base.AttackTarget(newTarget);
            _target = newTarget;
            PickNewUpdateInterval();
            UpdateSteeringForCurrentState();
        }

        internal override DetectableObject GetAttackTarget()
        {
            return _target;
        }

        private void Start()
        {
            PickNewUpdateInterval();
        }

        private void Update()
        {
            // With no target or movement blocked, no new points are picked and the last point
            // stays on SteerForPoint.
            if (_target == null || !CanMove())
            {
                return;
            }
            
            if (Time.time > _lastUpdateTime + _updateInterval)
            {
                _lastUpdateTime = Time.time;
                PickNewUpdateInterval();

                // Example: a target at the origin facing +Z with an offset of 400 gives a centre
                // at (0,0,400), and the point then lands within 200 units of it.
                _targetPointCenter = _target.Position + GetTargetForward() * offsetFromTarget;
                _targetPoint = _targetPointCenter + Random.insideUnitSphere * randomPointRadius;
                steerForPoint.TargetPoint = _targetPoint;
                // Only reached while CanMove is true, so forcing the behaviour on here agrees with
                // UpdateSteeringForCurrentState.
                steerForPoint.enabled = true;
            }
        }

        private Vector3 GetTargetForward()
        {
            return _target.transform.forward;
        }

        private void PickNewUpdateInterval()
        {
            _updateInterval = Random.Range(minUpdateInterval, maxUpdateInterval);
        }

        private void OnDrawGizmos()
        {
            if (!drawGizmos)
            {
                return;
            }

            Gizmos.color = Color.cyan;
            Gizmos.DrawSphere(_targetPointCenter, 10);

            Gizmos.color = Color.yellow;
            Gizmos.DrawSphere(_targetPoint, 10);
        }
    }
}
