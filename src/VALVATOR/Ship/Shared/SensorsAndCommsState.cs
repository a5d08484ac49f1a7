/*
 * On the server, a loop recomputes both current ranges about once a second, after a 43-frame
 * initial delay, until the component is destroyed; the max-range cues also recompute them
 * immediately. All five values are SyncVars whose hooks dispatch signals tagged with this object's
 * id, and RefreshHooks replays them on request. The highlight flag is set directly from its cue
 * and plays no part in the range math.
 */
using Cysharp.Threading.Tasks;
using deVoid.Utils;
using Mirror;
using Template.Scripts.Utilities;
using UnityEngine;
using VALVATOR.CoreTypes;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.Scripting;
using VALVATOR.Ship.Systems;

namespace VALVATOR.Ship.Shared
{
    // Receives the Sensors.* and Communications.* range cues; each current range is its max range times
    // the health/power of its system, as WeaponsSystemState does for the weapons range.
    public class SensorsAndCommsState : NetworkBehaviour
    {
        [SerializeField] private IdentifiableObject spawnedObject;
        /// <summary>
        /// Both controllers are read on each update for the Sensors and Communications systems'
        /// power and health.
        /// </summary>
        [SerializeField] private SystemHealthController systemHealthController;
        [SerializeField] private PowerController powerController;

        /// <summary>
        /// Max ranges are set by cues; current ranges are derived from them on the server and start
        /// at the same 3000.
        /// </summary>
        [SyncVar(hook = nameof(MaxSensorRangeChangedHook))] [SerializeField] private float maxSensorRange = 3000f;
        [SyncVar(hook = nameof(CurrentSensorRangeChangedHook))] [SerializeField] private float currentSensorRange = 3000f;
        [SyncVar(hook = nameof(MaxCommRangeChangedHook))] [SerializeField] private float maxCommRange = 3000f;
        [SyncVar(hook = nameof(CurrentCommRangeChangedHook))] [SerializeField] private float currentCommRange = 3000f;
        [SyncVar(hook = nameof(HighlightChangedHook))] [SerializeField] private bool highlightSensorTargetOnViewscreen;

        /// <summary>
        /// Milliseconds between range updates, the unit UniTask.Delay takes.
        /// </summary>
        private const int SlowUpdateInterval = 1000;
        /// <summary>
        /// Frames waited before the first update.
        /// </summary>
        private const int SlowUpdateFrameStagger = 43;
        /// <summary>
        /// System ids passed to the power and health controllers when looking up multipliers.
        /// </summary>
        private const string SensorsSystemId = "Sensors";
        private const string CommsSystemId = "Communications";

        private void Awake()
        {
            Signals.Get<SetMaxSensorRangeCommandSignal>().AddListener(CmdSetMaxSensorRange);
            Signals.Get<HighlightSensorTargetOnViewscreenCommandSignal>().AddListener(CmdHighlightSensorTargetOnViewscreen);
            Signals.Get<SetMaxCommRangeCommandSignal>().AddListener(CmdSetMaxCommRange);
            Signals.Get<RefreshHookSignal>().AddListener(RefreshHooks);
        }

        private void OnDestroy()
        {
            Signals.Get<SetMaxSensorRangeCommandSignal>().RemoveListener(CmdSetMaxSensorRange);
            Signals.Get<HighlightSensorTargetOnViewscreenCommandSignal>().RemoveListener(CmdHighlightSensorTargetOnViewscreen);
            Signals.Get<SetMaxCommRangeCommandSignal>().RemoveListener(CmdSetMaxCommRange);
            Signals.Get<RefreshHookSignal>().RemoveListener(RefreshHooks);
        }

        public override void OnStartServer()
        {
            // Started only on the server, where the SyncVar writes in UpdateCurrentRanges take
            // effect.
            SlowUpdateAsync().Forget();
        }

        private void RefreshHooks(int targetObjectId)
        {
            // Skips the replay for refresh requests aimed at other objects.
            if (spawnedObject.Id != targetObjectId)
                return;

            MaxSensorRangeChangedHook(maxSensorRange, maxSensorRange);
            CurrentSensorRangeChangedHook(currentSensorRange, currentSensorRange);
            MaxCommRangeChangedHook(maxCommRange, maxCommRange);
            CurrentCommRangeChangedHook(currentCommRange, currentCommRange);
            HighlightChangedHook(highlightSensorTargetOnViewscreen, highlightSensorTargetOnViewscreen);
        }

