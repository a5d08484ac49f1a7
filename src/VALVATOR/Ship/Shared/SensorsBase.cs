/*
 * Keeps a per-sensor registry of spawned objects keyed by id and tracks which of them is selected.
 * The registry is filled by global spawn and despawn signals and by a scan of existing objects in
 * Start. The selection changes on blip clicks that match this sensor's blip type, on
 * auto-selecting the first registered object, and on despawn; each change raises
 * OnCharacterSelectedEvent, where null means nothing is selected. Field-change signals only mark a
 * refresh when they concern the selected object, and LateUpdate turns that mark into one selection
 * event per frame. The assigned ship's id callback re-applies the own-ship rule to a selection
 * made before the id was known.
 */
using UnityEngine;
using AYellowpaper.SerializedCollections;
using System;
using System.Collections.Generic;
using System.Linq;
using VALVATOR.CoreTypes;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.NPCs.Spawning;
using Mirror;
using deVoid.Utils;
using EditorAttributes;

namespace VALVATOR.Ship.Shared
{
    /// <summary>
    /// Base class for ship sensors providing common functionality for spawned object management,
    /// selection handling, and event communication. Handles spawning/despawning, blip clicking, and selection state.
    /// </summary>
    public class SensorsBase : MonoBehaviour
    {
        [Header("Base Class References")]
        [SerializeField] protected AssignedShip assignedShip;
        [SerializeField]  private BlipType blipType; // Used for filtering click events
        
        /// <summary>
        /// When true, the first object registered while the selection is empty becomes selected.
        /// This can happen during Start's scan, before the assigned ship's id has been set.
        /// </summary>
        [SerializeField] protected bool autoSelectFirstCharacter = true;
        /// <summary>
        /// When false, SelectCharacter refuses the object whose Id equals assignedShip.Id: the
        /// selection stays empty and the selected event carries null.
        /// </summary>
        [SerializeField] protected bool allowTargetOwnShip = true;
        
        // Sensor space world scaling factor
        public const float SensorScale = 0.25f;

        public AssignedShip AssignedShip => assignedShip;

        [Space(10)]
        [SerializeField] protected SerializedDictionary<int, SpawnedObject> spawnedObjects = new SerializedDictionary<int, SpawnedObject>();
        /// <summary>
        /// In this class's code the list holds at most one entry, because SelectCharacter clears it
        /// before adding; element 0 is the primary selection.
        /// </summary>
        [SerializeField] [ReadOnly] protected List<SpawnedObject> selectedSpawnedObjects = new List<SpawnedObject>();

        public SpawnedObject SelectedObject => GetPrimarySelectedObject();
        public IReadOnlyList<SpawnedObject> SelectedObjects => selectedSpawnedObjects;

        /// <summary>
        /// Null until OnIdSet runs, then whatever SpawnedObject.GetSpawnedObjectById returns for
        /// the ship's id.
        /// </summary>
        public SpawnedObject AssignedShipSpawnedObject { get; private set; } = null;

        /// <summary>
        /// Set by RefreshSelectedCharacter and consumed in LateUpdate, so many field changes in one
        /// frame produce a single selected event.
        /// </summary>
        private bool _refreshPending;

        protected virtual void Awake()
        {
            // Every AddListener here has a matching RemoveListener in OnDestroy; when adding a
            // signal, keep both lists in step.
            Signals.Get<CharacterClickedSignal>().AddListener(OnCharacterClicked);
            Signals.Get<CharacterSpawnedSignal>().AddListener(OnCharacterSpawned);
            Signals.Get<CharacterDespawnedSignal>().AddListener(OnCharacterDespawned);

            Signals.Get<CharacterNameChangedSignal>().AddListener(OnCharacterNameChanged);
            Signals.Get<CharacterClassificationChangedSignal>().AddListener(OnCharacterClassificationChanged);
            Signals.Get<CharacterDescriptionChangedSignal>().AddListener(OnCharacterDescriptionChanged);
            Signals.Get<CharacterSensorSpriteChangedSignal>().AddListener(OnCharacterSensorSpriteChanged);
            Signals.Get<CharacterSensorSpriteColorChangedSignal>().AddListener(OnCharacterSensorSpriteColorChanged);
            Signals.Get<CharacterIdentifiedByChangedSignal>().AddListener(OnCharacterIdentifiedByChanged);
            Signals.Get<CharacterDeepScannedByChangedSignal>().AddListener(OnCharacterDeepScannedByChanged);
            Signals.Get<CharacterHealthChangedSignal>().AddListener(OnCharacterHealthChanged);
            Signals.Get<CharacterMaxHealthChangedSignal>().AddListener(OnCharacterMaxHealthChanged);
            Signals.Get<CharacterShieldsChangedSignal>().AddListener(OnCharacterShieldsChanged);
            Signals.Get<CharacterMaxShieldsChangedSignal>().AddListener(OnCharacterMaxShieldsChanged);
            Signals.Get<CharacterWeaponsPercentChangedSignal>().AddListener(OnCharacterWeaponsPercentChanged);
            Signals.Get<CharacterShieldsPercentChangedSignal>().AddListener(OnCharacterShieldsPercentChanged);
            Signals.Get<CharacterEnginesPercentChangedSignal>().AddListener(OnCharacterEnginesPercentChanged);

            // assignedShip must be assigned in the inspector, because subscribing to an event on a
            // null reference throws in Awake.
            assignedShip.OnIdSet += OnIdSet;
        }

