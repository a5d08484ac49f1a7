/*
 * Holds the networked movement settings of a spawned NPC: whether it may move, normalized speed
 * and turn speed, aggro range, motion state with its target, point or waypoints, and engine, tow
 * and root flags. Changes arrive as global signals that carry an object id and a JSON payload.
 * Each handler drops signals meant for other ids, parses the payload and passes the value to a
 * server-only setter. The setters write SyncVars, so clients receive the values and their hooks
 * re-broadcast them as change signals, while local C# events fire on the server. Server code also
 * drives the state directly: Initialize applies a motion config, combat, arrival and death
 * callbacks switch states, and Update returns Ram or Follow NPCs to Meander once their target has
 * stayed dead for two seconds.
 */
using System;
using System.Collections.Generic;
using VALVATOR.Config;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.NPCs.Spawning;
using VALVATOR.NPCs.Steering;
using VALVATOR.Scripting;
using deVoid.Utils;
using Mirror;
using PrimeTween;
using Template.Scripts.Utilities;
using UnityEngine;

namespace VALVATOR.NPCs
{
    public class NpcMotionState : NetworkBehaviour
    {
        [SerializeField]
        private SpawnedObject spawnedObject;

        [SerializeField]
        private NpcHealthState npcHealthState;

        [SerializeField]
        private NpcMotionLoader motionLoader;

        [Space(10)]
        [ReadOnly, SyncVar, SerializeField]
        private bool canMove;

        [SyncVar(hook = nameof(OnNormalizedSpeedChanged)), ReadOnly, SerializeField]
        private float normalizedSpeed;

        [SyncVar(hook = nameof(OnNormalizedTurnSpeedChanged)), ReadOnly, SerializeField]
        private float normalizedTurnSpeed;

        [ReadOnly, SyncVar, SerializeField]
        private float aggroRange;

        /// <summary>
        /// Carries the motion state over the network as an int. currentMotionState is not a
        /// SyncVar, so clients learn the state only through this field's hook.
        /// </summary>
        [SyncVar(hook = nameof(OnMotionStateIntChanged))]
        private int _motionStateInt;

        [ReadOnly, SerializeField]
        private CharacterMotionStateEnum currentMotionState;

        /// <summary>
        /// Only the id is synced. This class assigns the resolved target object below only inside
        /// CmdSetMotionState, which runs on the server.
        /// </summary>
        [ReadOnly, SyncVar, SerializeField]
        private int targetId;

        [ReadOnly, SerializeField]
        private SpawnedObject target;

        [ReadOnly, SyncVar, SerializeField]
        private Vector3 targetPoint;

        [ReadOnly, SyncVar, SerializeField]
        private List<Vector3> waypoints;

        [ReadOnly, SyncVar, SerializeField]
        private bool enginesOnline = true;

        [ReadOnly, SyncVar, SerializeField]
        private bool beingTowed;
        public event Action<bool> OnTowedChangedEvent;

        [ReadOnly, SyncVar, SerializeField]
        private bool rooted;
        public event Action<bool> OnRootedChangedEvent;

        public SpawnedObject SpawnedObject => spawnedObject;

        public bool CanMove => canMove;

        public event Action<bool> OnEnginesOnlineChangedEvent;

        public float NormalizedSpeed => normalizedSpeed;

        public float NormalizedTurnSpeed => normalizedTurnSpeed;

        public float AggroRange => aggroRange;

        public CharacterMotionStateEnum CurrentMotionState => currentMotionState;

        public int TargetId => targetId;

        public Vector3 TargetPoint => targetPoint;

        public List<Vector3> Waypoints => waypoints;

        public bool EnginesOnline => enginesOnline;

        public bool BeingTowed => beingTowed;

        public bool Rooted => rooted;

        public event Action<CharacterMotionStateEnum> OnMotionStateChangedEvent;
        public event Action<bool> OnCanMoveChangedEvent;
        public event Action<float> OnNormalizedSpeedChangedEvent;
        public event Action<float> OnNormalizedTurnSpeedChangedEvent;

