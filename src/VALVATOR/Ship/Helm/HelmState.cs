/*
 * Listens for reorient cues and levels this ship's transform when the cue's target id matches.
 */
using deVoid.Utils;
using VALVATOR.CoreTypes;
using VALVATOR.CoreTypes.Messaging;
using Mirror;
using UnityEngine;

namespace VALVATOR.Ship.Helm
{
    public class HelmState : NetworkBehaviour
    {
        [SerializeField] private IdentifiableObject spawnedObject;

        private void Awake()
        {
            Signals.Get<ReorientCommandSignal>().AddListener(CmdReorient);
        }

        private void OnDestroy()
        {
            Signals.Get<ReorientCommandSignal>().RemoveListener(CmdReorient);
        }

        // Stands the ship upright: pitch and roll back to zero, heading kept.
        [Command(requiresAuthority = false)]
        private void CmdReorient(int targetObjectId)
        {
            // Every HelmState gets the signal, so each filters on its own object id.
            if (spawnedObject.Id != targetObjectId) return;

            // For example, Euler angles (15, 90, -10) become (0, 90, 0).
            transform.rotation = Quaternion.Euler(0f, transform.rotation.eulerAngles.y, 0f);
        }
    }
}