        protected virtual void OnDestroy()
        {
            Signals.Get<CharacterClickedSignal>().RemoveListener(OnCharacterClicked);
            Signals.Get<CharacterSpawnedSignal>().RemoveListener(OnCharacterSpawned);
            Signals.Get<CharacterDespawnedSignal>().RemoveListener(OnCharacterDespawned);

            Signals.Get<CharacterNameChangedSignal>().RemoveListener(OnCharacterNameChanged);
            Signals.Get<CharacterClassificationChangedSignal>().RemoveListener(OnCharacterClassificationChanged);
            Signals.Get<CharacterDescriptionChangedSignal>().RemoveListener(OnCharacterDescriptionChanged);
            Signals.Get<CharacterSensorSpriteChangedSignal>().RemoveListener(OnCharacterSensorSpriteChanged);
            Signals.Get<CharacterSensorSpriteColorChangedSignal>().RemoveListener(OnCharacterSensorSpriteColorChanged);
            Signals.Get<CharacterIdentifiedByChangedSignal>().RemoveListener(OnCharacterIdentifiedByChanged);
            Signals.Get<CharacterDeepScannedByChangedSignal>().RemoveListener(OnCharacterDeepScannedByChanged);
            Signals.Get<CharacterHealthChangedSignal>().RemoveListener(OnCharacterHealthChanged);
            Signals.Get<CharacterMaxHealthChangedSignal>().RemoveListener(OnCharacterMaxHealthChanged);
            Signals.Get<CharacterShieldsChangedSignal>().RemoveListener(OnCharacterShieldsChanged);
            Signals.Get<CharacterMaxShieldsChangedSignal>().RemoveListener(OnCharacterMaxShieldsChanged);
            Signals.Get<CharacterWeaponsPercentChangedSignal>().RemoveListener(OnCharacterWeaponsPercentChanged);
            Signals.Get<CharacterShieldsPercentChangedSignal>().RemoveListener(OnCharacterShieldsPercentChanged);
            Signals.Get<CharacterEnginesPercentChangedSignal>().RemoveListener(OnCharacterEnginesPercentChanged);
            assignedShip.OnIdSet -= OnIdSet;
        }
        
        /// <summary>
        /// Initialize existing spawned objects on the map
        /// </summary>
        private void Start()
        {
            // Picks up objects that existed before this component subscribed to spawn signals.
            // Routing them through OnCharacterSpawned lets its duplicate check drop any that a
            // signal later reports again, and lets auto-select pick the first one found.
            var existingObjects = FindObjectsByType<SpawnedObject>();
            foreach (var obj in existingObjects)
            {
                OnCharacterSpawned(obj.Id, obj.gameObject);
            }
        }
        
        /// <summary>
        /// Handles when assignedShip is set.
        /// </summary>
        /// <param name="id"></param>
        private void OnIdSet(int id)
        {
            AssignedShipSpawnedObject = SpawnedObject.GetSpawnedObjectById(id);
            // Selected before the ship was known (auto-select on Start): the own-ship rule applies now.
            if (SelectedObject != null && SelectedObject.Id == id)
            {
                // Re-runs the selection rules on the same object. With allowTargetOwnShip false,
                // this empties the selection and raises null; otherwise it re-raises the event
                // with the same object.
                SelectCharacter(SelectedObject);
            }
        }
        