        private void Awake()
        {
            // Signals are global, so every NPC that listens receives each command. The handlers
            // compare the id they carry with spawnedObject.Id and act only for this NPC.
            Signals.Get<CharacterSetCanMoveCommandSignal>().AddListener(CmdSetCanMove);
            Signals.Get<CharacterSetNormalizedSpeedCommandSignal>().AddListener(CmdSetNormalizedSpeed);
            Signals.Get<CharacterSetNormalizedTurnSpeedCommandSignal>().AddListener(CmdSetNormalizedTurnSpeed);
            Signals.Get<CharacterSetMotionStateCommandSignal>().AddListener(CmdSetMotionState);
            Signals.Get<CharacterSetAggroRangeCommandSignal>().AddListener(CmdSetAggroRange);
            Signals.Get<RefreshHookSignal>().AddListener(RefreshHooks);

            // Death comes through the SpawnedObject's health reference. Engine status uses the
            // directly assigned npcHealthState and is wired only while the server is active.
            spawnedObject.NpcHealthState.OnDiedServer += OnDied;
            if (NetworkServer.active)
            {
                npcHealthState.OnEnginesOnlineChanged += SetEnginesOnline;
            }
        }

        private void OnDestroy()
        {
            // Listeners are removed on destroy so the signal hubs stop calling handlers of a
            // destroyed component.
            Signals.Get<CharacterSetCanMoveCommandSignal>().RemoveListener(CmdSetCanMove);
            Signals.Get<CharacterSetNormalizedSpeedCommandSignal>().RemoveListener(CmdSetNormalizedSpeed);
            Signals.Get<CharacterSetNormalizedTurnSpeedCommandSignal>().RemoveListener(CmdSetNormalizedTurnSpeed);
            Signals.Get<CharacterSetMotionStateCommandSignal>().RemoveListener(CmdSetMotionState);
            Signals.Get<CharacterSetAggroRangeCommandSignal>().RemoveListener(CmdSetAggroRange);
            Signals.Get<RefreshHookSignal>().RemoveListener(RefreshHooks);
            
            spawnedObject.NpcHealthState.OnDiedServer -= OnDied;
            if (isServer)
            {
                npcHealthState.OnEnginesOnlineChanged -= SetEnginesOnline;
            }
        }

        /// <summary>
        /// Re-runs the motion state and speed hooks with their current values, so their change
        /// signals go out again for this object without any value change. This lets late listeners
        /// catch up. Turn speed and aggro range are not re-sent.
        /// </summary>
        private void RefreshHooks(int targetObjectId)
        {
            if (spawnedObject.Id != targetObjectId)
            {
                return;
            }
            
            OnMotionStateIntChanged(_motionStateInt, _motionStateInt);
            OnNormalizedSpeedChanged(normalizedSpeed, normalizedSpeed);
        }

        /// <summary>
        /// Target-loss handling runs every frame, but only on the server.
        /// </summary>
        private void Update()
        {
            if (!isServer)
            {
                return;
            }
            
            HandleLossOfTarget();
        }

        [Server]
        private void HandleLossOfTarget()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void VALVATOR.NPCs.NpcMotionState::HandleLossOfTarget()' called when server was not active");
                return;
            }
            // Only Ram and Follow depend on a live target here; other states ignore target loss.
            if(currentMotionState != CharacterMotionStateEnum.Ram && currentMotionState != CharacterMotionStateEnum.Follow)
            {
                return;
            }

            if (!TargetIsDead())
            {
                return;
            }
            
            // The flag keeps a single pending delay. While it is set, later frames return here
            // instead of starting another tween.
            if(_waitingToFindNewTarget)
            {
                return;
            }
            
            _waitingToFindNewTarget = true;

