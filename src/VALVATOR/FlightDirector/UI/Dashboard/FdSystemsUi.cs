/*
 * Links one assigned ship to a dashboard panel in both directions. Incoming signals about damage
 * absorption, repair speed, per-system health and power, reactor temperature and the blowout
 * warning are shown on toggles, sliders and labels. User input on those controls becomes scripting
 * cues aimed at the ship's id. Signal handlers raise `_pauseUiNotificationCueExecution` while they
 * set a control, so the echoed change is not sent back as a cue. Health, power and
 * reactor-temperature changes are throttled to one send per 200 ms, with a cancellable trailing
 * send that carries the latest value. Awake wires every listener and OnDestroy removes them and
 * cancels pending sends.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using VALVATOR.UI;
using UnityEngine;
using UnityEngine.UI;
using EditorAttributes;
using deVoid.Utils;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.CoreTypes;

namespace VALVATOR.FlightDirector.UI.Dashboard
{
    public class FdSystemsUi : MonoBehaviour
    {
		/// <summary>
		/// Its Id filters every incoming signal and is the target of every cue this panel sends.
		/// </summary>
		[SerializeField] AssignedShip assignedShip;
		[SerializeField] Toggle damageAbsorptionToggle;
		[SerializeField] Button damageRandomSystemButton;
		[SerializeField] Button damageAllSystemsButton;
		[SerializeField] Button repairAllSystemsButton;
		[SerializeField] Button impactEffectButton;
		/// <summary>
		/// Keyed by system id, the same key used in health signals and the SetSystemHealth cue.
		/// Signal fractions are multiplied by 100 before display, e.g. 0.25 shows as 25, while
		/// slider values from the user are forwarded without scaling.
		/// </summary>
		[Space(10)]
		[SerializeField] protected AYellowpaper.SerializedCollections
			.SerializedDictionary<string, SliderEntryWidget> repairSliders = new();
		/// <summary>
		/// Power sliders, keyed and scaled the same way as the repair sliders above.
		/// </summary>
		[Space(10)]
		[SerializeField] protected AYellowpaper.SerializedCollections
			.SerializedDictionary<string, SliderEntryWidget> powerSliders = new();
		[SerializeField] SliderEntryWidget repairSpeedSlider;
		
		[Header("Reactor")]
        [SerializeField] SliderEntryWidget reactorTemperatureSlider;
        [SerializeField] GameObject reactorTemperatureLabel;
        [SerializeField] TMPro.TextMeshProUGUI blowoutButtonLabel;
        [SerializeField] TMPro.TextMeshProUGUI blowoutCountdownLabel;
        [SerializeField] Tooltip blowoutTooltip;
        [SerializeField] Button blowoutReactorButton;
        /// <summary>
        /// Combined with blownOut in UpdateWarning to pick between the temperature label and the
        /// countdown label.
        /// </summary>
        [SerializeField, ReadOnly] bool showWarning;
        [SerializeField, ReadOnly] bool blownOut;
        /// <summary>
        /// Shown on the blowout button and inside the countdown tooltip text.
        /// </summary>
        [SerializeField, ReadOnly] string blowoutName = "Blowout";
		
		/// <summary>
		/// Raised only while a signal handler writes a control, so the control's change callback
		/// can tell an echo from a user edit.
		/// </summary>
		bool _pauseUiNotificationCueExecution;
		/// <summary>
		/// The exact delegate added in Awake is kept per system, because OnDestroy can only
		/// unsubscribe that same instance; a freshly built lambda would not match.
		/// </summary>
		readonly Dictionary<string, Action<float>> _healthLevelChangedHandlersBySystem = new();
		/// <summary>
		/// Per-system throttle state: the token source of the scheduled trailing send, the latest
		/// unsent value, and the unscaled time of the last send.
		/// </summary>
		readonly Dictionary<string, System.Threading.CancellationTokenSource> _healthLevelUpdateCtsBySystem = new();
    	readonly Dictionary<string, float> _pendingHealthLevelBySystem = new();
    	readonly Dictionary<string, float> _lastHealthLevelSentTimeBySystem = new();
    	const int HealthLevelUpdateIntervalMs = 200;

		/// <summary>
		/// Power-level throttle state, kept separately from health so the two paths never cancel
		/// each other.
		/// </summary>
		readonly Dictionary<string, Action<float>> _powerLevelChangedHandlersBySystem = new();
		readonly Dictionary<string, System.Threading.CancellationTokenSource> _powerLevelUpdateCtsBySystem = new();
    	readonly Dictionary<string, float> _pendingPowerLevelBySystem = new();
    	readonly Dictionary<string, float> _lastPowerLevelSentTimeBySystem = new();
    	const int PowerLevelUpdateIntervalMs = 200;

		/// <summary>
		/// Single-value form of the same throttle. `_hasSentReactorTemperature` plays the role that
		/// a missing dictionary key plays for the per-system paths.
		/// </summary>
		Action<float> _reactorTemperatureChangedHandler;
    	System.Threading.CancellationTokenSource _reactorTemperatureUpdateCt;
    	float _pendingReactorTemperature;
    	bool _hasPendingReactorTemperature;
    	bool _hasSentReactorTemperature;
    	float _lastReactorTemperatureSentTime;
    	const int ReactorTemperatureUpdateIntervalMs = 200;

		/// <summary>
		/// Subscriptions here must stay mirrored in OnDestroy, or signals would keep calling into a
		/// destroyed component.
		/// </summary>
		void Awake()
		{
			Signals.Get<CharacterDamageAbsorptionEnabledChangedSignal>().AddListener(OnCharacterDamageAbsorptionEnabledChanged);
			Signals.Get<RepairSpeedChangedSignal>().AddListener(OnRepairSpeedChanged);
			Signals.Get<SystemHealthPercentChangedSignal>().AddListener(OnSystemHealthPercentChanged);
			Signals.Get<SystemPowerPercentChangedSignal>().AddListener(OnSystemPowerPercentChanged);
			Signals.Get<ReactorTemperatureChangedSignal>().AddListener(OnReactorTemperatureChanged);
            Signals.Get<ReactorShowBlowoutWarningChangedSignal>().AddListener(OnShowBlowoutWarningChanged);
            Signals.Get<ReactorBlowoutWarningSecondsChangedSignal>().AddListener(OnBlowoutWarningSecondsChanged);
            Signals.Get<ReactorBlowoutNameChangedSignal>().AddListener(OnBlowoutNameChanged);
			damageAbsorptionToggle.onValueChanged.AddListener(OnDamageAbsorptionToggleChanged);
			damageRandomSystemButton.onClick.AddListener(OnDamageRandomSystemButtonClicked);
			damageAllSystemsButton.onClick.AddListener(OnDamageAllSystemsButtonClicked);
			repairAllSystemsButton.onClick.AddListener(OnRepairAllSystemsButtonClicked);
			impactEffectButton.onClick.AddListener(OnImpactEffectButtonClicked);
            blowoutReactorButton.onClick.AddListener(OnBlowoutReactorButtonClicked);
			repairSpeedSlider.OnValueChanged += OnRepairSpeedSliderChanged;
			// Each iteration captures its own systemId, so every slider's handler routes to its
			// own key.
			foreach (var (systemId, repairSlider) in repairSliders)
			{
				Action<float> handler = value => OnUserSetHealthLevel(systemId, value);
				_healthLevelChangedHandlersBySystem[systemId] = handler;
				repairSlider.OnValueChanged += handler;
			}
			foreach (var (systemId, powerSlider) in powerSliders)
			{
				Action<float> handler = value => OnUserSetPowerLevel(systemId, value);
				_powerLevelChangedHandlersBySystem[systemId] = handler;
				powerSlider.OnValueChanged += handler;
			}
			_reactorTemperatureChangedHandler = OnUserSetReactorTemperature;
			reactorTemperatureSlider.OnValueChanged += _reactorTemperatureChangedHandler;
		}

		/// <summary>
		/// Removes every subscription made in Awake, then cancels trailing sends so no cue fires
		/// after destruction.
		/// </summary>
		void OnDestroy()
		{
			Signals.Get<CharacterDamageAbsorptionEnabledChangedSignal>().RemoveListener(OnCharacterDamageAbsorptionEnabledChanged);
			Signals.Get<RepairSpeedChangedSignal>().RemoveListener(OnRepairSpeedChanged);
			Signals.Get<SystemHealthPercentChangedSignal>().RemoveListener(OnSystemHealthPercentChanged);
			Signals.Get<SystemPowerPercentChangedSignal>().RemoveListener(OnSystemPowerPercentChanged);
			Signals.Get<ReactorTemperatureChangedSignal>().RemoveListener(OnReactorTemperatureChanged);
            Signals.Get<ReactorShowBlowoutWarningChangedSignal>().RemoveListener(OnShowBlowoutWarningChanged);
            Signals.Get<ReactorBlowoutWarningSecondsChangedSignal>().RemoveListener(OnBlowoutWarningSecondsChanged);
            Signals.Get<ReactorBlowoutNameChangedSignal>().RemoveListener(OnBlowoutNameChanged);
			damageAbsorptionToggle.onValueChanged.RemoveListener(OnDamageAbsorptionToggleChanged);
			damageRandomSystemButton.onClick.RemoveListener(OnDamageRandomSystemButtonClicked);
			damageAllSystemsButton.onClick.RemoveListener(OnDamageAllSystemsButtonClicked);
			repairAllSystemsButton.onClick.RemoveListener(OnRepairAllSystemsButtonClicked);
			impactEffectButton.onClick.RemoveListener(OnImpactEffectButtonClicked);
            blowoutReactorButton.onClick.RemoveListener(OnBlowoutReactorButtonClicked);
			repairSpeedSlider.OnValueChanged -= OnRepairSpeedSliderChanged;
			// Sliders without a stored handler are skipped rather than unsubscribed with a
			// delegate that was never added.
			foreach (var (systemId, repairSlider) in repairSliders)
			{
				if (!_healthLevelChangedHandlersBySystem.TryGetValue(systemId, out var handler))
				{
					continue;
				}
				repairSlider.OnValueChanged -= handler;
			}
			foreach (var (systemId, powerSlider) in powerSliders)
			{
				if (!_powerLevelChangedHandlersBySystem.TryGetValue(systemId, out var handler))
				{
					continue;
				}
				powerSlider.OnValueChanged -= handler;
			}
			_healthLevelChangedHandlersBySystem.Clear();
			// Canceling also clears pending values and last-send times, so nothing is left for a
			// delay still in flight to read.
			CancelAllPendingHealthLevelUpdates();
			_powerLevelChangedHandlersBySystem.Clear();
			CancelAllPendingPowerLevelUpdates();
			if (reactorTemperatureSlider != null && _reactorTemperatureChangedHandler != null)
			{
				reactorTemperatureSlider.OnValueChanged -= _reactorTemperatureChangedHandler;
			}
			_reactorTemperatureChangedHandler = null;
			CancelPendingReactorTemperatureUpdate();
		}

		/// <summary>
		/// Rebuilds the widget map from a map of raw sliders by resolving each slider to its
		/// enclosing widget. Entries that fail to resolve are logged by the resolver and left out,
		/// so the result may hold fewer keys than the input.
		/// </summary>
		void PopulateSliderEntryWidgets(
			IReadOnlyDictionary<string, Slider> slidersBySystem,
			Dictionary<string, SliderEntryWidget> widgetsBySystem,
			string fieldName)
		{
			widgetsBySystem.Clear();
			foreach (var (systemId, slider) in slidersBySystem)
			{
				var widget = ResolveSliderEntryWidget(slider, $"{fieldName}[{systemId}]");
				if (widget == null)
				{
					continue;
				}
				widgetsBySystem[systemId] = widget;
			}
		}

		/// <summary>
		/// GetComponentInParent searches the slider's own GameObject first and then its ancestors.
		/// On a null slider or no widget found, it logs an error and returns null.
		/// </summary>
		SliderEntryWidget ResolveSliderEntryWidget(Slider slider, string fieldName)
		{
			if (slider == null)
			{
				Debug.LogError($"[FdSystemsUi] Missing slider reference for {fieldName}.", this);
				return null;
			}

			var widget = slider.GetComponentInParent<SliderEntryWidget>();
			if (widget != null)
			{
				return widget;
			}

			Debug.LogError($"[FdSystemsUi] Could not find a SliderEntryWidget for {fieldName}. Assign a slider that lives under a SliderEntryWidget hierarchy.", slider);
			return null;
		}

		/// <summary>
		/// Setting isOn fires onValueChanged synchronously, and the raised flag keeps
		/// OnDamageAbsorptionToggleChanged from turning this update into a cue.
		/// </summary>
		void OnCharacterDamageAbsorptionEnabledChanged(int id, bool value)
		{
			if (assignedShip.Id != id)
			{
				return;
			}
			_pauseUiNotificationCueExecution = true;
			damageAbsorptionToggle.isOn = value;
			_pauseUiNotificationCueExecution = false;
		}

		/// <summary>
		/// Only user edits get here with the flag down, and they are sent to the ship as a
		/// SetDamageAbsorptionEnabled cue.
		/// </summary>
		void OnDamageAbsorptionToggleChanged(bool isOn)
		{
			if (_pauseUiNotificationCueExecution)
			{
				return;
			}
			VALVATOR.Scripting.Cue.CreateAndExecute("Character.SetDamageAbsorptionEnabled", isOn.ToExecutableDataCue(), assignedShip.Id);
		}

		/// <summary>
		/// This button and the ones below each trigger a named cue-card file for the assigned ship.
		/// The file name is passed as the cue's data.
		/// </summary>
		void OnDamageRandomSystemButtonClicked()
		{
			VALVATOR.Scripting.Cue.CreateAndExecute("Scripts.TriggerCueCardFromFile", "DamageRandomSystem25".ToExecutableDataCue(), assignedShip.Id);
		}

		void OnDamageAllSystemsButtonClicked()
		{
			VALVATOR.Scripting.Cue.CreateAndExecute("Scripts.TriggerCueCardFromFile", "SlightlyDamageAllSystems".ToExecutableDataCue(), assignedShip.Id);
		}

		void OnRepairAllSystemsButtonClicked()
		{
			VALVATOR.Scripting.Cue.CreateAndExecute("Scripts.TriggerCueCardFromFile", "SlightlyRepairAllSystems".ToExecutableDataCue(), assignedShip.Id);
		}

		void OnImpactEffectButtonClicked()
		{
			VALVATOR.Scripting.Cue.CreateAndExecute("Scripts.TriggerCueCardFromFile", "ImpactEffect".ToExecutableDataCue(), assignedShip.Id);
		}

		void OnBlowoutReactorButtonClicked()
		{
			VALVATOR.Scripting.Cue.CreateAndExecute("Scripts.TriggerCueCardFromFile", "BlowoutReactor".ToExecutableDataCue(), assignedShip.Id);
		}

		/// <summary>
		/// SetValueWithoutNotify should not raise OnValueChanged, and the flag also guards against
		/// it.
		/// </summary>
		void OnRepairSpeedChanged(int id, float value)
		{
			if (assignedShip.Id != id)
			{
				return;
			}
			_pauseUiNotificationCueExecution = true;
			repairSpeedSlider.SetValueWithoutNotify(value);
			_pauseUiNotificationCueExecution = false;
		}

		/// <summary>
		/// User-driven repair speed is sent at once without throttling, unlike the health, power
		/// and temperature sliders.
		/// </summary>
		void OnRepairSpeedSliderChanged(float value)
		{
			if (_pauseUiNotificationCueExecution)
			{
				return;
			}
			VALVATOR.Scripting.Cue.CreateAndExecute("Repairs.SetRepairSpeed", value.ToExecutableDataCue(), assignedShip.Id);
		}

		/// <summary>
		/// Mirrors reactor temperature unscaled, unlike health and power, which are scaled by 100.
		/// </summary>
		void OnReactorTemperatureChanged(int targetObjectId, float value)
		{
			if (targetObjectId != assignedShip.Id)
			{
				return;
			}
			_pauseUiNotificationCueExecution = true;
			reactorTemperatureSlider.SetValueWithoutNotify(value);
			_pauseUiNotificationCueExecution = false;
		}

		/// <summary>
		/// Signals for systems that have no slider on this panel are ignored.
		/// </summary>
		void OnSystemHealthPercentChanged(int targetObjectId, string systemKey, float value)
		{
			if (targetObjectId != assignedShip.Id)
			{
				return;
			}
			if (!repairSliders.TryGetValue(systemKey, out var repairSlider))
			{
				return;
			}
			_pauseUiNotificationCueExecution = true;
			repairSlider.SetValueWithoutNotify(value * 100f);
			_pauseUiNotificationCueExecution = false;
		}

		void OnSystemPowerPercentChanged(int targetObjectId, string systemKey, float value)
		{
			if (targetObjectId != assignedShip.Id)
			{
				return;
			}
			if (!powerSliders.TryGetValue(systemKey, out var powerSlider))
			{
				return;
			}
			_pauseUiNotificationCueExecution = true;
			powerSlider.SetValueWithoutNotify(value * 100f);
			_pauseUiNotificationCueExecution = false;
		}

		/// <summary>
		/// Stores the flag and refreshes which label is visible.
		/// </summary>
		void OnShowBlowoutWarningChanged(int targetObjectId, bool value)
		{
			if (targetObjectId != assignedShip.Id)
			{
				return;
			}
			showWarning = value;
			UpdateWarning();
		}
		
        /// <summary>
        /// The countdown replaces the temperature label only while a warning is shown and the
        /// reactor is not blown out. For example, showWarning true with blownOut false shows the
        /// countdown, and any other combination shows the temperature label.
        /// </summary>
        void UpdateWarning()
        {
            bool showCountdown = showWarning && !blownOut;
            reactorTemperatureLabel.gameObject.SetActive(!showCountdown);
            blowoutCountdownLabel.gameObject.SetActive(showCountdown);
        }

        void OnBlowoutWarningSecondsChanged(int targetObjectId, float value)
        {
            if (targetObjectId != assignedShip.Id)
            {
                return;
            }
            // Negative seconds are clamped to zero. The "mm" format shows only the minutes
            // component (0–59), so 75.4 s gives "01:15" and 3700 s gives "01:40" because the hour
            // is dropped.
            value = Mathf.Max(value, 0f);
            var time = TimeSpan.FromSeconds(value);
            blowoutCountdownLabel.SetText(time.ToString(@"mm\:ss", System.Globalization.CultureInfo.InvariantCulture));
        }

        void OnBlowoutNameChanged(int targetObjectId, string value)
        {
            if (targetObjectId != assignedShip.Id)
            {
                return;
            }
            // The name is kept so the button label and tooltip both reflect it.
            blowoutName = value;
            blowoutButtonLabel.SetText(blowoutName);
            blowoutTooltip.SetText("Time Until Reactor " + blowoutName);
        }

		/// <summary>
		/// Echoed signal updates are dropped here, so only user edits enter the throttle.
		/// </summary>
		void OnUserSetHealthLevel(string systemKey, float value)
		{
			if (_pauseUiNotificationCueExecution)
			{
				return;
			}
			QueueHealthLevelUpdate(systemKey, value);
		}
		
		/// <summary>
		/// The value is stored as pending first, so a scheduled trailing send always reads the
		/// latest value. Example: last send at 10.00 s and a change at 10.05 s gives 50 ms elapsed
		/// and a delay of ceil(150) = 150, so a trailing send is scheduled. A change at 10.25 s
		/// gives 250 ms elapsed and a delay of -50, so it is sent immediately.
		/// </summary>
		void QueueHealthLevelUpdate(string systemKey, float value)
		{
			_pendingHealthLevelBySystem[systemKey] = value;

			// The first change for a system, or the first after
			// CancelAllPendingHealthLevelUpdates, is sent without waiting.
			if (!_lastHealthLevelSentTimeBySystem.TryGetValue(systemKey, out var lastSentTime))
			{
				SendHealthLevelUpdate(systemKey, value);
				_lastHealthLevelSentTimeBySystem[systemKey] = Time.unscaledTime;
				_pendingHealthLevelBySystem.Remove(systemKey);
				return;
			}

			var elapsedMs = (Time.unscaledTime - lastSentTime) * 1000f;
			var delayMs = Mathf.CeilToInt(HealthLevelUpdateIntervalMs - elapsedMs);
			if (delayMs <= 0)
			{
				// An immediate send supersedes any scheduled trailing send, which is canceled so
				// the same value is not sent twice.
				CancelPendingHealthLevelUpdate(systemKey);
				SendHealthLevelUpdate(systemKey, value);
				_lastHealthLevelSentTimeBySystem[systemKey] = Time.unscaledTime;
				_pendingHealthLevelBySystem.Remove(systemKey);
				return;
			}

			ScheduleTrailingHealthLevelUpdate(systemKey, delayMs);
		}

		/// <summary>
		/// Cancels any earlier delay for this key first, so at most one trailing send per system is
		/// outstanding.
		/// </summary>
		void ScheduleTrailingHealthLevelUpdate(string systemKey, int delayMs)
		{
			CancelPendingHealthLevelUpdate(systemKey);

			var cts = new System.Threading.CancellationTokenSource();
			_healthLevelUpdateCtsBySystem[systemKey] = cts;
			var token = cts.Token;

			UniTask.Void(async () =>
			{
				try
				{
					// Canceling the token ends the wait with OperationCanceledException, which the
					// catch below absorbs.
					await UniTask.Delay(delayMs, false, PlayerLoopTiming.Update, token);
					await UniTask.SwitchToMainThread();
					token.ThrowIfCancellationRequested();

				// The pending value may already be gone, for example after the all-systems cancel
				// clears it, and then nothing is sent.
				if (!_pendingHealthLevelBySystem.TryGetValue(systemKey, out var pendingValue))
				{
					return;
				}

				SendHealthLevelUpdate(systemKey, pendingValue);
				_lastHealthLevelSentTimeBySystem[systemKey] = Time.unscaledTime;
				_pendingHealthLevelBySystem.Remove(systemKey);
				}
				catch (OperationCanceledException)
				{
					// Expected when a new update supersedes this one.
				}
				finally
				{
					// Only the task whose token source is still registered cleans up. A newer
					// schedule has replaced the entry and must keep it.
					if (_healthLevelUpdateCtsBySystem.TryGetValue(systemKey, out var currentCts) && ReferenceEquals(currentCts, cts))
					{
						try { cts.Dispose(); } catch (ObjectDisposedException) { }
						_healthLevelUpdateCtsBySystem.Remove(systemKey);
					}
				}
			});
		}
		
		void SendHealthLevelUpdate(string systemKey, float value)
		{
			VALVATOR.Scripting.Cue.CreateAndExecute("Systems.SetSystemHealth", (systemKey, value).ToExecutableDataCue(), assignedShip.Id);
		}

		/// <summary>
		/// Cancels, disposes and unregisters the source, so the canceled task's finally block finds
		/// no match and leaves the map alone.
		/// </summary>
		void CancelPendingHealthLevelUpdate(string systemKey)
		{
			if (!_healthLevelUpdateCtsBySystem.TryGetValue(systemKey, out var pendingCts))
			{
				return;
			}

			try { pendingCts.Cancel(); } catch (ObjectDisposedException) { }
			try { pendingCts.Dispose(); } catch (ObjectDisposedException) { }
			_healthLevelUpdateCtsBySystem.Remove(systemKey);
		}

		/// <summary>
		/// Also clears the last-send times, so the next user change for any system is sent
		/// immediately.
		/// </summary>
		void CancelAllPendingHealthLevelUpdates()
		{
			foreach (var pendingCts in _healthLevelUpdateCtsBySystem.Values)
			{
				try { pendingCts.Cancel(); } catch (ObjectDisposedException) { }
				try { pendingCts.Dispose(); } catch (ObjectDisposedException) { }
			}
			_healthLevelUpdateCtsBySystem.Clear();
			_pendingHealthLevelBySystem.Clear();
			_lastHealthLevelSentTimeBySystem.Clear();
		}

		/// <summary>
		/// Power path: the same flag check and throttle as health, using the power maps.
		/// </summary>
		void OnUserSetPowerLevel(string systemKey, float value)
		{
			if (_pauseUiNotificationCueExecution)
			{
				return;
			}
			QueuePowerLevelUpdate(systemKey, value);
		}
		
		/// <summary>
		/// Same timing as QueueHealthLevelUpdate, e.g. 120 ms after a send the trailing delay is
		/// ceil(80) = 80 ms.
		/// </summary>
		void QueuePowerLevelUpdate(string systemKey, float value)
		{
			_pendingPowerLevelBySystem[systemKey] = value;

			if (!_lastPowerLevelSentTimeBySystem.TryGetValue(systemKey, out var lastSentTime))
			{
				SendPowerLevelUpdate(systemKey, value);
				_lastPowerLevelSentTimeBySystem[systemKey] = Time.unscaledTime;
				_pendingPowerLevelBySystem.Remove(systemKey);
				return;
			}

			var elapsedMs = (Time.unscaledTime - lastSentTime) * 1000f;
			var delayMs = Mathf.CeilToInt(PowerLevelUpdateIntervalMs - elapsedMs);
			if (delayMs <= 0)
			{
				CancelPendingPowerLevelUpdate(systemKey);
				SendPowerLevelUpdate(systemKey, value);
				_lastPowerLevelSentTimeBySystem[systemKey] = Time.unscaledTime;
				_pendingPowerLevelBySystem.Remove(systemKey);
				return;
			}

			ScheduleTrailingPowerLevelUpdate(systemKey, delayMs);
		}

		/// <summary>
		/// Replaces any earlier scheduled power send for this key before starting a new delay.
		/// </summary>
		void ScheduleTrailingPowerLevelUpdate(string systemKey, int delayMs)
		{
			CancelPendingPowerLevelUpdate(systemKey);

			var cts = new System.Threading.CancellationTokenSource();
			_powerLevelUpdateCtsBySystem[systemKey] = cts;
			var token = cts.Token;

			UniTask.Void(async () =>
			{
				try
				{
					await UniTask.Delay(delayMs, false, PlayerLoopTiming.Update, token);
					await UniTask.SwitchToMainThread();
					token.ThrowIfCancellationRequested();

				if (!_pendingPowerLevelBySystem.TryGetValue(systemKey, out var pendingValue))
				{
					return;
				}

				SendPowerLevelUpdate(systemKey, pendingValue);
				_lastPowerLevelSentTimeBySystem[systemKey] = Time.unscaledTime;
				_pendingPowerLevelBySystem.Remove(systemKey);
				}
				catch (OperationCanceledException)
				{
					// Expected when a new update supersedes this one.
				}
				finally
				{
					// The registered-source check protects a newer schedule's entry from being
					// removed by an older task.
					if (_powerLevelUpdateCtsBySystem.TryGetValue(systemKey, out var currentCts) && ReferenceEquals(currentCts, cts))
					{
						try { cts.Dispose(); } catch (ObjectDisposedException) { }
						_powerLevelUpdateCtsBySystem.Remove(systemKey);
					}
				}
			});
		}
		
		void SendPowerLevelUpdate(string systemKey, float value)
		{
			VALVATOR.Scripting.Cue.CreateAndExecute("Systems.SetSystemPowerLevel", (systemKey, value).ToExecutableDataCue(), assignedShip.Id);
		}

		void CancelPendingPowerLevelUpdate(string systemKey)
		{
			if (!_powerLevelUpdateCtsBySystem.TryGetValue(systemKey, out var pendingCts))
			{
				return;
			}

			try { pendingCts.Cancel(); } catch (ObjectDisposedException) { }
			try { pendingCts.Dispose(); } catch (ObjectDisposedException) { }
			_powerLevelUpdateCtsBySystem.Remove(systemKey);
		}

		void CancelAllPendingPowerLevelUpdates()
		{
			foreach (var pendingCts in _powerLevelUpdateCtsBySystem.Values)
			{
				try { pendingCts.Cancel(); } catch (ObjectDisposedException) { }
				try { pendingCts.Dispose(); } catch (ObjectDisposedException) { }
			}
			_powerLevelUpdateCtsBySystem.Clear();
			_pendingPowerLevelBySystem.Clear();
			_lastPowerLevelSentTimeBySystem.Clear();
		}

		/// <summary>
		/// Reactor temperature follows the same throttle but holds only one value instead of
		/// per-system maps.
		/// </summary>
		void OnUserSetReactorTemperature(float value)
		{
			if (_pauseUiNotificationCueExecution)
			{
				return;
			}
			QueueReactorTemperatureUpdate(value);
		}

		/// <summary>
		/// Unlike the per-system paths, canceling does not reset `_hasSentReactorTemperature`, so
		/// after the first send every later change is timed against the last send.
		/// </summary>
		void QueueReactorTemperatureUpdate(float value)
		{
			_pendingReactorTemperature = value;
			_hasPendingReactorTemperature = true;

			if (!_hasSentReactorTemperature)
			{
				SendReactorTemperatureUpdate(value);
				_lastReactorTemperatureSentTime = Time.unscaledTime;
				_hasSentReactorTemperature = true;
				_hasPendingReactorTemperature = false;
				return;
			}

			var elapsedMs = (Time.unscaledTime - _lastReactorTemperatureSentTime) * 1000f;
			var delayMs = Mathf.CeilToInt(ReactorTemperatureUpdateIntervalMs - elapsedMs);
			if (delayMs <= 0)
			{
				CancelPendingReactorTemperatureUpdate();
				SendReactorTemperatureUpdate(value);
				_lastReactorTemperatureSentTime = Time.unscaledTime;
				_hasPendingReactorTemperature = false;
				return;
			}

			ScheduleTrailingReactorTemperatureUpdate(delayMs);
		}

		/// <summary>
		/// The single field holds the only outstanding source, which is canceled before a new one
		/// is stored.
		/// </summary>
		void ScheduleTrailingReactorTemperatureUpdate(int delayMs)
		{
			CancelPendingReactorTemperatureUpdate();

			var cts = new System.Threading.CancellationTokenSource();
			_reactorTemperatureUpdateCt = cts;
			var token = cts.Token;

			UniTask.Void(async () =>
			{
				try
				{
					await UniTask.Delay(delayMs, false, PlayerLoopTiming.Update, token);
					await UniTask.SwitchToMainThread();
					token.ThrowIfCancellationRequested();

					if (!_hasPendingReactorTemperature)
					{
						return;
					}

					SendReactorTemperatureUpdate(_pendingReactorTemperature);
					_lastReactorTemperatureSentTime = Time.unscaledTime;
					_hasSentReactorTemperature = true;
					_hasPendingReactorTemperature = false;
				}
				catch (OperationCanceledException)
				{
					// Expected when a new update supersedes this one.
				}
				finally
				{
					// The field is cleared only if it still holds this task's source, not one
					// created by a later schedule.
					if (ReferenceEquals(_reactorTemperatureUpdateCt, cts))
					{
						try { cts.Dispose(); } catch (ObjectDisposedException) { }
						_reactorTemperatureUpdateCt = null;
					}
				}
			});
		}

		void SendReactorTemperatureUpdate(float value)
		{
			VALVATOR.Scripting.Cue.CreateAndExecute("Systems.SetReactorTemperature", value.ToExecutableDataCue(), assignedShip.Id);
		}

		/// <summary>
		/// Cancel and Dispose are each wrapped so an already disposed source does not throw.
		/// </summary>
		void CancelPendingReactorTemperatureUpdate()
		{
			if (_reactorTemperatureUpdateCt == null)
			{
				return;
			}

			try { _reactorTemperatureUpdateCt.Cancel(); } catch (ObjectDisposedException) { }
			try { _reactorTemperatureUpdateCt.Dispose(); } catch (ObjectDisposedException) { }
			_reactorTemperatureUpdateCt = null;
		}
	}
}
