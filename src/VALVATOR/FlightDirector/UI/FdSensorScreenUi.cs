/*
 * Flight Director sensor screen that draws three range rings around the assigned ship. Range
 * values arrive through six deVoid signals, which are subscribed in OnEnable and removed in
 * OnDisable. A value is stored only when the signal's id is the assigned ship's. In each
 * LateUpdate, after the base update, every ring is centred on the ship's x and z and sized from
 * the stored max or current value, as its mode selects.
 */
using deVoid.Utils;
using UnityEngine;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.Ship.Shared;
using VALVATOR.UI.Shared;

namespace VALVATOR.FlightDirector.UI
{
    // The FD sensor screen: range rings around the own ship sized to the max or current sensor, weapons and comm range.
    public class FdSensorScreenUi : SensorScreenUiBase
    {
        /// <summary>
        /// Each ring picks its mode separately; all three start at Max, the enum's zero value.
        /// </summary>
        public enum RingRangeMode
        {
            Max,
            Current
        }

        [Header("Range Rings")]
        [SerializeField] private RectTransform sensorRangeRing;
        [SerializeField] private RectTransform weaponRangeRing;
        [SerializeField] private RectTransform commRangeRing;

        private RingRangeMode _sensorRingRangeMode;
        private RingRangeMode _weaponRingRangeMode;
        private RingRangeMode _commRingRangeMode;

        /// <summary>
        /// Ranges start at 0, so a ring has zero size until its first matching signal. Values sent
        /// while the component is disabled are missed.
        /// </summary>
        private float _maxSensorRange;
        private float _currentSensorRange;
        private float _maxWeaponsRange;
        private float _currentWeaponsRange;
        private float _maxCommRange;
        private float _currentCommRange;

        /// <summary>
        /// A new mode shows at the next LateUpdate; no value is requested.
        /// </summary>
        public void SetSensorRingRangeMode(RingRangeMode mode) => _sensorRingRangeMode = mode;
        public void SetWeaponRingRangeMode(RingRangeMode mode) => _weaponRingRangeMode = mode;
        public void SetCommRingRangeMode(RingRangeMode mode) => _commRingRangeMode = mode;

        /// <summary>
        /// OnDisable removes the same six handlers, which keeps subscriptions balanced across
        /// enable cycles.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            Signals.Get<MaxSensorRangeChangedSignal>().AddListener(OnMaxSensorRangeChanged);
            Signals.Get<CurrentSensorRangeChangedSignal>().AddListener(OnCurrentSensorRangeChanged);
            Signals.Get<MaxWeaponsRangeChangedSignal>().AddListener(OnMaxWeaponsRangeChanged);
            Signals.Get<CurrentWeaponsRangeChangedSignal>().AddListener(OnCurrentWeaponsRangeChanged);
            Signals.Get<MaxCommRangeChangedSignal>().AddListener(OnMaxCommRangeChanged);
            Signals.Get<CurrentCommRangeChangedSignal>().AddListener(OnCurrentCommRangeChanged);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Signals.Get<MaxSensorRangeChangedSignal>().RemoveListener(OnMaxSensorRangeChanged);
            Signals.Get<CurrentSensorRangeChangedSignal>().RemoveListener(OnCurrentSensorRangeChanged);
            Signals.Get<MaxWeaponsRangeChangedSignal>().RemoveListener(OnMaxWeaponsRangeChanged);
            Signals.Get<CurrentWeaponsRangeChangedSignal>().RemoveListener(OnCurrentWeaponsRangeChanged);
            Signals.Get<MaxCommRangeChangedSignal>().RemoveListener(OnMaxCommRangeChanged);
            Signals.Get<CurrentCommRangeChangedSignal>().RemoveListener(OnCurrentCommRangeChanged);
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();

            // With no spawned ship object, the rings sit at the origin rather than being hidden.
            var ship = sensorsBase.AssignedShipSpawnedObject;
            // World x and z become screen x and y, scaled: a ship at (10, 0, -4) with SensorScale
            // 2 puts the rings at (20, -8).
            var center = ship != null ? new Vector2(ship.transform.position.x, ship.transform.position.z) * SensorsBase.SensorScale : Vector2.zero;
            PlaceRing(sensorRangeRing, center, _sensorRingRangeMode == RingRangeMode.Max ? _maxSensorRange : _currentSensorRange);
            PlaceRing(weaponRangeRing, center, _weaponRingRangeMode == RingRangeMode.Max ? _maxWeaponsRange : _currentWeaponsRange);
            PlaceRing(commRangeRing, center, _commRingRangeMode == RingRangeMode.Max ? _maxCommRange : _currentCommRange);
        }

        private static void PlaceRing(RectTransform ring, Vector2 center, float range)
        {
            ring.anchoredPosition = center;
            // sizeDelta is a diameter, so the range is doubled: range 50 with SensorScale 2 gives
            // a 200 by 200 ring.
            ring.sizeDelta = Vector2.one * (2f * range * SensorsBase.SensorScale);
        }

        /// <summary>
        /// AssignedShip.Id is read on every signal, so the filter follows a change of ship; ranges
        /// stored for the earlier ship stay until overwritten.
        /// </summary>
        private bool IsOwnShip(int id) => id == sensorsBase.AssignedShip.Id;

        /// <summary>
        /// Handlers only store values; the rings are redrawn at the next LateUpdate.
        /// </summary>
        private void OnMaxSensorRangeChanged(int id, float value) { if (IsOwnShip(id)) _maxSensorRange = value; }
        private void OnCurrentSensorRangeChanged(int id, float value) { if (IsOwnShip(id)) _currentSensorRange = value; }
        private void OnMaxWeaponsRangeChanged(int id, float value) { if (IsOwnShip(id)) _maxWeaponsRange = value; }
        private void OnCurrentWeaponsRangeChanged(int id, float value) { if (IsOwnShip(id)) _currentWeaponsRange = value; }
        private void OnMaxCommRangeChanged(int id, float value) { if (IsOwnShip(id)) _maxCommRange = value; }
        private void OnCurrentCommRangeChanged(int id, float value) { if (IsOwnShip(id)) _currentCommRange = value; }
    }
}
