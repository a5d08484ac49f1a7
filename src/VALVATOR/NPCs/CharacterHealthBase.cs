/*
 * Tracks whether a networked character is alive, and runs configured cue cards when it spawns and
 * when it dies. It also raises separate death events on the server and on clients. The server
 * calls Initialize and SetAlive, and the alive SyncVar carries the value to clients, where
 * AliveChangedHook broadcasts it as a signal. Damage arrives through a signal that every instance
 * listens to, and an instance acts only when the target id matches its own spawned object.
 */
using System;
using VALVATOR.Config;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.NPCs;
using VALVATOR.NPCs.Spawning;
using VALVATOR.Scripting;
using VALVATOR.Weapons;
using deVoid.Utils;
using Mirror;
using Template.Scripts.Utilities;
using UnityEngine;

namespace VALVATOR.NPCs
{
    public class CharacterHealthBase : NetworkBehaviour
    {
        [SerializeField] protected SpawnedObject spawnedObject;
        [SyncVar(hook = nameof(AliveChangedHook))] [ReadOnly] [SerializeField]
        bool alive = true;

        protected NpcBehaviorConfig BehaviorConfig;

        public bool Alive => alive;

        public event Action OnDiedServer;
        public event Action OnDiedClient;

        /// <summary>
        /// The listener stays for the object's lifetime, and OnDestroy removes the same method so a
        /// destroyed instance is no longer called.
        /// </summary>
        protected virtual void Awake()
        {
            Signals.Get<CharacterApplyDamageCommandSignal>().AddListener(CmdApplyDamage);
        }

        protected virtual void OnDestroy()
        {
            Signals.Get<CharacterApplyDamageCommandSignal>().RemoveListener(CmdApplyDamage);
        }

        /// <summary>
        /// Call when creating the associated state
        /// </summary>
        [Server]
        protected void Initialize(NpcBehaviorConfig behaviorSettings)
        {
            // The config is stored so that SetAlive can read its onDied cues later.
            BehaviorConfig = behaviorSettings;
            
            // Trigger on spawn cues
            if (BehaviorConfig?.onSpawned?.cueCardIds != null)
            {
                // Each id starts one "Scripts.TriggerCueCardFromFile" cue scoped to this object's
                // id. A missing config, a missing onSpawned, or missing ids skips them all.
                foreach (string cueCardId in BehaviorConfig.onSpawned.cueCardIds)
                {
                    Cue.CreateAndExecute(
                        "Scripts.TriggerCueCardFromFile", new TriggerCueOrCueCardByIdData { id = cueCardId },
                        spawnedObject.Id
                    );
                }
            }
        }

        [Server]
        protected void SetAlive(bool value)
        {
            // Setting true only updates the synced flag, so revival runs no cues and raises no
            // event.
            alive = value;

            if (alive)
            {
                return;
            }
            
            // Trigger on died cues
            if (BehaviorConfig?.onDied?.cueCardIds != null)
            {
                foreach (string cueCardId in BehaviorConfig.onDied.cueCardIds)
                {
                    Cue.CreateAndExecute(
                        "Scripts.TriggerCueCardFromFile", new TriggerCueOrCueCardByIdData { id = cueCardId },
                        spawnedObject.Id
                    );
                }
            }

            // Raised after all died cues have been started.
            OnDiedServer?.Invoke();
        }

        protected void AliveChangedHook(bool oldValue, bool newValue)
        {
            // Dispatches newValue with this object's id on every change, alive or dead.
            Signals.Get<CharacterAliveChangedSignal>().Dispatch(spawnedObject.Id, newValue);
            
            if (!alive)
            {
                OnDiedClient?.Invoke();
            }
        }

        [Command(requiresAuthority = false)]
        void CmdApplyDamage(int targetObjectId, string data)
        {
            // Every instance receives each damage signal, so only the addressed character
            // continues. A dead character ignores damage.
            if (spawnedObject.Id != targetObjectId)
            {
                return;
            }

            if (!Alive)
            {
                return;
            }
            
            // The JSON payload carries a float that becomes the effectValue of a one-off weapon.
            // The hit lands at a random point 100 units from the character's position and passes
            // null as the first argument.
            if (JsonHelper.TryDeserializeObject(data, out MultipurposeFloatValueCue valueCue))
            {
                Vector3 impactPoint = transform.position + UnityEngine.Random.onUnitSphere * 100f;
                WeaponConfig weaponConfig = new();
                weaponConfig.effectValue = valueCue.value;
                WeaponStyle style = new();
                Weapon weapon = new(weaponConfig, style);
                spawnedObject.ApplyWeaponHit(null, impactPoint, weapon, WeaponTarget.Primary);
            }
            else
            {
                Debug.LogError("[CharacterHealthBase] Failed to parse Apply Damage cue: " + data, gameObject);
            }
        }
    }
}
