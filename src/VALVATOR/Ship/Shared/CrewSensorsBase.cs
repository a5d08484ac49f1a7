/*
 * Adds a sensor range for the assigned ship to SensorsBase and drops the primary selection in
 * LateUpdate once that object lies beyond it. Range values arrive through global signals and apply
 * only when they name this ship's id. Each override calls the base method first.
 */
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.NPCs;
using deVoid.Utils;
using EditorAttributes;
using UnityEngine;
using VALVATOR.NPCs.Spawning;

namespace VALVATOR.Ship.Shared
{
    public class CrewSensorsBase : SensorsBase
    {
        [Header("Child Class Settings")]
        [SerializeField]
        private float maxSensorRange = 3000f;

        /// <summary>
        /// May exceed maxSensorRange; CurrentSensorRange clamps it on read.
        /// </summary>
        [SerializeField]
        private float currentSensorRange = 3000f;

        public float MaxSensorRange => maxSensorRange;
        public float CurrentSensorRange => Mathf.Clamp(currentSensorRange, 0, maxSensorRange);

        protected override void Awake()
        {
            base.Awake();

            Signals.Get<CurrentSensorRangeChangedSignal>().AddListener(CurrentSensorRangeChanged);
            Signals.Get<MaxSensorRangeChangedSignal>().AddListener(MaxSensorRangeChanged);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Signals.Get<CurrentSensorRangeChangedSignal>().RemoveListener(CurrentSensorRangeChanged);
            Signals.Get<MaxSensorRangeChangedSignal>().RemoveListener(MaxSensorRangeChanged);
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();
            ReleaseSelectionIfOutOfRange();
        }

        private void ReleaseSelectionIfOutOfRange()
        {
            var selectedObject = GetPrimarySelectedObject();
            // Nothing is released while the ship's own object is unresolved, since range cannot be
            // measured.
            if (selectedObject == null || selectedObject.transform == null || AssignedShipSpawnedObject == null) { return; }

            if (!IsWithinSensorRange(selectedObject))
            {
                SelectCharacter(null);
            }
        }

        /// <summary>
        /// Squared distance against squared effective range; CurrentSensorRange 2000 and
        /// Detectability 0.25 gives 500, so a target 400 away is in range (160,000 &lt;= 250,000).
        /// </summary>
        public bool IsWithinSensorRange(SpawnedObject other)
        {
            if (AssignedShipSpawnedObject == null) { return false; }

            Vector3 shipPosition = AssignedShipSpawnedObject.transform.position;
            float sqrDistance = (other.transform.position - shipPosition).sqrMagnitude;
            float effectiveRange = CurrentSensorRange * other.CharacterState.Detectability;
            float rangeSqr = effectiveRange * effectiveRange;
            return sqrDistance <= rangeSqr;
        }

        /// <summary>
        /// Sensor range signals for other ids are ignored.
        /// </summary>
        private void CurrentSensorRangeChanged(int targetObjectId, float value)
        {
            if (assignedShip.Id != targetObjectId) { return; }

            currentSensorRange = value;
        }

        private void MaxSensorRangeChanged(int targetObjectId, float value)
        {
            if (assignedShip.Id != targetObjectId) { return; }

            maxSensorRange = value;
        }
    }
}
