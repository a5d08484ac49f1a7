/*
 * Networked entry point for cue-driven changes to system health. Awake subscribes four command
 * signals and a refresh signal, and OnDestroy removes the same five listeners. Each command
 * handler ignores calls aimed at another object id, parses its JSON payload, logs an error and
 * stops if parsing fails, and forwards the value to SystemHealthController. Because each is a
 * Mirror Command with requiresAuthority set to false, a call made on a client is sent to the
 * server and is accepted from any client, not only the owner.
 */
using System;
using deVoid.Utils;
using VALVATOR.CoreTypes;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.Scripting;
using Template.Scripts.Utilities;
using Mirror;
using UnityEngine;

namespace VALVATOR.Ship.Systems
{
    public class SystemHealthState : NetworkBehaviour
    {
        [SerializeField] private IdentifiableObject spawnedObject;
        [SerializeField] private SystemHealthController systemHealthController;

        [Serializable]
        public class SetOrModifySystemHealthCue
        {
            public string system;
            public float value;
        }
        
        private void Awake()
        {
            Signals.Get<SetSystemHealthCommandSignal>().AddListener(CmdSetSystemHealth);
            Signals.Get<ModifySystemHealthCommandSignal>().AddListener(CmdModifySystemHealth);
            Signals.Get<ModifyRandomSystemHealthCommandSignal>().AddListener(CmdModifyRandomSystemHealth);
            Signals.Get<ModifyAllSystemsHealthCommandSignal>().AddListener(CmdModifyAllSystemsHealth);
            
            Signals.Get<RefreshHookSignal>().AddListener(RefreshHooks);
        }

        private void OnDestroy()
        {
            Signals.Get<SetSystemHealthCommandSignal>().RemoveListener(CmdSetSystemHealth);
            Signals.Get<ModifySystemHealthCommandSignal>().RemoveListener(CmdModifySystemHealth);
            Signals.Get<ModifyRandomSystemHealthCommandSignal>().RemoveListener(CmdModifyRandomSystemHealth);
            Signals.Get<ModifyAllSystemsHealthCommandSignal>().RemoveListener(CmdModifyAllSystemsHealth);
            
            Signals.Get<RefreshHookSignal>().RemoveListener(RefreshHooks);
        }

        private void RefreshHooks(int targetObjectId)
        {
            if (spawnedObject.Id != targetObjectId) return;
        }

        [Command(requiresAuthority = false)]
        private void CmdSetSystemHealth(int targetObjectId, string data)
        {
            // Every instance hears every signal, so this id check is what limits the change to the
            // intended ship.
            if (spawnedObject.Id != targetObjectId) return;

            if (!JsonHelper.TryDeserializeObject<SetOrModifySystemHealthCue>(data, out var payload))
            {
                Debug.LogError($"[{nameof(SystemHealthState)}] Failed to parse Set System Health cue: {data}");
                return;
            }
            
            // The controller clamps the value to 0-100, so an out-of-range cue value cannot push
            // health beyond those bounds.
            systemHealthController.SetSystemHealth(payload.system, payload.value);
        }

        [Command(requiresAuthority = false)]
        private void CmdModifySystemHealth(int targetObjectId, string data)
        {
            if (spawnedObject.Id != targetObjectId) return;
            
            if (!JsonHelper.TryDeserializeObject<SetOrModifySystemHealthCue>(data, out var payload))
            {
                Debug.LogError($"[{nameof(SystemHealthState)}] Failed to parse Modify System Health cue: {data}");
                return;
            }
            
            // A positive value heals and a negative one damages; the result is clamped, and an
            // unknown system id leaves everything unchanged.
            systemHealthController.ModifySystemHealth(payload.system, payload.value);
        }

        [Command(requiresAuthority = false)]
        private void CmdModifyRandomSystemHealth(int targetObjectId, string data)
        {
            if (spawnedObject.Id != targetObjectId) return;
            
            if (!JsonHelper.TryDeserializeObject<MultipurposeFloatValueCue>(data, out var payload))
            {
                Debug.LogError($"[{nameof(SystemHealthState)}] Failed to parse Modify Random System Health cue: {data}");
                return;
            }
            
            // Only one system changes: a positive value heals one that is below full, a negative
            // value damages one above 1, and zero does nothing.
            systemHealthController.ModifyRandomSystemHealth(payload.value);
        }

        [Command(requiresAuthority = false)]
        private void CmdModifyAllSystemsHealth(int targetObjectId, string data)
        {
            if (spawnedObject.Id != targetObjectId) return;
            
            if (!JsonHelper.TryDeserializeObject<MultipurposeFloatValueCue>(data, out var payload))
            {
                Debug.LogError($"[{nameof(SystemHealthState)}] Failed to parse Modify All Systems' Health cue: {data}");
                return;
            }
            
            // The same delta is added to every system, each clamped on its own.
            systemHealthController.ModifyAllSystemsHealth(payload.value);
        }
    }
}
