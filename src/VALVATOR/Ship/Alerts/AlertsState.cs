/*
 * Holds one object's alert level as a Mirror-synchronised string and relays changes over deVoid
 * signals. A local set-level signal is forwarded as a server command, which writes the synced
 * field. The change hook then broadcasts the new level, and a refresh signal rebroadcasts the
 * current one on demand.
 */
using deVoid.Utils;
using VALVATOR.CoreTypes;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.Scripting;
using VALVATOR.Networking;
using Mirror;
using Template.Scripts.Utilities;
using UnityEngine;

namespace VALVATOR.Ship.Alerts
{
    public class AlertsState : NetworkBehaviour
    {
        [SerializeField] private IdentifiableObject spawnedObject;
        [Header("Diagnostics")]
        [SyncVar(hook = nameof(AlertLevelChangedHook)), SerializeField, ReadOnly] private string alertLevel;
        private void Awake()
        {
            // Any local dispatch of this signal becomes a command call, so callers need no
            // reference to this component.
            Signals.Get<SetAlertLevelCommandSignal>().AddListener(CmdSetAlertLevel);
            Signals.Get<RefreshHookSignal>().AddListener(RefreshHooks);
        }
        private void OnDestroy()
        {
            Signals.Get<SetAlertLevelCommandSignal>().RemoveListener(CmdSetAlertLevel);
            Signals.Get<RefreshHookSignal>().RemoveListener(RefreshHooks);
        }
        public override void OnStartServer()
        {
            base.OnStartServer();
            // Server-side default, so the level reads Green until a command changes it.
            alertLevel = "Green";
        }
        private void RefreshHooks(int targetObjectId)
        {
            if (spawnedObject.Id != targetObjectId) return;
            // Passing the current value as both old and new rebroadcasts it with no change, for
            // listeners that subscribed after the last sync.
            AlertLevelChangedHook(alertLevel, alertLevel);
        }
        [Command(requiresAuthority = false)]
        private void CmdSetAlertLevel(int targetObjectId, string data)
        {
            if (spawnedObject.Id != targetObjectId) return;
            if (JsonHelper.TryDeserializeObject<MultipurposeStringValueCue>(data, out var result))
            {
                // An empty value keeps the previous level: a cue whose value is Red sets Red, but
                // a cue with an empty value leaves Green.
                if (!string.IsNullOrEmpty(result.value))
                {
                    alertLevel = result.value;
                }
            }
            else
            {
                Debug.LogError("[AlertsState] Failed to parse Set Alert Level cue: " + data);
            }
        }
        private void AlertLevelChangedHook(string oldValue, string newValue)
        {
            Signals.Get<AlertLevelChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        }
    }
}
