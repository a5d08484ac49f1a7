/*
 * Keeps a static registry from dynamic id to live SpawnedObject. It is filled when the server
 * assigns an id and when a synced id reaches the id hook, and emptied in OnDestroy, which also
 * announces the despawn. Other code uses the static lookups to find an object, or the player ship,
 * by id. TryParseCue reads cue data only when the cue targets this object, and ApplyWeaponHit
 * passes weapon hits to a child consumer. The state properties fetch their components on first
 * access and cache them.
 */
using System.Collections.Generic;
using deVoid.Utils;
using Mirror;
using Template.Scripts.Utilities;
using UnityEngine;
using VALVATOR.CoreTypes;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.Ship;
using VALVATOR.Weapons;

namespace VALVATOR.NPCs.Spawning
{
    // An object on the stage (NPC or player ship), found by its dynamic id.
    public class SpawnedObject : IdentifiableObject
    {
        /// <summary>
        /// Static, so one registry is shared by every instance in the process.
        /// </summary>
        private static readonly Dictionary<int, SpawnedObject> ById = new();

        /// <summary>
        /// A live view over the registry, not a copy.
        /// </summary>
        public static IEnumerable<SpawnedObject> AllSpawnedObjects => ById.Values;

        private CharacterStateBase _characterState;
        private CharacterHealthBase _characterHealthState;
        private NpcHealthState _npcHealthState;
        private NpcMotionState _npcMotionState;
        private NpcAffiliationState _npcAffiliationState;
        private NpcCombatState _npcCombatState;
        private NpcAppearanceState _npcAppearanceState;

        // The state components on this object (kept once found, so that they still answer while it is destroyed).
        public CharacterStateBase CharacterState => _characterState ??= GetComponent<CharacterStateBase>();
        public CharacterHealthBase CharacterHealthState => _characterHealthState ??= GetComponent<CharacterHealthBase>();
        public NpcHealthState NpcHealthState => _npcHealthState ??= GetComponent<NpcHealthState>();
        public NpcMotionState NpcMotionState => _npcMotionState ??= GetComponent<NpcMotionState>();
        public NpcAffiliationState NpcAffiliationState => _npcAffiliationState ??= GetComponent<NpcAffiliationState>();
        public NpcCombatState NpcCombatState => _npcCombatState ??= GetComponent<NpcCombatState>();
        public NpcAppearanceState NpcAppearanceState => _npcAppearanceState ??= GetComponent<NpcAppearanceState>();

        /// <summary>
        /// Returns null for an id that is not registered.
        /// </summary>
        public static SpawnedObject GetSpawnedObjectById(int id)
        {
            return ById.TryGetValue(id, out var spawnedObject) ? spawnedObject : null;
        }

        // The player ship is the spawned object carrying a ShipController.
        public static int GetPlayerShipId()
        {
            // Scans in dictionary order; the first object with a ShipController wins, and -1 means
            // none is registered.
            foreach (var spawnedObject in ById.Values)
            {
                if (spawnedObject.GetComponent<ShipController>() != null)
                {
                    return spawnedObject.Id;
                }
            }
            return -1;
        }

        // Called by the spawner and the ship set-up.
        [Server]
        public void AssignId(int newId)
        {
            // The entry is written here directly as well, so the server can look the object up at
            // once.
            SetId(newId);
            ById[newId] = this;
        }

        /// <summary>
        /// A synced id arriving through this hook registers the object under the new value.
        /// </summary>
        protected override void OnSetIdHook(int oldValue, int newValue)
        {
            ById[newValue] = this;
            base.OnSetIdHook(oldValue, newValue);
        }

        // Parses a cue's data when the cue targets this object.
        public bool TryParseCue<T>(int targetObjectId, string data, out T cue)
        {
            // cue is default whenever false is returned.
            cue = default;
            // A cue for another object returns false without logging; only a parse failure of this
            // object's own cue is logged.
            if (Id != targetObjectId)
            {
                return false;
            }
            if (JsonHelper.TryDeserializeObject(data, out cue))
            {
                return true;
            }
            Debug.LogError($"[SpawnedObject] Failed to parse {typeof(T).Name} cue for {Id}: {data}");
            return false;
        }

        public void ApplyWeaponHit(SpawnedObject source, Vector3 impactPoint, Weapon weapon, WeaponTarget target)
        {
            // Only the first IWeaponHitConsumer found on this object or its children gets the hit;
            // with none, nothing happens.
            GetComponentInChildren<IWeaponHitConsumer>()?.ApplyWeaponHit(source, impactPoint, weapon, target);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Unregisters only if the entry still points at this instance, so a newer object
            // holding the same id stays registered and no despawn signal is sent for it.
            if (ById.TryGetValue(Id, out var registered) && registered == this)
            {
                ById.Remove(Id);
                Signals.Get<CharacterDespawnedSignal>().Dispatch(Id);
            }
        }
    }
}