        protected virtual void LateUpdate()
        {
            // LateUpdate runs after every Update, so changes signalled during this frame's Update
            // calls are reported here. Example: health and shields both change in one frame, and
            // listeners get one selected event.
            if (_refreshPending)
            {
                // The flag is cleared before invoking, so a handler that causes another refresh
                // sets it again for the next frame instead of having it wiped.
                _refreshPending = false;
                OnCharacterSelectedEvent?.Invoke(GetPrimarySelectedObject());
            }
        }

        /// <summary>
        /// Handles when a character is spawned into the world
        /// </summary>
        /// <param name="id">Unique identifier for the character</param>
        /// <param name="spawnedGameObject">The GameObject that was spawned</param>
        private void OnCharacterSpawned(int id, GameObject spawnedGameObject)
        {
            var spawnedObject = spawnedGameObject.GetComponent<SpawnedObject>();
            // An object without the component is logged and never registered, so it can't be
            // clicked or selected.
            if (spawnedObject == null)
            {
                Debug.LogError($"[SensorsBase] Spawned object {spawnedGameObject.name} has no SpawnedObject component");
                return;
            }
            
            // A duplicate id, for example one found by Start and then signalled again, is silently
            // skipped: no spawned event and no auto-select.
            if (spawnedObjects.ContainsKey(id))
            {
                return;
            }
            
            spawnedObjects.Add(id, spawnedObject);
            // Listeners receive the spawned event before any auto-select event for the same
            // object.
            OnCharacterSpawnedEvent?.Invoke(spawnedObject);
            
            // Only the first object reaches this branch. Example: if Start finds three objects,
            // the first is selected and the other two leave it in place.
            if (autoSelectFirstCharacter && selectedSpawnedObjects.Count == 0)
            {
                SelectCharacter(spawnedObject);
            }
        }

        /// <summary>
        /// Handles when a character is despawned from the world
        /// </summary>
        /// <param name="id">Unique identifier for the character</param>
        protected virtual void OnCharacterDespawned(int id)
        {
            if (!spawnedObjects.ContainsKey(id))
            {
                // Unknown ids return early, so the despawned event fires only for objects this
                // sensor registered.
                Debug.LogWarning($"[SensorsBase] Attempted to despawn non-existent object with ID {id}");
                return;
            }
            
            var despawnedObject = spawnedObjects[id];
            spawnedObjects.Remove(id);
            
            // Raised after removal, so a listener that looks the id up in spawnedObjects won't
            // find it.
            OnCharacterDespawnedEvent?.Invoke(despawnedObject);
            
            // Despawning the selected object leaves the selection empty and raises null. No other
            // object is auto-selected in its place.
            if (selectedSpawnedObjects.Contains(despawnedObject))
            {
                selectedSpawnedObjects.Remove(despawnedObject);
                OnCharacterSelectedEvent?.Invoke(GetPrimarySelectedObject());
            }
        }

        /// <summary>
        /// Handles when a character blip is clicked
        /// </summary>
        /// <param name="id">Unique identifier for the clicked character</param>
        /// <param name="clickedBlipType">The type of blip that was clicked</param>
        protected virtual void OnCharacterClicked(int id, BlipType clickedBlipType)
        {
            // Clicks carrying another blip type are ignored, so sensors with different blip types
            // can share the global click signal.
            if (clickedBlipType != blipType)
            {
                return;
            }
            
            if (!spawnedObjects.ContainsKey(id))
            {
                Debug.LogWarning($"[SensorsBase] Attempted to click non-existent object with ID {id}");
                return;
            }
            
            // Clicking an object that is already selected still raises the selected event again.
            SelectCharacter(spawnedObjects[id]);
        }

        protected SpawnedObject GetPrimarySelectedObject()
        {
            // Returns null when the list is empty, which is the value deselect events carry.
            return selectedSpawnedObjects.Count > 0 ? selectedSpawnedObjects[0] : null;
        }

        protected void SelectCharacter(SpawnedObject spawnedObject)
        {
            // Clearing first makes every call a replacement, and passing null deselects and raises
            // null.
            selectedSpawnedObjects.Clear();

            if (spawnedObject != null)
            {
                // assignedShip.Id may not be set yet when this runs from Start's auto-select,
                // which is why OnIdSet checks the selection again.
                if (!allowTargetOwnShip && spawnedObject.Id == assignedShip.Id)
                {
                    // The event carries null rather than the refused object, so listeners treat
                    // the refusal as a deselect.
                    OnCharacterSelectedEvent?.Invoke(null);
                    return;
                }

                selectedSpawnedObjects.Add(spawnedObject);
            }

            OnCharacterSelectedEvent?.Invoke(spawnedObject);
        }
        
