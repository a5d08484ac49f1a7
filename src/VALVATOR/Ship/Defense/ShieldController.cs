/*
 * Per-ship shields: a synced on/off flag plus four quadrant levels. The flag changes through a
 * scripting cue and is rebroadcast by its hook. The quadrant levels are plain serialized fields
 * held wherever the code runs, and the equalize cue redistributes them on the server. The
 * normalized getters divide each quadrant by ShieldConstants.MaxIndividualShieldLevel.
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
    public class ShieldController : NetworkBehaviour
    {
        [SerializeField] private IdentifiableObject spawnedObject;

        [SyncVar(hook = nameof(ShieldsUpChangedHook))]
        [SerializeField] private bool shieldsUp = true;

        /// <summary>
        /// Each quadrant starts at a quarter of ShieldConstants.MaxTotalShieldLevel, so the four
        /// start out summing to that total.
        /// </summary>
        [Header("Shield levels (0 to ShieldConstants.MaxIndividualShieldLevel)")]
        [SerializeField] private float frontShields = ShieldConstants.MaxTotalShieldLevel / 4f;
        [SerializeField] private float backShields = ShieldConstants.MaxTotalShieldLevel / 4f;
        [SerializeField] private float rightShields = ShieldConstants.MaxTotalShieldLevel / 4f;
        [SerializeField] private float leftShields = ShieldConstants.MaxTotalShieldLevel / 4f;

        public bool ShieldsUp => shieldsUp;

        /// <summary>
        /// A quadrant at MaxIndividualShieldLevel reads 1, and one at half of it reads 0.5.
        /// </summary>
        public float GetNormalizedFrontShields() => frontShields / ShieldConstants.MaxIndividualShieldLevel;
        public float GetNormalizedBackShields() => backShields / ShieldConstants.MaxIndividualShieldLevel;
        public float GetNormalizedRightShields() => rightShields / ShieldConstants.MaxIndividualShieldLevel;
        public float GetNormalizedLeftShields() => leftShields / ShieldConstants.MaxIndividualShieldLevel;

        private void Awake()
        {
            Signals.Get<SetShieldsUpCommandSignal>().AddListener(CmdSetShieldsUp);
            Signals.Get<EqualizeShieldsCommandSignal>().AddListener(CmdEqualizeShields);
            Signals.Get<RefreshHookSignal>().AddListener(RefreshHooks);
        }

        private void OnDestroy()
        {
            Signals.Get<SetShieldsUpCommandSignal>().RemoveListener(CmdSetShieldsUp);
            Signals.Get<EqualizeShieldsCommandSignal>().RemoveListener(CmdEqualizeShields);
            Signals.Get<RefreshHookSignal>().RemoveListener(RefreshHooks);
        }

        private void RefreshHooks(int targetObjectId)
        {
            if (spawnedObject.Id != targetObjectId) return;

            // Only the shields-up flag has a hook to replay; quadrant levels send no signal.
            ShieldsUpChangedHook(shieldsUp, shieldsUp);
        }

        [Command(requiresAuthority = false)]
        private void CmdSetShieldsUp(int targetObjectId, string data)
        {
            if (spawnedObject.Id != targetObjectId) return;

            if (!JsonHelper.TryDeserializeObject<MultipurposeBoolValueCue>(data, out var cue))
            {
                Debug.LogError($"[{nameof(ShieldController)}] Failed to parse Set Shields Up cue: {data}");
                return;
            }

            // Setting the SyncVar on the server syncs it to clients, where the hook dispatches
            // ShieldsUpChangedSignal.
            shieldsUp = cue.value;
        }

        // Spreads the total shield level evenly over the four quadrants.
        [Command(requiresAuthority = false)]
        private void CmdEqualizeShields(int targetObjectId, string data)
        {
            if (spawnedObject.Id != targetObjectId) return;

            // The sum is kept: front 40, back 10, right 30 and left 20 give 25 each, still 100 in
            // total.
            float level = (frontShields + backShields + rightShields + leftShields) / 4f;
            frontShields = backShields = rightShields = leftShields = level;
        }

        private void ShieldsUpChangedHook(bool oldValue, bool newValue)
        {
            Signals.Get<ShieldsUpChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        }
    }
}
