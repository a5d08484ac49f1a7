/*
 * Links the sensors dashboard to the assigned ship for three ranges: sensors, weapons and
 * communications. User edits to the max-range sliders and to the viewscreen highlight toggle
 * become cues. Signals from the ship are filtered by ship id and update those widgets without
 * sending cues back. Each Max/Current toggle pair chooses how its range ring is drawn on the
 * sensor screen and stores the choice in PlayerPrefs, which OnConfigLoaded reads back. A shared
 * pause flag tells updates the code makes itself apart from the user's.
 */
using deVoid.Utils;
using VALVATOR.CoreTypes;
using VALVATOR.Scripting;
using VALVATOR.Scripting.Cues;
using VALVATOR.UI;
using Template.Scripts.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace VALVATOR.FlightDirector.UI.Dashboard
{
    public class FdSensorsUi : MonoBehaviour
    {
        [SerializeField]
        private AssignedShip assignedShip;

        [SerializeField]
        private FdSensorScreenUi sensorScreenUi;

        [SerializeField]
        private FdConfigLoader fdConfigLoader;

        [SerializeField]
        [Header("Sensors")]
        private SliderEntryWidget sensorMaxRangeWidget;

        [SerializeField]
        private Toggle sensorMaxRangeToggle;

        [SerializeField]
        private Toggle sensorCurrentRangeToggle;

        [SerializeField]
        private Toggle highlightOnViewscreenToggle;

        [SerializeField]
        [Header("Weapons")]
        private SliderEntryWidget weaponMaxRangeWidget;

        [SerializeField]
        private Toggle weaponMaxRangeToggle;

        [SerializeField]
        private Toggle weaponCurrentRangeToggle;

        [SerializeField]
        [Header("Communications")]
        private SliderEntryWidget commMaxRangeWidget;

        [SerializeField]
        private Toggle commMaxRangeToggle;

        [SerializeField]
        private Toggle commCurrentRangeToggle;

        /// <summary>
        /// Latest highlight state reported for the assigned ship; written only in
        /// OnHighlightTargetChanged.
        /// </summary>
        private bool _highlightTargetOnViewscreen;

        // Checked if we need to ignore anything coming back from the ship that was initiated by the sensors UI:
        private bool _pauseUiNotificationCueExecution;

        /// <summary>
        /// Values stored under the three ring-mode PlayerPrefs keys. MaxString is also the default
        /// when a key is missing.
        /// </summary>
        private const string CurrentString = "Current";
        private const string MaxString = "Max";

        /// <summary>
        /// Every subscription made here has a matching removal in OnDestroy, so add or drop them in
        /// pairs.
        /// </summary>
        private void Awake()
        {
            fdConfigLoader.OnConfigLoaded += OnConfigLoaded;
            sensorMaxRangeWidget.OnValueChanged += OnSensorMaxRangeWidgetValueChanged;
            weaponMaxRangeWidget.OnValueChanged += OnWeaponsMaxRangeWidgetValueChanged;
            commMaxRangeWidget.OnValueChanged += OnCommMaxRangeWidgetValueChanged;
            sensorMaxRangeToggle.onValueChanged.AddListener(OnSensorMaxRangeToggle);
            sensorCurrentRangeToggle.onValueChanged.AddListener(OnSensorCurrentRangeToggle);
            weaponMaxRangeToggle.onValueChanged.AddListener(OnWeaponMaxRangeToggle);
            weaponCurrentRangeToggle.onValueChanged.AddListener(OnWeaponCurrentRangeToggle);
            commMaxRangeToggle.onValueChanged.AddListener(OnCommMaxRangeToggle);
            commCurrentRangeToggle.onValueChanged.AddListener(OnCommCurrentRangeToggle);
            highlightOnViewscreenToggle.onValueChanged.AddListener(OnHighlightTargetSwitch);
            Signals.Get<CoreTypes.Messaging.HighlightSensorsTargetOnViewscreenChangedSignal>().AddListener(OnHighlightTargetChanged);
            Signals.Get<CoreTypes.Messaging.MaxSensorRangeChangedSignal>().AddListener(OnMaxSensorRangeChanged);
            Signals.Get<CoreTypes.Messaging.MaxWeaponsRangeChangedSignal>().AddListener(OnMaxWeaponsRangeChanged);
            Signals.Get<CoreTypes.Messaging.MaxCommRangeChangedSignal>().AddListener(OnMaxCommRangeChanged);
        }

        private void OnDestroy()
        {
            fdConfigLoader.OnConfigLoaded -= OnConfigLoaded;
            sensorMaxRangeWidget.OnValueChanged -= OnSensorMaxRangeWidgetValueChanged;
            weaponMaxRangeWidget.OnValueChanged -= OnWeaponsMaxRangeWidgetValueChanged;
            commMaxRangeWidget.OnValueChanged -= OnCommMaxRangeWidgetValueChanged;
            sensorMaxRangeToggle.onValueChanged.RemoveListener(OnSensorMaxRangeToggle);
            sensorCurrentRangeToggle.onValueChanged.RemoveListener(OnSensorCurrentRangeToggle);
            weaponMaxRangeToggle.onValueChanged.RemoveListener(OnWeaponMaxRangeToggle);
            weaponCurrentRangeToggle.onValueChanged.RemoveListener(OnWeaponCurrentRangeToggle);
            commMaxRangeToggle.onValueChanged.RemoveListener(OnCommMaxRangeToggle);
            commCurrentRangeToggle.onValueChanged.RemoveListener(OnCommCurrentRangeToggle);
            highlightOnViewscreenToggle.onValueChanged.RemoveListener(OnHighlightTargetSwitch);
            Signals.Get<CoreTypes.Messaging.HighlightSensorsTargetOnViewscreenChangedSignal>().RemoveListener(OnHighlightTargetChanged);
            Signals.Get<CoreTypes.Messaging.MaxSensorRangeChangedSignal>().RemoveListener(OnMaxSensorRangeChanged);
            Signals.Get<CoreTypes.Messaging.MaxWeaponsRangeChangedSignal>().RemoveListener(OnMaxWeaponsRangeChanged);
            Signals.Get<CoreTypes.Messaging.MaxCommRangeChangedSignal>().RemoveListener(OnMaxCommRangeChanged);
        }

        private void OnConfigLoaded()
        {
            // Only a stored value of Current, in any letter case, changes anything. It switches
            // the Current toggle on, which raises its value-changed event, so the handler below
            // re-saves the mode and applies it to the sensor screen. A missing key reads as Max,
            // and Max or any other value leaves the toggles untouched.
            if (PlayerPrefs.GetString("Sensor Range Ring Mode", MaxString).Equals(CurrentString, System.StringComparison.OrdinalIgnoreCase))
            {
                sensorCurrentRangeToggle.isOn = true;
            }
            if (PlayerPrefs.GetString("Weapons Range Ring Mode", MaxString).Equals(CurrentString, System.StringComparison.OrdinalIgnoreCase))
            {
                weaponCurrentRangeToggle.isOn = true;
            }
            if (PlayerPrefs.GetString("Comm Range Ring Mode", MaxString).Equals(CurrentString, System.StringComparison.OrdinalIgnoreCase))
            {
                commCurrentRangeToggle.isOn = true;
            }
        }

        private void OnSensorMaxRangeToggle(bool isOn)
        {
            // Only the switch-on event acts; an off event changes neither PlayerPrefs nor the ring
            // mode.
            if (!isOn)
            {
                return;
            }

            // OnConfigLoaded compares this stored string against CurrentString on the next load.
            PlayerPrefs.SetString("Sensor Range Ring Mode", MaxString);
            sensorScreenUi.SetSensorRingRangeMode(FdSensorScreenUi.RingRangeMode.Max);
        }

        private void OnSensorCurrentRangeToggle(bool isOn)
        {
            if (!isOn)
            {
                return;
            }
            PlayerPrefs.SetString("Sensor Range Ring Mode", CurrentString);
            sensorScreenUi.SetSensorRingRangeMode(FdSensorScreenUi.RingRangeMode.Current);
        }

        /// <summary>
        /// Same pattern as the sensor pair, applied to the weapons ring under its own PlayerPrefs
        /// key.
        /// </summary>
        private void OnWeaponMaxRangeToggle(bool isOn)
        {
            if (!isOn)
            {
                return;
            }
            PlayerPrefs.SetString("Weapons Range Ring Mode", MaxString);
            sensorScreenUi.SetWeaponRingRangeMode(FdSensorScreenUi.RingRangeMode.Max);
        }

        private void OnWeaponCurrentRangeToggle(bool isOn)
        {
            if (!isOn)
            {
                return;
            }
            PlayerPrefs.SetString("Weapons Range Ring Mode", CurrentString);
            sensorScreenUi.SetWeaponRingRangeMode(FdSensorScreenUi.RingRangeMode.Current);
        }

        /// <summary>
        /// Same pattern again, for the communications ring and its key.
        /// </summary>
        private void OnCommMaxRangeToggle(bool isOn)
        {
            if (!isOn)
            {
                return;
            }
            PlayerPrefs.SetString("Comm Range Ring Mode", MaxString);
            sensorScreenUi.SetCommRingRangeMode(FdSensorScreenUi.RingRangeMode.Max);
        }

        private void OnCommCurrentRangeToggle(bool isOn)
        {
            if (!isOn)
            {
                return;
            }
            PlayerPrefs.SetString("Comm Range Ring Mode", CurrentString);
            sensorScreenUi.SetCommRingRangeMode(FdSensorScreenUi.RingRangeMode.Current);
        }

        private void OnHighlightTargetSwitch(bool isOn)
        {
            // The flag is raised only for the duration of the cue call. A highlight signal
            // arriving during that call is ignored by OnHighlightTargetChanged, so the toggle is
            // not set back.
            _pauseUiNotificationCueExecution = true;
            Cue.CreateAndExecute("Sensors.HighlightSensorTargetOnViewscreen", new ValueObject<bool>(isOn), assignedShip.Id);
            _pauseUiNotificationCueExecution = false;
        }

        private void OnHighlightTargetChanged(int targetObjectId, bool newValue)
        {
            // Each signal carries the id of the ship it concerns, and signals for any other ship
            // are dropped.
            if (targetObjectId != assignedShip.Id)
            {
                return;
            }

            // We ignore all the UI notifications on CUE executions initiated by the UI itself.
            if (_pauseUiNotificationCueExecution)
            {
                return;
            }

            _highlightTargetOnViewscreen = newValue;
            // Moves the toggle without firing OnHighlightTargetSwitch, so no cue goes back to the
            // ship.
            highlightOnViewscreenToggle.SetIsOnWithoutNotify(_highlightTargetOnViewscreen);
        }

        private void OnMaxSensorRangeChanged(int targetObjectId, float newValue)
        {
            if (targetObjectId != assignedShip.Id)
            {
                return;
            }

            // If the widget raises OnValueChanged during this programmatic set, the flag makes
            // OnSensorMaxRangeWidgetValueChanged return early, so the ship's value is not sent
            // back as a new cue.
            _pauseUiNotificationCueExecution = true;
            sensorMaxRangeWidget.SetValueWithoutNotify(newValue);
            _pauseUiNotificationCueExecution = false;
        }

        private void OnSensorMaxRangeWidgetValueChanged(float value)
        {
            // We ignore all the UI notifications on CUE executions initiated by the UI itself.
            if (_pauseUiNotificationCueExecution)
            {
                return;
            }

            // Sends the user's slider value, unchanged, to the assigned ship.
            Cue.CreateAndExecute("Sensors.SetMaxSensorRange", new ValueObject<float>(value), assignedShip.Id);
        }

        private void OnMaxWeaponsRangeChanged(int targetObjectId, float newValue)
        {
            // Same ship filter as the other signal handlers.
            if (targetObjectId != assignedShip.Id)
            {
                return;
            }

            // Same guard as for the sensor range, here keeping the weapons widget handler from
            // sending a cue.
            _pauseUiNotificationCueExecution = true;
            weaponMaxRangeWidget.SetValueWithoutNotify(newValue);
            _pauseUiNotificationCueExecution = false;
        }

        private void OnWeaponsMaxRangeWidgetValueChanged(float value)
        {
            // We ignore all the UI notifications on CUE executions initiated by the UI itself.
            if (_pauseUiNotificationCueExecution)
            {
                return;
            }

            // Sends the user's weapons range value unchanged to the assigned ship.
            Cue.CreateAndExecute("Weapons.SetMaxWeaponsRange", new ValueObject<float>(value), assignedShip.Id);
        }

        private void OnMaxCommRangeChanged(int targetObjectId, float newValue)
        {
            // Same ship filter as the other signal handlers.
            if (targetObjectId != assignedShip.Id)
            {
                return;
            }

            // Same guard, here for the communications widget.
            _pauseUiNotificationCueExecution = true;
            commMaxRangeWidget.SetValueWithoutNotify(newValue);
            _pauseUiNotificationCueExecution = false;
        }

        private void OnCommMaxRangeWidgetValueChanged(float value)
        {
            // We ignore all the UI notifications on CUE executions initiated by the UI itself.
            if (_pauseUiNotificationCueExecution)
            {
                return;
            }

            // Sends the user's communications range value unchanged to the assigned ship.
            Cue.CreateAndExecute("Communications.SetMaxCommRange", new ValueObject<float>(value), assignedShip.Id);
        }
    }
}
