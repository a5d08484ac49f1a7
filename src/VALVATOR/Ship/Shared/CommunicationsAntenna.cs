/*
 * Tracks which spawned characters broadcast a comm signal and which of those are close enough to
 * the assigned ship to reach, and raises events when either set changes. Global signals (comm
 * signal, identification, despawn, range changes) arrive through static Signals listeners
 * registered in Awake. Once the ship gets its id, every existing SpawnedObject is replayed through
 * OnCommSignalChanged and a repeating range loop starts. allCommTargets holds every signalling
 * target by id, and commTargetsInRange is the part of it that the loop refreshes about once a
 * second. The single selection is dropped in LateUpdate whenever it leaves range.
 */
using VALVATOR.CoreTypes;
using deVoid.Utils;
using VALVATOR.NPCs;
using System;
using System.Collections.Generic;
using UnityEngine;
using AYellowpaper.SerializedCollections;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.NPCs.Spawning;
using EditorAttributes;
using Cysharp.Threading.Tasks;
namespace VALVATOR.Ship.Shared
{
    public class CommunicationsAntenna : MonoBehaviour
    {
        [SerializeField]
        protected AssignedShip assignedShip;

        [SerializeField]
        [Space(10)]
        protected SerializedDictionary<int, SpawnedObject> allCommTargets = new();

        [SerializeField]
        protected SerializedDictionary<int, SpawnedObject> commTargetsInRange = new();

        [Space(10)]
        [SerializeField]
        private float maxCommRange = 3000f;

        /// <summary>
        /// May be set above maxCommRange; readers go through CurrentCommRange, which clamps it, so
        /// 5000 with a max of 3000 reads as 3000.
        /// </summary>
        [SerializeField]
        private float currentCommRange = 3000f;

        [SerializeField]
        [ReadOnly]
        private int selectedObjectId = -1;

        [Space(10)]
        [ReadOnly]
        [SerializeField]
        private SpawnedObject selectedObject;

        public event Action<SpawnedObject> OnCommSignalAddedEvent;
        public event Action<SpawnedObject> OnCommSignalRemovedEvent;
        public event Action<SpawnedObject> OnCommSignalInRangeAddedEvent;
        public event Action<SpawnedObject> OnCommSignalInRangeRemovedEvent;
        public event Action<SpawnedObject> OnCharacterSelectedEvent;

        public AssignedShip AssignedShip => assignedShip;
        public float MaxCommRange => maxCommRange;
        public float CurrentCommRange => Mathf.Clamp(currentCommRange, 0, maxCommRange);
        public SpawnedObject SelectedObject => selectedObject;

        /// <summary>
        /// Milliseconds between range refreshes in SlowUpdateAsync.
        /// </summary>
        const int SlowUpdateInterval = 1000;
        /// <summary>
        /// Frames waited before the first range refresh.
        /// </summary>
        const int SlowUpdateFrameStagger = 11;
        /// <summary>
        /// Resolved in OnIdSet; while it is null, IsWithinCommRange reports nothing in range.
        /// </summary>
        SpawnedObject _assignedShipSpawnedObject;

        private void Awake()
        {
            Signals.Get<CharacterCommSignalChangedSignal>().AddListener(OnCommSignalChanged);
            Signals.Get<CharacterIdentifiedByChangedSignal>().AddListener(OnIdentifiedByChanged);
            Signals.Get<CharacterDespawnedSignal>().AddListener(OnCharacterDespawned);

            Signals.Get<CurrentCommRangeChangedSignal>().AddListener(CurrentCommRangeChanged);
            Signals.Get<MaxCommRangeChangedSignal>().AddListener(MaxCommRangeChanged);

            // Target tracking and the range loop only begin once the ship has an id.
            assignedShip.OnIdSet += OnIdSet;
        }

        private void OnDestroy()
        {
            Signals.Get<CharacterCommSignalChangedSignal>().RemoveListener(OnCommSignalChanged);
            Signals.Get<CharacterIdentifiedByChangedSignal>().RemoveListener(OnIdentifiedByChanged);
            Signals.Get<CharacterDespawnedSignal>().RemoveListener(OnCharacterDespawned);

            Signals.Get<CurrentCommRangeChangedSignal>().RemoveListener(CurrentCommRangeChanged);
            Signals.Get<MaxCommRangeChangedSignal>().RemoveListener(MaxCommRangeChanged);

            assignedShip.OnIdSet -= OnIdSet;
        }

        private void LateUpdate()
        {
            ReleaseSelectionIfOutOfRange();
        }

        private void OnIdSet(int id)
        {
            _assignedShipSpawnedObject = SpawnedObject.GetSpawnedObjectById(id);

            var allSpawnedCharacters = FindObjectsByType<SpawnedObject>();
            foreach (var spawnedCharacter in allSpawnedCharacters)
            {
                // A character with no state counts as having no signal, which does nothing for an
                // id not already tracked.
                var commSignal = spawnedCharacter.CharacterState?.CommSignal ?? false;
                OnCommSignalChanged(spawnedCharacter.Id, commSignal);
            }

            // The loop runs until this component is destroyed.
            SlowUpdateAsync().Forget();
        }

