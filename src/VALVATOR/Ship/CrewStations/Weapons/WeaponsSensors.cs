/*
 * Extends the sensor view with a weapons range. Each frame, after the base late update, the
 * primary selection is dropped once it lies farther from the assigned ship than
 * CurrentWeaponsRange. Both range values change through signals that carry a target object id, and
 * only messages for the assigned ship's id are applied. Listeners are added in Awake and removed
 * in OnDestroy.
 */
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.NPCs.Spawning;
using VALVATOR.Ship.Shared;
using deVoid.Utils;
using UnityEngine;

namespace VALVATOR.Ship.CrewStations.Weapons
{
    public class WeaponsSensors : SensorsBase
    {
        [Header("Child Class Settings")]
        [SerializeField] private float maxWeaponsRange = 3000f;
        [SerializeField] private float currentWeaponsRange = 3000f;

        public float MaxWeaponsRange => maxWeaponsRange;

        /// <summary>
        /// Clamped on read: with a max of 3000, a current value of 3500 reads as 3000 and -10 reads
        /// as 0.
        /// </summary>
        public float CurrentWeaponsRange => Mathf.Clamp(currentWeaponsRange, 0f, maxWeaponsRange);

        protected override void Awake()
        {
            base.Awake();
            Signals.Get<CurrentWeaponsRangeChangedSignal>().AddListener(CurrentWeaponsRangeChanged);
            Signals.Get<MaxWeaponsRangeChangedSignal>().AddListener(MaxWeaponsRangeChanged);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Signals.Get<CurrentWeaponsRangeChangedSignal>().RemoveListener(CurrentWeaponsRangeChanged);
            Signals.Get<MaxWeaponsRangeChangedSignal>().RemoveListener(MaxWeaponsRangeChanged);
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();
            // Runs after the base late update, so the range check sees this frame's selection.
            ReleaseSelectionIfOutOfRange();
        }

        protected override void OnCharacterClicked(int id, BlipType blipType)
        {
            if (id != assignedShip.Id) // prevent clicking on the ship itself and missing the nav data for it
            {
                base.OnCharacterClicked(id, blipType);
            }
        }

        private void ReleaseSelectionIfOutOfRange()
        {
            var primarySelectedObject = GetPrimarySelectedObject();
            // Without a selection, its transform or the ship's own spawned object, range cannot be
            // measured, so the selection stays.
            if (primarySelectedObject == null || primarySelectedObject.transform == null || AssignedShipSpawnedObject == null)
            {
                return;
            }

            if (!IsWithinWeaponsRange(primarySelectedObject))
            {
                SelectCharacter(null);
            }
        }

        /// <summary>
        /// Compares squared lengths to avoid a square root. A range of 3000 gives 9,000,000, so a
        /// target 2,500 away (6,250,000) is in range, and the boundary counts as inside. other must
        /// not be null.
        /// </summary>
        public bool IsWithinWeaponsRange(SpawnedObject other)
        {
            if (AssignedShipSpawnedObject == null)
            {
                return false;
            }

            var shipPosition = AssignedShipSpawnedObject.transform.position;
            var squaredDistance = (other.transform.position - shipPosition).sqrMagnitude;
            var squaredRange = CurrentWeaponsRange * CurrentWeaponsRange;
            return squaredDistance <= squaredRange;
        }

        private void CurrentWeaponsRangeChanged(int targetObjectId, float value)
        {
            // Signals for other ships are ignored. The value is stored unclamped and limited only
            // when CurrentWeaponsRange is read.
            if (assignedShip.Id != targetObjectId)
            {
                return;
            }

            currentWeaponsRange = value;
        }

        private void MaxWeaponsRangeChanged(int targetObjectId, float value)
        {
            // A lower max takes effect at once through the clamp in CurrentWeaponsRange, even
            // though currentWeaponsRange itself is unchanged.
            if (assignedShip.Id != targetObjectId)
            {
                return;
            }

            maxWeaponsRange = value;
        }
    }
}