            // After two seconds the target is checked again. For example, the target dies and the
            // delay starts; if a living target is set before the delay ends, the callback returns
            // early, otherwise the NPC switches to Meander.
            Tween.Delay(2.0f).OnComplete(() =>
            {
                _waitingToFindNewTarget = false;
                if (!TargetIsDead())
                {
                    return;
                }

                SetMotionState(CharacterMotionStateEnum.Meander);
            });
        }
        
        /// <summary>
        /// A missing target counts as dead, but a target without a CharacterHealthState counts as
        /// alive, so this check never drops such a target.
        /// </summary>
        private bool TargetIsDead()
        {
            if(target == null)
            {
                return true;
            }
            
            return target.CharacterHealthState != null && !target.CharacterHealthState.Alive;
        }
        
        bool _waitingToFindNewTarget;

        [Server]
        private void OnDied()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void VALVATOR.NPCs.NpcMotionState::OnDied()' called when server was not active");
                return;
            }
            // On death the NPC switches to holding its position.
            SetMotionState(CharacterMotionStateEnum.HoldPosition);
        }

        // Server, called when an NPC is spawned.
        [Server]
        internal void Initialize(NpcMotionConfig motionConfig, NpcBehaviorConfig behaviorConfig, bool warpIn, Vector3 warpInPosition)
        {
            // Each [Server] method starts with this guard. Outside an active server it only logs a
            // warning and returns, so SyncVars are written only where they can replicate.
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void VALVATOR.NPCs.NpcMotionState::Initialize(VALVATOR.Config.NpcMotionConfig,VALVATOR.Config.NpcBehaviorConfig,System.Boolean,UnityEngine.Vector3)' called when server was not active");
                return;
            }
            // Speed, turn speed and the move flag are applied first, so they stay set even when
            // the initial state is missing. In that case the early return skips the state, the
            // aggro range and the motion loader.
            SetNormalizedSpeed(motionConfig.NormalizedSpeed);
            SetNormalizedTurnSpeed(motionConfig.NormalizedTurnSpeed);
            SetCanMove(motionConfig.CanMove);
            string initialState = motionConfig.initialState;
            if (initialState == null)
            {
                Debug.LogError("[NpcMotionState] Invalid initial state!", this.gameObject);
                return;
            }

            // Enum.Parse throws for a name that is not a CharacterMotionStateEnum member, unlike
            // the TryParse used for cues.
            CharacterMotionStateEnum newMotionState = Enum.Parse<CharacterMotionStateEnum>(initialState);
            SetMotionState(newMotionState);
            SetAggroRange(motionConfig.AggroRange);
            motionLoader.Initialize(behaviorConfig, warpIn, warpInPosition);
        }

        // Server, called when we arrive at destination.
        [Server]
        internal void OnArrivedAtDestination()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void VALVATOR.NPCs.NpcMotionState::OnArrivedAtDestination()' called when server was not active");
                return;
            }
            SetMotionState(CharacterMotionStateEnum.HoldPosition);
        }

        // Server, called when we target a combat subject.
        [Server]
        internal void OnCombatTargetAcquired(int newTargetId)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void VALVATOR.NPCs.NpcMotionState::OnCombatTargetAcquired(System.Int32)' called when server was not active");
                return;
            }
            // While a cue is in control, acquiring a combat target does not change the state.
            if (this.currentMotionState == CharacterMotionStateEnum.Cue)
            {
                return;
            }

            // The attack state is requested through the cue system rather than through
            // SetMotionState. The request is a Character.SetMotionState cue that carries the new
            // target's id and is addressed to this NPC's id.
            Cue.CreateAndExecute("Character.SetMotionState", new { state = CharacterMotionStateEnum.AttackMotion, Id = newTargetId }, spawnedObject.Id);
        }

        // Server, called when we lose sight of the combat target.
        [Server]
        internal void OnCombatTargetLost()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void VALVATOR.NPCs.NpcMotionState::OnCombatTargetLost()' called when server was not active");
                return;
            }

            // Only an NPC currently in AttackMotion falls back to Meander; any other state is left
            // alone.
            if (this.currentMotionState != CharacterMotionStateEnum.AttackMotion)
            {
                return;
            }
            SetMotionState(CharacterMotionStateEnum.Meander);
        }

        /// <summary>
        /// As Mirror commands, these handlers run on the server. requiresAuthority = false lets any
        /// client send them without owning the NPC.
        /// </summary>
        [Command(requiresAuthority = false)]
        private void CmdSetCanMove(int targetObjectId, string data)
        {
            if (spawnedObject.Id != targetObjectId)
            {
                return;
            }
            // A payload that fails to parse leaves canMove unchanged and only logs an error.
            if (JsonHelper.TryDeserializeObject<MultipurposeBoolValueCue>(data, out var result))
            {
                this.SetCanMove(result.value);
                return;
            }
            Debug.LogError("[NpcMotionState] Failed to parse Character Set Can Move cue: " + data);
        }

        [Server]
        private void SetCanMove(bool? value)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void VALVATOR.NPCs.NpcMotionState::SetCanMove(System.Nullable`1<System.Boolean>)' called when server was not active");
                return;
            }
            // A null value becomes false.
            canMove = value.GetValueOrDefault();
            OnCanMoveChangedEvent?.Invoke(canMove);
        }

        [Server]
        private void SetNormalizedSpeed(float? value)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void VALVATOR.NPCs.NpcMotionState::SetNormalizedSpeed(System.Nullable`1<System.Single>)' called when server was not active");
                return;
            }
            // Null becomes 0 and values are clamped to 0..1. For example, 1.7 becomes 1 and -0.2
            // becomes 0.
            normalizedSpeed = Mathf.Clamp01(value.GetValueOrDefault());
            OnNormalizedSpeedChangedEvent?.Invoke(normalizedSpeed);
        }

        [Command(requiresAuthority = false)]
        private void CmdSetNormalizedSpeed(int targetObjectId, string data)
        {
            if (spawnedObject.Id != targetObjectId)
            {
                return;
            }
            if (JsonHelper.TryDeserializeObject<MultipurposeFloatValueCue>(data, out var result))
            {
                this.SetNormalizedSpeed(result.value);
                return;
            }
            Debug.LogError("[NpcMotionState] Failed to parse Character Set Normalized Speed cue: " + data);
        }

        /// <summary>
        /// SyncVar hook that turns each received speed into a global signal keyed by this object's
        /// id.
        /// </summary>
        private void OnNormalizedSpeedChanged(float oldValue, float newValue)
        {
            Signals.Get<CharacterNormalizedSpeedChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        }

        [Server]
        private void SetNormalizedTurnSpeed(float? value)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void VALVATOR.NPCs.NpcMotionState::SetNormalizedTurnSpeed(System.Nullable`1<System.Single>)' called when server was not active");
                return;
            }
            // Uses the same clamping as speed, so a null turn speed becomes 0.
            normalizedTurnSpeed = Mathf.Clamp01(value.GetValueOrDefault());
            OnNormalizedTurnSpeedChangedEvent?.Invoke(normalizedTurnSpeed);
        }

        [Command(requiresAuthority = false)]
        private void CmdSetNormalizedTurnSpeed(int targetObjectId, string data)
        {
            if (spawnedObject.Id != targetObjectId)
            {
                return;
            }
            if (JsonHelper.TryDeserializeObject<MultipurposeFloatValueCue>(data, out var result))
            {
                this.SetNormalizedTurnSpeed(result.value);
                return;
            }
            Debug.LogError("[NpcMotionState] Failed to parse Character Set Normalized TurnSpeed cue: " + data);
        }

        private void OnNormalizedTurnSpeedChanged(float oldValue, float newValue)
        {
            Signals.Get<CharacterNormalizedTurnSpeedChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        }

        [Command(requiresAuthority = false)]
        private void CmdSetMotionState(int targetObjectId, string data)
        {
            if (spawnedObject.Id != targetObjectId)
            {
                return;
            }
            SetStateCue cue;
            if (JsonHelper.TryDeserializeObject<SetStateCue>(data, out cue))
            {
                // An empty state name is ignored without logging.
                if (string.IsNullOrEmpty(cue.state))
                {
                    return;
                }
                CharacterMotionStateEnum newState;
                if (!Enum.TryParse<CharacterMotionStateEnum>(cue.state, out newState))
                {
                    Debug.LogError("[NpcMotionState] Failed to parse Character Set Motion State cue: " + data);
                    return;
                }

                // Targeting states read Id, GoToPoint reads Point and Patrol reads waypoints. A
                // missing value keeps the previously stored target, point or waypoints, and the
                // state still changes.
                switch (newState)
                {
                    case CharacterMotionStateEnum.Follow:
                    case CharacterMotionStateEnum.Protect:
                    case CharacterMotionStateEnum.AttackMotion:
                    case CharacterMotionStateEnum.Ram:
                        if (cue.Id.HasValue)
                        {
                            targetId = cue.Id.Value;
                            // An id of -1 is replaced by the player ship's id before the object is
                            // looked up.
                            if (targetId == -1)
                            {
                                targetId = SpawnedObject.GetPlayerShipId();
                            }
                            target = SpawnedObject.GetSpawnedObjectById(targetId);
                        }
                        break;
                    case CharacterMotionStateEnum.GoToPoint:
                        if (cue.Point.HasValue)
                        {
                            targetPoint = cue.Point.Value;
                        }
                        break;
                    case CharacterMotionStateEnum.Patrol:
                        // An empty waypoint list keeps the old route.
                        if (cue.waypoints.Count > 0)
                        {
                            waypoints = cue.waypoints;
                        }
                        break;
                }
                SetMotionState(newState);
                return;
            }
            Debug.LogError("[NpcMotionState] Failed to parse Character Set Motion State cue: " + data);
        }

        // Server, called when we need to change state arbitrarily. Shouldn't be used in a loop, as it triggers an event everytime.
        [Server]
        private void SetMotionState(CharacterMotionStateEnum newMotionState)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void VALVATOR.NPCs.NpcMotionState::SetMotionState(VALVATOR.NPCs.CharacterMotionStateEnum)' called when server was not active");
                return;
            }
            // The enum field is updated at once for server code. The int SyncVar carries the
            // change to clients, where its hook sets their enum.
            this.currentMotionState = newMotionState;
            _motionStateInt = (int)newMotionState;
            OnMotionStateChangedEvent?.Invoke(currentMotionState);
        }

        /// <summary>
        /// Clients get currentMotionState only from here. The hook also dispatches the state as an
        /// int with this object's id.
        /// </summary>
        private void OnMotionStateIntChanged(int oldValue, int newValue)
        {
            this.currentMotionState = (CharacterMotionStateEnum)newValue;
            Signals.Get<CharacterMotionStateChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        }

        [Command(requiresAuthority = false)]
        private void CmdSetAggroRange(int targetObjectId, string data)
        {
            if (spawnedObject.Id != targetObjectId)
            {
                return;
            }
            MultipurposeFloatValueCue result;
            if (JsonHelper.TryDeserializeObject<MultipurposeFloatValueCue>(data, out result))
            {
                this.SetAggroRange(result.value);
                return;
            }
            Debug.LogError("[NpcMotionState] Failed to parse Character Set Aggro Range cue: " + data);
        }

        [Server]
        private void SetAggroRange(float? value)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void VALVATOR.NPCs.NpcMotionState::SetAggroRange(System.Nullable`1<System.Single>)' called when server was not active");
                return;
            }
            // A null range falls back to 2000 and negative values are raised to 0, so -50 becomes
            // 0.
            float range = value.HasValue ? value.GetValueOrDefault() : 2000f;
            aggroRange = Mathf.Max(0f, range);
        }

        [Command(requiresAuthority = false)]
        private void CmdSetBeingTowed(int targetObjectId, bool newValue)
        {
            if (spawnedObject.Id != targetObjectId)
            {
                return;
            }
            // Unlike the other commands, tow and root flags arrive as plain bools. They are set
            // directly, with no server-only setter and no clamping.
            beingTowed = newValue;
            OnTowedChangedEvent?.Invoke(beingTowed);
        }

        [Command(requiresAuthority = false)]
        private void CmdRooted(int targetObjectId, bool newValue)
        {
            if (spawnedObject.Id != targetObjectId)
            {
                return;
            }
            rooted = newValue;
            OnRootedChangedEvent?.Invoke(rooted);
        }
        
        [Server]
        private void SetEnginesOnline(bool newValue)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void VALVATOR.NPCs.NpcMotionState::SetEnginesOnline(System.Boolean)' called when server was not active");
                return;
            }
            // Follows the engine status reported by npcHealthState, which Awake subscribes only on
            // the server.
            enginesOnline = newValue;
            OnEnginesOnlineChangedEvent?.Invoke(enginesOnline);
        }

        private void OnDrawGizmosSelected()
        {
            // Editor aid: while this object is selected and attacking, draws a green line to its
            // target.
            if (this.currentMotionState == CharacterMotionStateEnum.AttackMotion && this.transform != null && target != null && target.transform != null)
            {
                Gizmos.color = Color.green;
                Gizmos.DrawLine(this.transform.position, target.transform.position);
            }
        }

        [Serializable]
        public class SetStateCue
        {
            public string state;
            public int? Id;
            public Vector3? Point;
            public List<Vector3> waypoints = new();
        }
    }
}
