/*
 * Holds a ship's damage multiplier and damage-absorption switch as SyncVars. Both change through
 * scripting cues addressed by object id, and their hooks rebroadcast each change as a signal
 * tagged with that id. DamageMultiplier and DamageAbsorptionEnabled expose the values for reading.
 * OnImpact records the latest hit direction on the server in a plain serialized field that is not
 * synced.
 */
using deVoid.Utils;
using VALVATOR.CoreTypes;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.Scripting;
using Template.Scripts.Utilities;
using Mirror;
using UnityEngine;

namespace VALVATOR.Ship.Defense
{
    public class DefenseState : NetworkBehaviour
    {
        /// <summary>
        /// Supplies the id used for cue filtering and signal tagging.
        /// </summary>
        [SerializeField] private IdentifiableObject spawnedObject;

        [SyncVar(hook = nameof(DamageMultiplierChangedHook))]
        [SerializeField] private float damageMultiplier = 1f;
        [SyncVar(hook = nameof(DamageAbsorptionEnabledChangedHook))]
        [SerializeField] private bool damageAbsorptionEnabled;
        [SerializeField] private Vector3 lastImpactDirection;

        public float DamageMultiplier => damageMultiplier;
        public bool DamageAbsorptionEnabled => damageAbsorptionEnabled;

        private void Awake()
        {
            Signals.Get<SetDamageMultiplierCommandSignal>().AddListener(CmdSetDamageMultiplier);
            Signals.Get<CharacterSetDamageAbsorptionEnabledCommandSignal>().AddListener(CmdSetDamageAbsorptionEnabled);
            Signals.Get<RefreshHookSignal>().AddListener(RefreshHooks);
        }

        private void OnDestroy()
        {
            Signals.Get<SetDamageMultiplierCommandSignal>().RemoveListener(CmdSetDamageMultiplier);
            Signals.Get<CharacterSetDamageAbsorptionEnabledCommandSignal>().RemoveListener(CmdSetDamageAbsorptionEnabled);
            Signals.Get<RefreshHookSignal>().RemoveListener(RefreshHooks);
        }

        /// <summary>
        /// Replays both hooks with the current values, so listeners for this object can resync
        /// without a change.
        /// </summary>
        private void RefreshHooks(int targetObjectId)
        {
            if (spawnedObject.Id != targetObjectId) return;

            DamageMultiplierChangedHook(damageMultiplier, damageMultiplier);
            DamageAbsorptionEnabledChangedHook(damageAbsorptionEnabled, damageAbsorptionEnabled);
        }

        // Keeps the direction (from the ship) of the latest hit.
        [Server]
        public void OnImpact(Vector3 hitDirection)
        {
            lastImpactDirection = hitDirection;
        }

        [Command(requiresAuthority = false)]
        private void CmdSetDamageMultiplier(int targetObjectId, string data)
        {
            // Cues for another object are ignored before the payload is parsed.
            if (spawnedObject.Id != targetObjectId) return;

            if (!JsonHelper.TryDeserializeObject<MultipurposeFloatValueCue>(data, out var cue))
            {
                Debug.LogError($"[{nameof(DefenseState)}] Failed to parse Set Damage Multiplier cue: {data}");
                return;
            }

            // Assigning the SyncVar on the server is what sends the value to clients and fires the
            // hook there.
            damageMultiplier = cue.value;
        }

        [Command(requiresAuthority = false)]
        private void CmdSetDamageAbsorptionEnabled(int targetObjectId, string data)
        {
            if (spawnedObject.Id != targetObjectId) return;

            if (!JsonHelper.TryDeserializeObject<MultipurposeBoolValueCue>(data, out var cue))
            {
                Debug.LogError($"[{nameof(DefenseState)}] Failed to parse Set Damage Absorption Enabled cue: {data}");
                return;
            }

            // The bool-valued cue's value replaces the flag directly.
            damageAbsorptionEnabled = cue.value;
        }

        private void DamageMultiplierChangedHook(float oldValue, float newValue)
        {
            Signals.Get<DamageMultiplierChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        }

        /// <summary>
        /// Dispatches with this object's id so listeners can tell ships apart.
        /// </summary>
        private void DamageAbsorptionEnabledChangedHook(bool oldValue, bool newValue)
        {
            Signals.Get<CharacterDamageAbsorptionEnabledChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        }
    }
}
