/*
 * Keeps a ship's reactor state in network-synced fields and passes power commands on to a
 * PowerController. Each command signal carries a target object id and a JSON payload. Every
 * PowerState hears every signal, but it acts only when the id matches its spawnedObject: it parses
 * the payload and then forwards the value to the controller. Server-side setters write the synced
 * fields. When a hooked field changes, the change is sent out again as a signal tagged with the
 * object id, so UI code listens for signals rather than reading this component.
 */
using deVoid.Utils;
using VALVATOR.CoreTypes;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.Scripting;
using Template.Scripts.Utilities;
using Mirror;
using UnityEngine;

namespace VALVATOR.Ship.Systems
{
    public class PowerState : NetworkBehaviour
    {
        /// <summary>
        /// Supplies the id that every incoming signal is matched against and that every outgoing
        /// signal carries.
        /// </summary>
        [SerializeField] private IdentifiableObject spawnedObject;
        [SerializeField] private PowerController powerController;

        /// <summary>
        /// Hook names go through nameof, and each hook must take (old, new) of the field's own
        /// type. A hook with any other signature is not found and never runs.
        /// </summary>
        [SyncVar(hook = nameof(BlowoutNameChangedHook))]
        [SerializeField] private string blowoutName;
        [SyncVar(hook = nameof(ReactorTemperatureChangedHook))]
        [SerializeField] private float reactorTemperature;
        [SyncVar(hook = nameof(ShowBlowoutWarningChangedHook))]
        [SerializeField] private bool showBlowoutWarning;
        [SyncVar(hook = nameof(BlowoutWarningSecondsChangedHook))]
        [SerializeField] private float blowoutWarningSeconds;
        /// <summary>
        /// This field has no hook, so changing it sends no signal, and RefreshHooks does not send
        /// it again.
        /// </summary>
        [SyncVar]
        [SerializeField] private bool reactorBlownOut;

        private void Awake()
        {
            // Signals are global, so every PowerState hears each command. The matching removals in
            // OnDestroy stop a destroyed instance from still being called.
            Signals.Get<SetSystemPowerLevelCommandSignal>().AddListener(CmdSetSystemPowerLevel);
            Signals.Get<ModifySystemPowerLevelCommandSignal>().AddListener(CmdModifySystemPowerLevel);
            Signals.Get<SetReactorTemperatureCommandSignal>().AddListener(CmdSetReactorTemperature);
            Signals.Get<BlowoutReactorCommandSignal>().AddListener(CmdBlowoutReactor);
            Signals.Get<RefreshHookSignal>().AddListener(RefreshHooks);
        }

        private void OnDestroy()
        {
            Signals.Get<SetSystemPowerLevelCommandSignal>().RemoveListener(CmdSetSystemPowerLevel);
            Signals.Get<ModifySystemPowerLevelCommandSignal>().RemoveListener(CmdModifySystemPowerLevel);
            Signals.Get<SetReactorTemperatureCommandSignal>().RemoveListener(CmdSetReactorTemperature);
            Signals.Get<BlowoutReactorCommandSignal>().RemoveListener(CmdBlowoutReactor);
            Signals.Get<RefreshHookSignal>().RemoveListener(RefreshHooks);
        }

        /// <summary>
        /// Calls each hook with the current value as both old and new, which sends the current
        /// state again for the matching object. A listener that subscribed after the values last
        /// changed gets them this way.
        /// </summary>
        private void RefreshHooks(int targetObjectId)
        {
            if (spawnedObject.Id != targetObjectId) return;

            BlowoutNameChangedHook(blowoutName, blowoutName);
            ReactorTemperatureChangedHook(reactorTemperature, reactorTemperature);
            ShowBlowoutWarningChangedHook(showBlowoutWarning, showBlowoutWarning);
            BlowoutWarningSecondsChangedHook(blowoutWarningSeconds, blowoutWarningSeconds);
        }

        /// <summary>
        /// Assigning a value equal to the current one raises no hook, because a hook runs only when
        /// the value it last saw changes.
        /// </summary>
        [Server] public void SetBlowoutName(string value) => blowoutName = value;
        [Server] public void SetReactorTemperature(float value) => reactorTemperature = value;
        [Server] public void SetBlowoutWarning(bool value) => showBlowoutWarning = value;
        [Server] public void SetBlowoutWarningSeconds(float value) => blowoutWarningSeconds = value;
        [Server] public void SetReactorBlowout(bool value) => reactorBlownOut = value;

        /// <summary>
        /// requiresAuthority = false lets this command come from a client that does not own this
        /// object.
        /// </summary>
        [Command(requiresAuthority = false)]
        private void CmdSetSystemPowerLevel(int targetObjectId, string data)
        {
            if (spawnedObject.Id != targetObjectId) return;

            // The payload type is shared with the system-health cues. A payload that fails to
            // parse is logged, and nothing changes.
            if (!JsonHelper.TryDeserializeObject<SystemHealthState.SetOrModifySystemHealthCue>(data, out var payload))
            {
                Debug.LogError($"[{nameof(PowerState)}] Failed to parse Set System Power Level cue: {data}");
                return;
            }

            powerController.SetSystemPowerLevel(payload.system, payload.value);
        }

        [Command(requiresAuthority = false)]
        private void CmdModifySystemPowerLevel(int targetObjectId, string data)
        {
            if (spawnedObject.Id != targetObjectId) return;

            if (!JsonHelper.TryDeserializeObject<SystemHealthState.SetOrModifySystemHealthCue>(data, out var payload))
            {
                Debug.LogError($"[{nameof(PowerState)}] Failed to parse Modify System Power Level cue: {data}");
                return;
            }

            // Differs from CmdSetSystemPowerLevel only in calling ModifySystemPowerLevel with the
            // same system and value.
            powerController.ModifySystemPowerLevel(payload.system, payload.value);
        }

        [Command(requiresAuthority = false)]
        private void CmdSetReactorTemperature(int targetObjectId, string data)
        {
            if (spawnedObject.Id != targetObjectId) return;

            // The temperature payload is a single float value.
            if (!JsonHelper.TryDeserializeObject<MultipurposeFloatValueCue>(data, out var payload))
            {
                Debug.LogError($"[{nameof(PowerState)}] Failed to parse Set Reactor Temperature cue: {data}");
                return;
            }

            powerController.SetReactorTemperature(payload.value);
        }

        [Command(requiresAuthority = false)]
        private void CmdBlowoutReactor(int targetObjectId, string data)
        {
            if (spawnedObject.Id != targetObjectId) return;

            if (!JsonHelper.TryDeserializeObject<MultipurposeBoolValueCue>(data, out var payload))
            {
                Debug.LogError($"[{nameof(PowerState)}] Failed to parse Blowout Reactor cue: {data}");
                return;
            }

            // The parsed bool is passed on as is, so a false value also reaches the controller.
            powerController.BlowoutReactor(payload.value);
        }

        private void BlowoutNameChangedHook(string oldValue, string newValue)
        {
            // The old value is ignored; listeners get only the object id and the new value.
            Signals.Get<ReactorBlowoutNameChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        }

        private void ReactorTemperatureChangedHook(float oldValue, float newValue)
        {
            Signals.Get<ReactorTemperatureChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        }

        private void ShowBlowoutWarningChangedHook(bool oldValue, bool newValue)
        {
            Signals.Get<ReactorShowBlowoutWarningChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        }

        private void BlowoutWarningSecondsChangedHook(float oldValue, float newValue)
        {
            Signals.Get<ReactorBlowoutWarningSecondsChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        }
    }
}