        // ========== Per-field change handlers ==========
        
        private void OnCharacterNameChanged(int id, string newValue)
        {
            // All per-field handlers ignore the new value and only mark a refresh. The selected
            // event passes just the object, so listeners read its current fields from it.
            RefreshSelectedCharacter(id);
        }
        
        private void OnCharacterClassificationChanged(int id, string newValue)
        {
            RefreshSelectedCharacter(id);
        }
        
        private void OnCharacterDescriptionChanged(int id, string newValue)
        {
            RefreshSelectedCharacter(id);
        }
        
        private void OnCharacterSensorSpriteChanged(int id, Sprite newValue)
        {
            RefreshSelectedCharacter(id);
        }
        
        private void OnCharacterSensorSpriteColorChanged(int id, string newValue)
        {
            RefreshSelectedCharacter(id);
        }
        
        private void OnCharacterHealthChanged(int id, float newValue)
        {
            RefreshSelectedCharacter(id);
        }
        
        private void OnCharacterMaxHealthChanged(int id, float newValue)
        {
            RefreshSelectedCharacter(id);
        }
        
        private void OnCharacterShieldsChanged(int id, float newValue)
        {
            RefreshSelectedCharacter(id);
        }
        
        private void OnCharacterMaxShieldsChanged(int id, float newValue)
        {
            RefreshSelectedCharacter(id);
        }
        
        private void OnCharacterIdentifiedByChanged(int id, List<int> value)
        {
            RefreshSelectedCharacter(id);
        }
        
        private void OnCharacterDeepScannedByChanged(int id, List<int> value)
        {
            RefreshSelectedCharacter(id);
        }

        private void OnCharacterWeaponsPercentChanged(int id, float newValue)
        {
            RefreshSelectedCharacter(id);
        }
        
        private void OnCharacterShieldsPercentChanged(int id, float newValue)
        {
            RefreshSelectedCharacter(id);
        }
        
        private void OnCharacterEnginesPercentChanged(int id, float newValue)
        {
            RefreshSelectedCharacter(id);
        }
        
        /// <summary>
        /// Refreshes the selected character view if the given ID is the currently selected character.
        /// Called by per-field change handlers to ensure UI updates promptly.
        /// </summary>
        protected void RefreshSelectedCharacter(int id)
        {
            bool isSelected = false;
            foreach (var selected in selectedSpawnedObjects)
            {
                // Null entries are skipped, and the loop stops at the first match.
                if (selected != null && selected.Id == id)
                {
                    isSelected = true;
                    break;
                }
            }
            if (isSelected)
            {
                // Only sets the flag; the event itself is raised in the next LateUpdate.
                _refreshPending = true;
            }
        }
        
        // ========== Event System ==========
        
        public event Action<SpawnedObject> OnCharacterSpawnedEvent;
        public event Action<SpawnedObject> OnCharacterDespawnedEvent;
        public event Action<SpawnedObject> OnCharacterSelectedEvent; // null spawnedObject is passed on deselect event

        /// <summary>
        /// Raises the OnCharacterSpawnedEvent with the specified spawned object
        /// </summary>
        protected void RaiseOnCharacterSpawnedEvent(SpawnedObject spawnedObject)
        {
            // C# events can only be invoked inside their declaring class, so these Raise methods
            // give subclasses a way to fire them.
            OnCharacterSpawnedEvent?.Invoke(spawnedObject);
        }
        
        /// <summary>
        /// Raises the OnCharacterDespawnedEvent with the specified spawned object
        /// </summary>
        protected void RaiseOnCharacterDespawnedEvent(SpawnedObject spawnedObject)
        {
            OnCharacterDespawnedEvent?.Invoke(spawnedObject);
        }
        
        /// <summary>
        /// Raises the OnCharacterSelectedEvent with the specified spawned object
        /// </summary>
        protected void RaiseOnCharacterSelectedEvent(SpawnedObject spawnedObject)
        {
            OnCharacterSelectedEvent?.Invoke(spawnedObject);
        }
    }
}
