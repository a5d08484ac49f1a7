/*
 * Adds to the shared shield UI a shield toggle and an equalize button that follow the main shield
 * state. It also adds a damage multiplier slider whose user changes are sent as cues at most once
 * per 200 ms. A change is sent at once if the last send is at least that old. Otherwise the value
 * is kept as pending and one trailing send is scheduled for the end of the interval, and each
 * newer change replaces the scheduled one. Values coming from the ship move the slider under a
 * pause flag so they are not sent back.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using deVoid.Utils;
using VALVATOR.Scripting;
using VALVATOR.Scripting.Cues;
using VALVATOR.UI;
using VALVATOR.UI.Shared;
using Template.Scripts.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace VALVATOR.FlightDirector.UI.Dashboard
{
    /// <summary>
    /// UI to drive the flight director station's shields: the main shield toggle, the equalize button
    /// and a rate-limited damage multiplier slider. Shared shield logic comes from <see cref="ShieldsUiBase"/>.
    /// </summary>
    public class FdShieldsUi : ShieldsUiBase
    {
        [SerializeField]
        private Toggle shieldToggle;

        [SerializeField]
        private Button equalizeButton;

        [SerializeField]
        private MonoBehaviorEventUtility monoBehaviorEventUtility;

        [SerializeField]
        private SliderEntryWidget damageMultiplierSlider;

        private bool _pauseUiNotificationCueExecution;
        private System.Action<float> _damageMultiplierChangedHandler;
        /// <summary>
        /// Source for the one trailing send in flight, or null when there is none.
        /// ScheduleTrailingDamageMultiplierUpdate sets it; the task's finally block or
        /// CancelPendingDamageMultiplierUpdate clears it.
        /// </summary>
        private CancellationTokenSource _damageMultiplierUpdateCt;
        /// <summary>
        /// Latest user value not yet sent. The trailing task sends this value rather than the one
        /// current when it was scheduled, so the last change wins.
        /// </summary>
        private float _pendingDamageMultiplier;
        private bool _hasPendingDamageMultiplier;
        private bool _hasSentDamageMultiplier;
        /// <summary>
        /// Time.unscaledTime of the most recent send, in seconds, so time scale does not stretch
        /// the interval.
        /// </summary>
        private float _lastDamageMultiplierSentTime;
        /// <summary>
        /// Minimum gap between two sends, in milliseconds.
        /// </summary>
        private const int DamageMultiplierUpdateIntervalMs = 200;

        protected override void Awake()
        {
            base.Awake();
            shieldToggle.onValueChanged.AddListener(OnShieldSwitch);
            equalizeButton.onClick.AddListener(OnEqualizeButtonClicked);
            monoBehaviorEventUtility.onStart.AddListener(FetchShipImage);
            damageMultiplierSlider.OnValueChanged += OnDamageMultiplierSliderValueChanged;
            Signals.Get<CoreTypes.Messaging.DamageMultiplierChangedSignal>().AddListener(OnDamageMultiplierChanged);
            
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            shieldToggle.onValueChanged.RemoveListener(OnShieldSwitch);
            equalizeButton.onClick.RemoveListener(OnEqualizeButtonClicked);
            monoBehaviorEventUtility.onStart.RemoveListener(FetchShipImage);
            damageMultiplierSlider.OnValueChanged -= OnDamageMultiplierSliderValueChanged;
            Signals.Get<CoreTypes.Messaging.DamageMultiplierChangedSignal>().RemoveListener(OnDamageMultiplierChanged);
            // Cancels any scheduled trailing send so it cannot fire after this component is
            // destroyed.
            CancelPendingDamageMultiplierUpdate();
        }

        protected override void SetShields(bool newState, bool fastForward = false)
        {
            base.SetShields(newState, fastForward);

            // Main-shield enabled state drives this UI's toggle and equalize button.
            shieldToggle.SetIsOnWithoutNotify(newState);
            // The equalize button is shown only while shields are on.
            equalizeButton.gameObject.SetActive(newState);
        }

        private void OnDamageMultiplierChanged(int targetObjectId, float value)
        {
            if (targetObjectId != assignedShip.Id)
            {
                return;
            }

            // Guard so that programmatic UI updates driven by the cue pipeline
            // don't loop back into a cue execution.
            _pauseUiNotificationCueExecution = true;
            damageMultiplierSlider.SetValueWithoutNotify(value);
            _pauseUiNotificationCueExecution = false;
        }

        private void OnDamageMultiplierSliderValueChanged(float value)
        {
            // Only propagate slider value changes produced by the user. Programmatic
            // updates (e.g. from OnDamageMultiplierChanged above) must not loop back into a cue.
            if (_pauseUiNotificationCueExecution)
            {
                return;
            }

            QueueDamageMultiplierUpdate(value);
        }

        private void QueueDamageMultiplierUpdate(float value)
        {
            _pendingDamageMultiplier = value;
            _hasPendingDamageMultiplier = true;

            // The very first change goes out immediately. _lastDamageMultiplierSentTime starts at
            // 0, so without this branch a change in the first 200 ms after startup would wait out
            // the interval.
            if (!_hasSentDamageMultiplier)
            {
                SendDamageMultiplierUpdate(value);
                _lastDamageMultiplierSentTime = Time.unscaledTime;
                _hasSentDamageMultiplier = true;
                _hasPendingDamageMultiplier = false;
                return;
            }

            // Example with the last send at t = 1.00 s: a change at 1.05 s gives elapsed 50 ms and
            // remainingDelayMs 150, so a trailing send is scheduled. A change at 1.25 s gives -50
            // and is sent at once.
            var elapsedMs = (Time.unscaledTime - _lastDamageMultiplierSentTime) * 1000f;
            var remainingDelayMs = Mathf.CeilToInt(DamageMultiplierUpdateIntervalMs - elapsedMs);
            if (remainingDelayMs <= 0)
            {
                // A scheduled trailing send is cancelled first, so it cannot repeat or overwrite
                // this value afterwards.
                CancelPendingDamageMultiplierUpdate();
                SendDamageMultiplierUpdate(value);
                _lastDamageMultiplierSentTime = Time.unscaledTime;
                _hasPendingDamageMultiplier = false;
                return;
            }

            // Each call replaces the earlier trailing send, so a burst of changes within one
            // interval ends in a single send of the last value.
            ScheduleTrailingDamageMultiplierUpdate(remainingDelayMs);
        }

        private void ScheduleTrailingDamageMultiplierUpdate(int delayMs)
        {
            // Only one trailing send may be pending, so the previous one's delay is cancelled.
            CancelPendingDamageMultiplierUpdate();

            var cts = new CancellationTokenSource();
            _damageMultiplierUpdateCt = cts;
            var token = cts.Token;

            UniTask.Void(async () =>
            {
                try
                {
                    // Cancelling during this wait throws OperationCanceledException, which is
                    // caught below.
                    await UniTask.Delay(delayMs, false, PlayerLoopTiming.Update, token);
                    await UniTask.SwitchToMainThread();

                    // Checked again after the thread switch, so a cancel that arrives in between
                    // still stops the send.
                    token.ThrowIfCancellationRequested();

                    // An immediate send may already have cleared the pending value; in that case
                    // nothing is sent.
                    if (!_hasPendingDamageMultiplier)
                    {
                        return;
                    }

                    SendDamageMultiplierUpdate(_pendingDamageMultiplier);
                    _lastDamageMultiplierSentTime = Time.unscaledTime;
                    _hasSentDamageMultiplier = true;
                    _hasPendingDamageMultiplier = false;
                }
                catch (System.OperationCanceledException)
                {
                    // A newer slider value replaced this trailing update.
                }
                finally
                {
                    // Only the task whose source is still current disposes it and clears the
                    // field. If a cancel or a newer schedule already replaced or nulled the field,
                    // that code handles disposal, and a newer task's source is left alone.
                    if (ReferenceEquals(_damageMultiplierUpdateCt, cts))
                    {
                        try
                        {
                            cts.Dispose();
                        }
                        catch (System.ObjectDisposedException)
                        {
                            // Already disposed while cancellation unwound the delay task.
                        }

                        _damageMultiplierUpdateCt = null;
                    }
                }
            });
        }

        private void SendDamageMultiplierUpdate(float value)
        {
            Cue.CreateAndExecute("Defense.SetDamageMultiplier", new ValueObject<float>(value), assignedShip.Id);
        }

        /// <summary>
        /// Cancels and disposes the current trailing source and clears the field; does nothing when
        /// no send is scheduled.
        /// </summary>
        private void CancelPendingDamageMultiplierUpdate()
        {
            if (_damageMultiplierUpdateCt == null)
            {
                return;
            }

            try
            {
                _damageMultiplierUpdateCt.Cancel();
            }
            catch (System.ObjectDisposedException)
            {
                // Tolerate a race where the trailing task disposed the token between our
                // null check above and this Cancel call.
            }
            try
            {
                _damageMultiplierUpdateCt.Dispose();
            }
            catch (System.ObjectDisposedException)
            {
                // Already disposed by the trailing task's finally block; nothing to do.
            }
            // With the field cleared, the cancelled task's finally block finds a different
            // reference and skips its own disposal.
            _damageMultiplierUpdateCt = null;
        }
    }
}
