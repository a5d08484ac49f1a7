/*
 * Holds a spawned object's networked name, classification, description, size, detectability and
 * comm signal, plus the id lists of ships that identified or deep-scanned it. The server fills
 * these from a CharacterConfig in Initialize. Later, set-command signals pass cue data to Mirror
 * commands, which parse it through the spawned object and assign the field. Mirror syncs each
 * field to clients, where hooks rebroadcast changes as signals keyed by the spawned object's id.
 * Detectability has no hook, so no signal announces its changes.
 */
using System.Collections.Generic;
using deVoid.Utils;
using Mirror;
using UnityEngine;
using VALVATOR.Config;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.NPCs.Spawning;
using VALVATOR.Scripting;
using VALVATOR.Scripting.Cues;

namespace VALVATOR.NPCs
{
    // Name, size and sensor details of a spawned object.
    public class CharacterStateBase : NetworkBehaviour
    {
        /// <summary>
        /// Parses every incoming cue and supplies the id that each dispatched signal carries, so it
        /// must be assigned on the prefab.
        /// </summary>
        [SerializeField] protected SpawnedObject spawnedObject;

        [SyncVar(hook = nameof(OnNameChanged)), SerializeField] private string characterName;
        [SyncVar(hook = nameof(OnClassificationChanged)), SerializeField] private string classification;
        [SyncVar(hook = nameof(OnDescriptionChanged)), SerializeField] private string description;
        /// <summary>
        /// Size and detectability start at 1 until Initialize or a command replaces them.
        /// </summary>
        [SyncVar(hook = nameof(OnSizeChanged)), SerializeField] private float size = 1f;
        [SyncVar, SerializeField] private float detectability = 1f;
        [SyncVar(hook = nameof(OnCommSignalChanged)), SerializeField] private bool commSignal;
        /// <summary>
        /// A list SyncVar is marked for sync only when the field is reassigned. The set commands
        /// therefore store a new list instead of editing the old one.
        /// </summary>
        [SyncVar(hook = nameof(OnIdentifiedByChanged))] private List<int> identifiedBy = new();
        [SyncVar(hook = nameof(OnDeepScannedByChanged))] private List<int> deepScannedBy = new();

        public string CharacterName => characterName;
        public string Classification => classification;
        public string Description => description;
        public float Size => size;
        public float Detectability => detectability;
        public bool CommSignal => commSignal;
        /// <summary>
        /// Returns the stored list itself. Adding to it reaches no client and fires no hook.
        /// </summary>
        public List<int> IdentifiedBy => identifiedBy;
        public List<int> DeepScannedBy => deepScannedBy;

        /// <summary>
        /// Each listener is a command method. A dispatch on a client thus becomes a call sent to
        /// the server.
        /// </summary>
        protected virtual void Awake()
        {
            Signals.Get<CharacterSetNameCommandSignal>().AddListener(CmdSetName);
            Signals.Get<CharacterSetClassificationCommandSignal>().AddListener(CmdSetClassification);
            Signals.Get<CharacterSetDescriptionCommandSignal>().AddListener(CmdSetDescription);
            Signals.Get<CharacterSetSizeCommandSignal>().AddListener(CmdSetSize);
            Signals.Get<CharacterSetDetectabilityCommandSignal>().AddListener(CmdSetDetectability);
            Signals.Get<CharacterSetCommSignalCommandSignal>().AddListener(CmdSetCommSignal);
            Signals.Get<CharacterSetIdentifiedByCommandSignal>().AddListener(CmdSetIdentifiedBy);
            Signals.Get<CharacterSetDeepScannedByCommandSignal>().AddListener(CmdSetDeepScannedBy);
        }

        /// <summary>
        /// Mirrors Awake one for one. Subclasses that override these must call base to keep the
        /// pairs intact.
        /// </summary>
        protected virtual void OnDestroy()
        {
            Signals.Get<CharacterSetNameCommandSignal>().RemoveListener(CmdSetName);
            Signals.Get<CharacterSetClassificationCommandSignal>().RemoveListener(CmdSetClassification);
            Signals.Get<CharacterSetDescriptionCommandSignal>().RemoveListener(CmdSetDescription);
            Signals.Get<CharacterSetSizeCommandSignal>().RemoveListener(CmdSetSize);
            Signals.Get<CharacterSetDetectabilityCommandSignal>().RemoveListener(CmdSetDetectability);
            Signals.Get<CharacterSetCommSignalCommandSignal>().RemoveListener(CmdSetCommSignal);
            Signals.Get<CharacterSetIdentifiedByCommandSignal>().RemoveListener(CmdSetIdentifiedBy);
            Signals.Get<CharacterSetDeepScannedByCommandSignal>().RemoveListener(CmdSetDeepScannedBy);
        }

