/*
 * Holds one object's status text as a Mirror-synchronised string and relays it over deVoid
 * signals. It follows the same path as the alert state: a set-text signal becomes a server
 * command, and the change hook broadcasts the text keyed by object Id. Unlike the alert level, no
 * server default is set, so the text starts null.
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
    public class StatusState : NetworkBehaviour
    {
        [SerializeField] private IdentifiableObject spawnedObject;
        [Header("Diagnostics")]
        [SyncVar(hook = nameof(StatusChangedHook)), SerializeField, ReadOnly] private string status;
        private void Awake()
        {
            // Subscribing in Awake means every instance hears every set-text signal, and each one
            // filters by Id.
            Signals.Get<SetStatusTextCommandSignal>().AddListener(CmdSetStatusText);
            Signals.Get<RefreshHookSignal>().AddListener(RefreshHooks);
        }
        private void OnDestroy()
        {
            Signals.Get<SetStatusTextCommandSignal>().RemoveListener(CmdSetStatusText);
            Signals.Get<RefreshHookSignal>().RemoveListener(RefreshHooks);
        }
        private void RefreshHooks(int targetObjectId)
        {
            if (spawnedObject.Id != targetObjectId) return;
            // Before any text is set, this rebroadcasts a null status.
            StatusChangedHook(status, status);
        }
        [Command(requiresAuthority = false)]
        private void CmdSetStatusText(int targetObjectId, string data)
        {
            // Signals aimed at other objects are ignored here, even though any client may call
            // this command.
            if (spawnedObject.Id != targetObjectId) return;
            if (JsonHelper.TryDeserializeObject<MultipurposeStringValueCue>(data, out var result))
            {
                // Parse failures are logged, but an empty value is dropped without a log.
                if (!string.IsNullOrEmpty(result.value))
                {
                    status = result.value;
                }
            }
            else
            {
                Debug.LogError("[StatusState] Failed to parse Set Status Text cue: " + data);
            }
        }
        private void StatusChangedHook(string oldValue, string newValue)
        {
            Signals.Get<StatusTextChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        }
    }
}
