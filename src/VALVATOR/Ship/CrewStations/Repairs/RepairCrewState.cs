/*
 * Networked repair-crew state of one ship: per-crew assignment, status and help-request
 * dictionaries plus a synced repair speed. Scripting cues arrive as global signals carrying a
 * target object id and a JSON payload. Each command drops cues meant for other objects, parses the
 * payload and hands the request to the repair controller. The server-side setters upsert into the
 * dictionaries, and Initialize resets them and the speed from the repairs config.
 */
using System;
using deVoid.Utils;
using VALVATOR.Config;
using VALVATOR.CoreTypes;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.Networking;
using VALVATOR.Scripting;
using Template.Scripts.Utilities;
using Mirror;
using UnityEngine;

namespace VALVATOR.Ship.CrewStations.Repairs
{
    public class RepairCrewState : NetworkBehaviour
    {
        /// <summary>
        /// Its Id decides which cues this component accepts and tags each dispatched signal.
        /// </summary>
        [SerializeField] private IdentifiableObject spawnedObject;
        [SerializeField] private RepairControllerBase repairController;
        [SerializeField] private SyncDictionaryString crewAssignmentDictionary; // crew id => system id ("" when idle)
        [SerializeField] private SyncDictionaryString crewStatusDictionary; // crew id => RepairCrewStatus name
        /// <summary>
        /// Crew id to whether that crew has asked for help; crews absent from it count as not
        /// requesting.
        /// </summary>
        [SerializeField] private SyncDictionaryBool crewHelpRequestedDictionary;

        /// <summary>
        /// Written only on the server in this class; the hook turns each synced change into a
        /// RepairSpeedChangedSignal.
        /// </summary>
        [SyncVar(hook = nameof(RepairSpeedChangedHook))]
        [SerializeField] private float repairSpeed;

        /// <summary>
        /// JSON payload of the assign cue: which crew goes to which system.
        /// </summary>
        [Serializable]
        public class AssignRepairCrewCue
        {
            public string crewId;
            public string system;
        }

        [Serializable]
        public class RepairCrewIdCue
        {
            public string crewId;
        }

        private void Awake()
        {
            Signals.Get<AssignRepairCrewCommandSignal>().AddListener(CmdAssignRepairCrew);
            Signals.Get<FulfillHelpRequestCommandSignal>().AddListener(CmdFulfillHelpRequest);
            Signals.Get<SetRepairSpeedCommandSignal>().AddListener(CmdSetRepairSpeed);
            Signals.Get<RefreshHookSignal>().AddListener(RefreshHooks);
        }

        private void OnDestroy()
        {
            Signals.Get<AssignRepairCrewCommandSignal>().RemoveListener(CmdAssignRepairCrew);
            Signals.Get<FulfillHelpRequestCommandSignal>().RemoveListener(CmdFulfillHelpRequest);
            Signals.Get<SetRepairSpeedCommandSignal>().RemoveListener(CmdSetRepairSpeed);
            Signals.Get<RefreshHookSignal>().RemoveListener(RefreshHooks);
        }

        private void RefreshHooks(int targetObjectId)
        {
            // RefreshHookSignal reaches every listener, so the id check limits the replay to the
            // requested object.
            if (spawnedObject.Id != targetObjectId) return;

            RepairSpeedChangedHook(repairSpeed, repairSpeed);
        }

        [Server]
        internal void Initialize(RepairsConfig config)
        {
            // Clearing first means only entries added after Initialize exist.
            crewAssignmentDictionary.Clear();
            crewStatusDictionary.Clear();
            crewHelpRequestedDictionary.Clear();
            repairSpeed = config.repairAmountPerSecond;
        }

        [Server]
        public void SetRepairCrewAssignment(string crewId, string systemId)
        {
            // Upsert: Set for a known crew, Add for a new one. The status and help-flag setters
            // follow the same pattern.
            if (crewAssignmentDictionary.ContainsKey(crewId))
                crewAssignmentDictionary.Set(crewId, systemId);
            else
                crewAssignmentDictionary.Add(crewId, systemId);
        }

        [Server]
        public void SetRepairCrewStatus(string crewId, string status)
        {
            if (crewStatusDictionary.ContainsKey(crewId))
                crewStatusDictionary.Set(crewId, status);
            else
                crewStatusDictionary.Add(crewId, status);
        }

        [Server]
        public void SetRepairCrewHelpRequested(string crewId, bool requested)
        {
            if (crewHelpRequestedDictionary.ContainsKey(crewId))
                crewHelpRequestedDictionary.Set(crewId, requested);
            else
                crewHelpRequestedDictionary.Add(crewId, requested);
        }

        public bool IsRepairCrewHelpRequested(string crewId)
        {
            // An unknown crew id yields false.
            return crewHelpRequestedDictionary.TryGet(crewId, out var requested) && requested;
        }

        /// <summary>
        /// requiresAuthority = false lets any client send it, and the body runs on the server.
        /// </summary>
        [Command(requiresAuthority = false)]
        private void CmdAssignRepairCrew(int targetObjectId, string data)
        {
            if (spawnedObject.Id != targetObjectId) return;

            if (!JsonHelper.TryDeserializeObject<AssignRepairCrewCue>(data, out var cue))
            {
                Debug.LogError($"[{nameof(RepairCrewState)}] Failed to parse Assign Repair Crew cue: {data}");
                return;
            }

            // Argument order is system first, then crew id, the reverse of the cue's field order.
            repairController.AssignRepairCrew(cue.system, cue.crewId);
        }

        [Command(requiresAuthority = false)]
        private void CmdFulfillHelpRequest(int targetObjectId, string data)
        {
            if (spawnedObject.Id != targetObjectId) return;

            if (!JsonHelper.TryDeserializeObject<RepairCrewIdCue>(data, out var cue))
            {
                Debug.LogError($"[{nameof(RepairCrewState)}] Failed to parse Fulfill Help Request cue: {data}");
                return;
            }

            repairController.FulfillRepairCrewHelpRequest(cue.crewId);
        }

        [Command(requiresAuthority = false)]
        private void CmdSetRepairSpeed(int targetObjectId, string data)
        {
            if (spawnedObject.Id != targetObjectId) return;

            if (!JsonHelper.TryDeserializeObject<MultipurposeFloatValueCue>(data, out var cue))
            {
                Debug.LogError($"[{nameof(RepairCrewState)}] Failed to parse Set Repair Speed cue: {data}");
                return;
            }

            // The controller is updated first, then the SyncVar, whose change is what clients
            // receive.
            repairController.SetRepairSpeed(cue.value);
            repairSpeed = cue.value;
        }

        private void RepairSpeedChangedHook(float oldValue, float newValue)
        {
            Signals.Get<RepairSpeedChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        }
    }
}