        private async UniTaskVoid SlowUpdateAsync()
        {
            // Cancels the pending delays when this component is destroyed, which ends the loop.
            var token = this.GetCancellationTokenOnDestroy();
            await UniTask.DelayFrame(SlowUpdateFrameStagger, cancellationToken: token);

            while (!token.IsCancellationRequested)
            {
                UpdateSignalsBasedOnCommRange();
                await UniTask.Delay(SlowUpdateInterval, cancellationToken: token);
            }
        }

        /// <summary>
        /// Events fire only on a transition, so a target staying in or out of range raises nothing
        /// on later passes.
        /// </summary>
        private void UpdateSignalsBasedOnCommRange()
        {
            foreach (var commTarget in allCommTargets.Values)
            {
                if (IsWithinCommRange(commTarget))
                {
                    if (!commTargetsInRange.ContainsKey(commTarget.Id))
                    {
                        commTargetsInRange.Add(commTarget.Id, commTarget);
                        OnCommSignalInRangeAddedEvent?.Invoke(commTarget);
                    }
                }
                else if (commTargetsInRange.ContainsKey(commTarget.Id))
                {
                    commTargetsInRange.Remove(commTarget.Id);
                    OnCommSignalInRangeRemovedEvent?.Invoke(commTarget);
                }
            }
        }

        /// <summary>
        /// Handles live signal changes and the replay from OnIdSet alike.
        /// </summary>
        private void OnCommSignalChanged(int id, bool commSignal)
        {
            // Signals before the ship has an id are dropped; the replay in OnIdSet catches up.
            if (assignedShip.Id == -1) { return; }

            // Losing the signal is handled like a despawn: the target leaves both sets and any
            // selection of it is cleared.
            if (!commSignal && allCommTargets.ContainsKey(id))
            {
                OnCharacterDespawned(id);
                return;
            }

            var newSpawned = SpawnedObject.GetSpawnedObjectById(id);
            if (newSpawned == null) { return; }
            if (newSpawned.Id == -1) { return; }
            // The ship never lists itself as a target.
            if (newSpawned.Id == assignedShip.Id) { return; }
            // A repeated true signal for a tracked id adds nothing.
            if (allCommTargets.ContainsKey(id)) { return; }

            var characterState = newSpawned.CharacterState;
            if (characterState == null) { return; }

            // A new target joins commTargetsInRange only on the next range refresh, not here.
            if (characterState.CommSignal)
            {
                allCommTargets.Add(id, newSpawned);
                OnCommSignalAddedEvent?.Invoke(newSpawned);
            }
        }

        private void ReleaseSelectionIfOutOfRange()
        {
            if (selectedObject == null || selectedObject.transform == null) { return; }

            if (!IsWithinCommRange(selectedObject))
            {
                SelectCharacter(null);
            }
        }

        /// <summary>
        /// Compares squared lengths to skip a square root. Example: CurrentCommRange 3000 with
        /// Detectability 0.5 gives 1500, so a target 1400 away is in range (1,960,000 &lt;=
        /// 2,250,000) and one 1600 away is not.
        /// </summary>
        private bool IsWithinCommRange(SpawnedObject other)
        {
            if (_assignedShipSpawnedObject == null) { return false; }

            var shipPosition = _assignedShipSpawnedObject.transform.position;
            var sqrDistance = (other.transform.position - shipPosition).sqrMagnitude;
            var effectiveRange = CurrentCommRange * other.CharacterState.Detectability;
            float rangeSqr = effectiveRange * effectiveRange;
            return sqrDistance <= rangeSqr;
        }

        /// <summary>
        /// Selecting the same object again raises OnCharacterSelectedEvent, so listeners can
        /// refresh for the new identification.
        /// </summary>
        private void OnIdentifiedByChanged(int id, List<int> newIdentifiedBy)
        {
            if (selectedObjectId == id)
            {
                SelectCharacter(SpawnedObject.GetSpawnedObjectById(id));
            }
        }

        /// <summary>
        /// Order: selection cleared first, then the in-range removal event if it was in range, then
        /// the general removal event.
        /// </summary>
        private void OnCharacterDespawned(int id)
        {
            if (!allCommTargets.ContainsKey(id)) { return; }

            if (id == selectedObjectId)
            {
                SelectCharacter(null);
            }

            var previousCharacter = allCommTargets[id];
            allCommTargets.Remove(id);
            if (commTargetsInRange.Remove(id)) { OnCommSignalInRangeRemovedEvent?.Invoke(previousCharacter); }
            OnCommSignalRemovedEvent?.Invoke(previousCharacter);
        }

        /// <summary>
        /// selectedObject is set before the event fires, so listeners reading SelectedObject see
        /// the new value; null clears the selection and resets the id to -1.
        /// </summary>
        public void SelectCharacter(SpawnedObject selection)
        {
            selectedObject = selection;
            OnCharacterSelectedEvent?.Invoke(selection);

            if (selection != null)
            {
                selectedObjectId = selection.Id;
                return;
            }

            selectedObjectId = -1;
        }

        /// <summary>
        /// Range signals are broadcast for any object, so only those for this ship apply; the value
        /// is stored unclamped and clamped on read.
        /// </summary>
        private void CurrentCommRangeChanged(int targetObjectId, float value)
        {
            if (assignedShip.Id != targetObjectId) { return; }

            currentCommRange = value;
        }

        private void MaxCommRangeChanged(int targetObjectId, float value)
        {
            if (assignedShip.Id != targetObjectId) { return; }

            maxCommRange = value;
        }
    }
}
