/*
 * Holds one global time-running flag. A scripting signal sets it on the server, Mirror syncs it to
 * clients, and each change is rebroadcast as TimeRunningChangedSignal. A static instance lets
 * other code read the flag through TimeRunning without holding a reference.
 */
using deVoid.Utils;
using Mirror;
using Template.Scripts.Utilities;
using UnityEngine;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.Scripting;

namespace VALVATOR.Setup
{
    public class TimeState : NetworkBehaviour
    {
        /// <summary>
        /// The last TimeState to wake becomes the instance; OnDestroy clears it only if it still
        /// points to this one.
        /// </summary>
        private static TimeState _instance;

        /// <summary>
        /// False when no TimeState exists.
        /// </summary>
        public static bool TimeRunning => _instance != null && _instance.timeRunning;

        [SyncVar(hook = nameof(OnTimeRunningChanged))]
        private bool timeRunning;

        private void Awake()
        {
            _instance = this;
            Signals.Get<SetTimeRunningCommandSignal>().AddListener(CmdSetTimeRunning);
            Signals.Get<RefreshHookSignal>().AddListener(RefreshHooks);
        }

        private void OnDestroy()
        {
            if (_instance == this) _instance = null;
            Signals.Get<SetTimeRunningCommandSignal>().RemoveListener(CmdSetTimeRunning);
            Signals.Get<RefreshHookSignal>().RemoveListener(RefreshHooks);
        }

        /// <summary>
        /// Unlike the per-ship commands, this one takes no target id, so a TimeState receiving the
        /// signal applies it unconditionally.
        /// </summary>
        [Command(requiresAuthority = false)]
        private void CmdSetTimeRunning(string data)
        {
            if (!JsonHelper.TryDeserializeObject(data, out MultipurposeBoolValueCue cue))
            {
                Debug.LogError($"[TimeState] Failed to parse Set Time Running cue: {data}");
                return;
            }

            timeRunning = cue.value;
        }

        private void OnTimeRunningChanged(bool oldValue, bool newValue)
        {
            Signals.Get<TimeRunningChangedSignal>().Dispatch(newValue);
        }

        /// <summary>
        /// Ignores the target id and re-dispatches the current value, so listeners can catch up
        /// without a change.
        /// </summary>
        private void RefreshHooks(int targetObjectId)
        {
            OnTimeRunningChanged(timeRunning, timeRunning);
        }
    }
}