        [Server]
        private async UniTaskVoid SlowUpdateAsync()
        {
            // The token is cancelled when this component is destroyed, which ends both the initial
            // wait and the loop.
            var token = this.GetCancellationTokenOnDestroy();
            await UniTask.DelayFrame(SlowUpdateFrameStagger, cancellationToken: token);
            while (!token.IsCancellationRequested)
            {
                UpdateCurrentRanges();
                // The delay comes after the update, so ranges are computed as soon as the stagger
                // ends and then once per interval.
                await UniTask.Delay(SlowUpdateInterval, cancellationToken: token);
            }
        }

        [Server]
        private void UpdateCurrentRanges()
        {
            // Each current range is rebuilt from its max on every call, so repeated updates do not
            // compound.
            currentSensorRange = maxSensorRange * GetSystemMultiplier(SensorsSystemId);
            currentCommRange = maxCommRange * GetSystemMultiplier(CommsSystemId);
        }

        private float GetSystemMultiplier(string systemId)
        {
            float powerPercent = powerController.GetPowerPercentForSystem(systemId);
            float healthPercent = systemHealthController.GetHealthPercentForSystem(systemId);
            // Takes the weaker of power and health, limited to 0..1. For example, readings of 0.8
            // and 0.5 give 0.5, turning a max of 3000 into 1500, and readings above 1 still give
            // 1.
            return Mathf.Clamp01(Mathf.Min(powerPercent, healthPercent));
        }

        [Command(requiresAuthority = false)]
        private void CmdSetMaxSensorRange(int targetObjectId, string data)
        {
            if (spawnedObject.Id != targetObjectId)
                return;

            if (JsonHelper.TryDeserializeObject(data, out MultipurposeFloatValueCue cue))
            {
                // Negative values become 0, and the current range follows right away instead of
                // waiting for the next tick.
                maxSensorRange = Mathf.Max(0, cue.value);
                UpdateCurrentRanges();
            }
            else
            {
                Debug.LogError($"[SensorsAndCommsState] Failed to parse Set Max Sensor Range cue: {data}");
            }
        }

        [Command(requiresAuthority = false)]
        private void CmdSetMaxCommRange(int targetObjectId, string data)
        {
            if (spawnedObject.Id != targetObjectId)
                return;

            if (JsonHelper.TryDeserializeObject(data, out MultipurposeFloatValueCue cue))
            {
                // Same clamp and immediate recompute as for the sensor range.
                maxCommRange = Mathf.Max(0, cue.value);
                UpdateCurrentRanges();
            }
            else
            {
                Debug.LogError($"[SensorsAndCommsState] Failed to parse Set Max Comm Range cue: {data}");
            }
        }

        [Command(requiresAuthority = false)]
        private void CmdHighlightSensorTargetOnViewscreen(int targetObjectId, string data)
        {
            if (spawnedObject.Id != targetObjectId)
                return;

            // The flag is stored as given, with no range check.
            if (JsonHelper.TryDeserializeObject(data, out MultipurposeBoolValueCue cue))
            {
                highlightSensorTargetOnViewscreen = cue.value;
            }
            else
            {
                Debug.LogError($"[SensorsAndCommsState] Failed to parse Highlight Sensor Target On Viewscreen cue: {data}");
            }
        }

        /// <summary>
        /// Each hook passes only the new value on, tagged with this object's id.
        /// </summary>
        private void MaxSensorRangeChangedHook(float oldValue, float newValue)
        {
            Signals.Get<MaxSensorRangeChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        }

        private void CurrentSensorRangeChangedHook(float oldValue, float newValue)
        {
            Signals.Get<CurrentSensorRangeChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        }

        private void MaxCommRangeChangedHook(float oldValue, float newValue)
        {
            Signals.Get<MaxCommRangeChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        }

        private void CurrentCommRangeChangedHook(float oldValue, float newValue)
        {
            Signals.Get<CurrentCommRangeChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        }

        private void HighlightChangedHook(bool oldValue, bool newValue)
        {
            Signals.Get<HighlightSensorsTargetOnViewscreenChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        }
    }
}
