/*
 * Listens on the signal bus for spawn, despawn, clear-stage and object-lookup commands, and keeps
 * a map from each NPC's dynamic id to the character id it was spawned under. A spawn reads the
 * character's JSON config from the content pack and lays the cue's overrides over it. It then
 * instantiates and network-spawns the NPC prefab, gives it a new dynamic id and initializes its
 * state components from the merged config. A despawn first removes the map entry, then destroys
 * the object if SpawnedObject still has it registered. Listeners are added in Awake and removed in
 * OnDestroy, so the shared signals keep no handler of a destroyed spawner.
 */
using System;
using System.Collections.Generic;
using System.IO;
using deVoid.Utils;
using Mirror;
using Template.Scripts.Utilities;
using UnityEngine;
using VALVATOR.Config;
using VALVATOR.CoreTypes;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.NPCs.Combat;
using VALVATOR.Scripting;

namespace VALVATOR.NPCs.Spawning
{
    // The stage's spawner: Stage.SpawnCharacter, Stage.DespawnCharacter(Internal) and Stage.ClearStage.
    public class CharacterSpawner : MonoBehaviour
    {
        /// <summary>
        /// Subfolder of the content pack that holds character configs, one "&lt;Id&gt;.json" file
        /// per character.
        /// </summary>
        private const string CharactersSubdirectory = "Characters";

        /// <summary>
        /// Instantiated for every NPC; OnSpawnCharacter fetches SpawnedObject, CombatBase and
        /// CollisionHandler from it and uses them directly, so the prefab must carry all three.
        /// </summary>
        [SerializeField] private GameObject npcPrefab;

        // Character id (the config id, or the override's id) of each spawned NPC, by dynamic id.
        private readonly Dictionary<int, string> _characterIds = new();
        /// <summary>
        /// Highest dynamic id this spawner has handed out; it never decreases, so an id is not
        /// reused after a despawn.
        /// </summary>
        private int _lastDynamicId;

        private void Awake()
        {
            Signals.Get<SpawnCharacterCommandSignal>().AddListener(OnSpawnCharacter);
            Signals.Get<DespawnCharacterCommandSignal>().AddListener(OnDespawnCharacter);
            Signals.Get<DespawnCharacterByDynamicIdCommandSignal>().AddListener(OnDespawnCharacterByDynamicId);
            Signals.Get<ClearStageCommandSignal>().AddListener(OnClearStage);
            Signals.Get<RequestSpawnedGameObjectSignal>().AddListener(OnRequestSpawnedGameObject);
        }

        private void OnDestroy()
        {
            Signals.Get<SpawnCharacterCommandSignal>().RemoveListener(OnSpawnCharacter);
            Signals.Get<DespawnCharacterCommandSignal>().RemoveListener(OnDespawnCharacter);
            Signals.Get<DespawnCharacterByDynamicIdCommandSignal>().RemoveListener(OnDespawnCharacterByDynamicId);
            Signals.Get<ClearStageCommandSignal>().RemoveListener(OnClearStage);
            Signals.Get<RequestSpawnedGameObjectSignal>().RemoveListener(OnRequestSpawnedGameObject);
        }