        /// <summary>
        /// Mirror's [Server] keeps this from running on clients. The values assigned here reach
        /// clients through the SyncVars.
        /// </summary>
        [Server]
        public void Initialize(CharacterConfig config)
        {
            characterName = config.name;
            classification = config.classification;
            description = config.description;
            size = config.size;
            detectability = config.detectability;
            commSignal = config.commSignal;
        }

        /// <summary>
        /// requiresAuthority = false lets any client invoke this, not only the object's owner.
        /// </summary>
        [Command(requiresAuthority = false)]
        private void CmdSetName(int targetObjectId, string data)
        {
            // Each instance hears every dispatch of this signal. The field changes only when
            // TryParseCue returns true for the given id and data.
            if (spawnedObject.TryParseCue(targetObjectId, data, out MultipurposeStringValueCue cue)) characterName = cue.value;
        }

        [Command(requiresAuthority = false)]
        private void CmdSetClassification(int targetObjectId, string data)
        {
            if (spawnedObject.TryParseCue(targetObjectId, data, out MultipurposeStringValueCue cue)) classification = cue.value;
        }

        [Command(requiresAuthority = false)]
        private void CmdSetDescription(int targetObjectId, string data)
        {
            if (spawnedObject.TryParseCue(targetObjectId, data, out MultipurposeStringValueCue cue)) description = cue.value;
        }

        [Command(requiresAuthority = false)]
        private void CmdSetSize(int targetObjectId, string data)
        {
            // Negative sizes clamp to zero: -2 becomes 0, while 3.5 stays 3.5.
            if (spawnedObject.TryParseCue(targetObjectId, data, out MultipurposeFloatValueCue cue)) size = Mathf.Max(0f, cue.value);
        }

        [Command(requiresAuthority = false)]
        private void CmdSetDetectability(int targetObjectId, string data)
        {
            if (spawnedObject.TryParseCue(targetObjectId, data, out MultipurposeFloatValueCue cue)) detectability = Mathf.Max(0f, cue.value);
        }

        [Command(requiresAuthority = false)]
        private void CmdSetCommSignal(int targetObjectId, string data)
        {
            if (spawnedObject.TryParseCue(targetObjectId, data, out MultipurposeBoolValueCue cue)) commSignal = cue.value;
        }

        // Data: { "value": [ids of the ships that identified this object] }
        [Command(requiresAuthority = false)]
        private void CmdSetIdentifiedBy(int targetObjectId, string data)
        {
            // A missing or null list in the cue becomes an empty list, so a set never stores null.
            if (spawnedObject.TryParseCue(targetObjectId, data, out ValueObject<List<int>> cue)) identifiedBy = cue.value ?? new();
        }

        [Command(requiresAuthority = false)]
        private void CmdSetDeepScannedBy(int targetObjectId, string data)
        {
            if (spawnedObject.TryParseCue(targetObjectId, data, out ValueObject<List<int>> cue)) deepScannedBy = cue.value ?? new();
        }

        /// <summary>
        /// The hooks pass only the new value, tagged with this object's id. The old value is
        /// dropped.
        /// </summary>
        private void OnNameChanged(string oldValue, string newValue) => Signals.Get<CharacterNameChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        private void OnClassificationChanged(string oldValue, string newValue) => Signals.Get<CharacterClassificationChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        private void OnDescriptionChanged(string oldValue, string newValue) => Signals.Get<CharacterDescriptionChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        private void OnSizeChanged(float oldValue, float newValue) => Signals.Get<CharacterSizeChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        private void OnCommSignalChanged(bool oldValue, bool newValue) => Signals.Get<CharacterCommSignalChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        /// <summary>
        /// Listeners receive the synced list itself, not a copy made here.
        /// </summary>
        private void OnIdentifiedByChanged(List<int> oldValue, List<int> newValue) => Signals.Get<CharacterIdentifiedByChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        private void OnDeepScannedByChanged(List<int> oldValue, List<int> newValue) => Signals.Get<CharacterDeepScannedByChangedSignal>().Dispatch(spawnedObject.Id, newValue);
    }
}