        // Data: SpawnCharacterInfo { Id, Position, Rotation, WarpIn, Overrides }; the config is Characters/<Id>.json.
        private void OnSpawnCharacter(string data)
        {
            // A cue without an Id is also rejected, because the Id names the config file to load.
            if (!JsonHelper.TryDeserializeObject(data, out SpawnCharacterInfo info) || string.IsNullOrEmpty(info.Id))
            {
                Debug.LogError($"[CharacterSpawner] Failed to parse Spawn Character cue: {data}");
                return;
            }

            // For example, Id "frigate" reads <ContentPackPath>/Characters/frigate.json.
            var path = Path.Combine(ConfigManager.ContentPackPath, CharactersSubdirectory, $"{info.Id}.json");
            if (!FileUtilities.TryReadFromFile(path, out var json) || !JsonHelper.TryDeserializeObject(json, out CharacterConfig config))
            {
                Debug.LogError($"[CharacterSpawner] No character config for '{info.Id}' at {path}");
                return;
            }

            // Overrides may be null; each ?? keeps the file's value when the override or its field
            // is null, so only the fields the cue gives replace the config's.
            var overrides = info.Overrides;
            config.name = overrides?.name ?? config.name;
            config.classification = overrides?.classification ?? config.classification;
            config.commSignal = overrides?.CommSignal ?? config.commSignal;
            config.size = overrides?.Size ?? config.size;

            // Rotation is treated as Euler angles in degrees.
            var instance = Instantiate(npcPrefab, info.Position, Quaternion.Euler(info.Rotation));
            instance.name = config.name ?? info.Id;
            // Spawned before its state is set, so that clients see each value arrive (hooks run).
            NetworkServer.Spawn(instance);

            var spawnedObject = instance.GetComponent<SpawnedObject>();
            // Taking the max with the registered ids keeps the new id above ones assigned
            // elsewhere, such as the player ship's. Example: last 3, a registered object with id
            // 7, so the new id is 8; the next spawn gets max(8, 8) + 1 = 9.
            _lastDynamicId = Mathf.Max(_lastDynamicId, MaxSpawnedId()) + 1;
            // AssignId registers the object in SpawnedObject's lookup, which Despawn and
            // OnRequestSpawnedGameObject depend on.
            spawnedObject.AssignId(_lastDynamicId);
            // When an override id is given, despawn cues must use it; several NPCs may share one
            // character id.
            _characterIds[spawnedObject.Id] = overrides?.id ?? info.Id;

            // Each state component reads its part of the merged config; motion also gets the
            // warp-in flag and the spawn position.
            spawnedObject.CharacterState.Initialize(config);
            spawnedObject.NpcAppearanceState.Initialize(config);
            spawnedObject.NpcAffiliationState.Initialize(config);
            spawnedObject.NpcCombatState.Initialize(config);
            instance.GetComponent<CombatBase>().SpawnedObject = spawnedObject;
            instance.GetComponent<CollisionHandler>().Initialize(config.behavior);
            spawnedObject.NpcHealthState.Initialize(config);
            spawnedObject.NpcMotionState.Initialize(config.motion, config.behavior, info.WarpIn, info.Position);
            Debug.Log($"[CharacterSpawner] Spawned '{_characterIds[spawnedObject.Id]}' with ID {spawnedObject.Id}");
        }

        // Data: { "id": "<character id>" }; despawns every NPC spawned under that id.
        private void OnDespawnCharacter(string data)
        {
            // The cue's id is compared with exact, case-sensitive string equality.
            if (!JsonHelper.TryDeserializeObject(data, out MultipurposeStringIdCue cue))
            {
                Debug.LogError($"[CharacterSpawner] Failed to parse Despawn Character cue: {data}");
                return;
            }

            // Matches are collected first because Despawn removes entries from _characterIds,
            // which must not change while it is enumerated.
            var ids = new List<int>();
            foreach (var (dynamicId, characterId) in _characterIds)
            {
                if (characterId == cue.id)
                {
                    ids.Add(dynamicId);
                }
            }
            // No match only logs a warning; nothing is despawned.
            if (ids.Count == 0)
            {
                Debug.LogWarning($"[CharacterSpawner] No spawned character with ID '{cue.id}'");
            }
            ids.ForEach(Despawn);
        }

        /// <summary>
        /// Only NPCs this spawner created are in the map, so other objects, such as the player
        /// ship, are refused with a warning.
        /// </summary>
        private void OnDespawnCharacterByDynamicId(int dynamicId)
        {
            if (!_characterIds.ContainsKey(dynamicId))
            {
                Debug.LogWarning($"[CharacterSpawner] No spawned character with dynamic ID {dynamicId}");
                return;
            }
            Despawn(dynamicId);
        }

        /// <summary>
        /// targetObjectId is not used; every NPC in the map is despawned, from a copy of the keys
        /// because Despawn edits the map.
        /// </summary>
        private void OnClearStage(int targetObjectId)
        {
            new List<int>(_characterIds.Keys).ForEach(Despawn);
        }

        private void Despawn(int dynamicId)
        {
            // The entry is dropped even when the object is already gone. SpawnedObject.OnDestroy
            // then unregisters the object and dispatches CharacterDespawnedSignal.
            _characterIds.Remove(dynamicId);
            var spawnedObject = SpawnedObject.GetSpawnedObjectById(dynamicId);
            if (spawnedObject != null)
            {
                Destroy(spawnedObject.gameObject);
            }
        }

        /// <summary>
        /// Answers through the callback; any registered id works, not only this spawner's, and an
        /// unknown id yields a null GameObject.
        /// </summary>
        private void OnRequestSpawnedGameObject(int id, Action<int, GameObject> callback)
        {
            var spawnedObject = SpawnedObject.GetSpawnedObjectById(id);
            callback?.Invoke(id, spawnedObject != null ? spawnedObject.gameObject : null);
        }

        /// <summary>
        /// Returns 0 when nothing is registered, so the first dynamic id is at least 1.
        /// </summary>
        private static int MaxSpawnedId()
        {
            int max = 0;
            foreach (var spawnedObject in SpawnedObject.AllSpawnedObjects)
            {
                max = Mathf.Max(max, spawnedObject.Id);
            }
            return max;
        }
    }
}
