/*
 * Routes an NPC's motion state to seven motion controllers that share one AutonomousVehicle.
 * Initialize subscribes to the NpcMotionState events and replays their current values, so the
 * vehicle and the controllers start in sync. Later changes arrive through the same handlers. Each
 * state change that reaches the controllers starts at most one controller and stops the rest.
 * States that need a target first resolve the target id through a signal callback. A background
 * loop checks about once a second whether a meandering NPC has an enemy in range and, if one is
 * found, issues a cue for attack motion.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using VALVATOR.Config;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.NPCs.Combat;
using VALVATOR.NPCs.Spawning;
using VALVATOR.Scripting;
using VALVATOR.Setup;
using deVoid.Utils;
using EditorAttributes;
using ExtensionMethods;
using PrimeTween;
using UnityEngine;
using UnitySteer.Behaviors;
using ZLinq;
using Random = UnityEngine.Random;

namespace VALVATOR.NPCs.Steering
{
    public class NpcMotion : MonoBehaviour
    {
        /// <summary>
        /// Inspector-visible copies of the flags last pushed to the controllers.
        /// </summary>
        [SerializeField, ReadOnly] private bool beingTowed;
        [SerializeField, ReadOnly] private bool rooted;
        [SerializeField, ReadOnly] private bool enginesOnline;

        [Header("Turn Speed")]
        [SerializeField] private AnimationCurve turnTimeCurve;
        
        [Header("Motion Mode Controllers")]
        [SerializeField] private MeanderBase meanderControl;
        /// <summary>
        /// Follow and ram both use the PursuitBase type; the ram controller's arrival event is
        /// wired to MotionBehaviorHandler.
        /// </summary>
        [SerializeField] private PursuitBase followControl;
        [SerializeField] private CombatMotionBase combatMotionControl;
        [SerializeField] private GoToPointBase goToPointControl;
        [SerializeField] private PursuitBase ramControl;
        [SerializeField] private PatrolBase patrolControl;
        [SerializeField] private WarpOutBase warpOutControl;
        
        private NpcHealthState _npcHealthState;
        private NpcMotionState _npcMotionState;
        private NpcAffiliationState _npcAffiliationState;
        private NpcCombatState _npcCombatState;
        private AutonomousVehicle _vehicle;
        private MotionBehaviorHandler _motionBehaviorHandler;

        /// <summary>
        /// A normalized speed of 1 maps to 100, used for both max speed and max force.
        /// </summary>
        private const float NpcMaxSpeed = 100f;
        /// <summary>
        /// Seconds between aggro scans, after the initial half-second delay.
        /// </summary>
        private const float CheckAggroRangeInterval = 1f;

        public void Initialize(SpawnedObject spawnedObject, AutonomousVehicle autonomousVehicle,
            MotionBehaviorHandler motionBehaviorHandler, bool warpIn, Vector3 warpInPosition)
        {
            _npcHealthState = spawnedObject.NpcHealthState;
            _npcMotionState = spawnedObject.NpcMotionState;
            _npcAffiliationState = spawnedObject.NpcAffiliationState;
            _npcCombatState = spawnedObject.NpcCombatState;
            _vehicle = autonomousVehicle;
            _motionBehaviorHandler = motionBehaviorHandler;
            
            // Every subscription here is removed in OnDestroy.
            _npcMotionState.OnMotionStateChangedEvent += OnMotionStateChanged;
            _npcMotionState.OnCanMoveChangedEvent += SetCanMove;
            _npcMotionState.OnNormalizedSpeedChangedEvent += SetNormalizedSpeed;
            _npcMotionState.OnNormalizedTurnSpeedChangedEvent += SetNormalizedTurnSpeed;
            _npcMotionState.OnTowedChangedEvent += SetTowed;
            _npcMotionState.OnRootedChangedEvent += SetRoot;
            _npcMotionState.OnEnginesOnlineChangedEvent += SetEnginesOnline;
            
            // Ram arrival goes directly to the behaviour handler and does not pass through
            // NpcMotionState.
            ramControl.OnArrivedEvent += _motionBehaviorHandler.OnRamArrived;

            // Replays the current state, so values set before this call still take effect.
            OnMotionStateChanged(_npcMotionState.CurrentMotionState);
            SetNormalizedSpeed(_npcMotionState.NormalizedSpeed);
            SetNormalizedTurnSpeed(_npcMotionState.NormalizedTurnSpeed);
            SetTowed(_npcMotionState.BeingTowed);
            SetRoot(_npcMotionState.Rooted);
            SetEnginesOnline(_npcMotionState.EnginesOnline);
            // When warping in, the vehicle's CanMove stays false until WarpIn ends; otherwise it
            // follows NpcMotionState at once.
            if (warpIn)
            {
                WarpIn(warpInPosition).Forget();
            }
            else
            {
                SetCanMove(_npcMotionState.CanMove);
            }
            
            // Starts the aggro loop and does not await it; the loop ends when this object is
            // destroyed or deactivated.
            CheckAggroRange().Forget();
        }

        /// <summary>
        /// Moves the root back along its forward axis and lerps it to the destination over one
        /// second, then restores CanMove from the state.
        /// </summary>
        private async UniTaskVoid WarpIn(Vector3 warpInPosition)
        {
            if (_npcMotionState.SpawnedObject != null && _npcMotionState.SpawnedObject.transform != null)
            {
                var rootTransform = _npcMotionState.SpawnedObject.transform;
                // Example: a root facing +Z and warping to (0,0,0) starts the tween at
                // (0,0,-100000).
                var distance = -100000f;
                var startPos = warpInPosition + rootTransform.forward * distance;
                
                // Keeps the vehicle from moving the NPC while the tween writes its position
                // directly.
                SetCanMove(false);
                
                rootTransform.position = startPos;
                
                await Tween.Custom(0f, 1f, 1f, newVal =>
                {
                    Vector3 newPos = Vector3.Lerp(startPos, warpInPosition, newVal);
                    rootTransform.position = newPos;
                });
                
                // Sets the final position exactly to warpInPosition, whatever value the tween
                // wrote last.
                rootTransform.position = warpInPosition;

                // A meandering NPC waits another 2 to 4 seconds before it may move.
                if (_npcMotionState.CurrentMotionState == CharacterMotionStateEnum.Meander)
                {
                    await UniTask.Delay(TimeSpan.FromSeconds(Random.Range(2f, 4f)));
                }
            }
            
            // Also reached when the spawned object or its transform is missing, so CanMove is
            // restored in that case too.
            SetCanMove(_npcMotionState.CanMove);
        }

        private void OnDestroy()
        {
            // These checks skip unsubscribing when Initialize never ran.
            if (_npcMotionState != null)
            {
                _npcMotionState.OnMotionStateChangedEvent -= OnMotionStateChanged;
                _npcMotionState.OnCanMoveChangedEvent -= SetCanMove;
                _npcMotionState.OnNormalizedSpeedChangedEvent -= SetNormalizedSpeed;
                _npcMotionState.OnNormalizedTurnSpeedChangedEvent -= SetNormalizedTurnSpeed;
                _npcMotionState.OnTowedChangedEvent -= SetTowed;
                _npcMotionState.OnRootedChangedEvent -= SetRoot;
                _npcMotionState.OnEnginesOnlineChangedEvent -= SetEnginesOnline;
            }

            if (_motionBehaviorHandler != null)
            {
                ramControl.OnArrivedEvent -= _motionBehaviorHandler.OnRamArrived;
            }
        }

        /// <summary>
        /// Stops every controller, which deactivates each one's GameObject.
        /// </summary>
        public void OnDespawn()
        {
            meanderControl.Stop();
            followControl.Stop();
            combatMotionControl.Stop();
            goToPointControl.Stop();
            ramControl.Stop();
            patrolControl.Stop();
            warpOutControl.Stop();
        }

        private void SetCanMove(bool newCanMove)
        {
            _vehicle.CanMove = newCanMove;
        }

        private void SetNormalizedSpeed(float newNormalizedSpeed)
        {
            // Example: 0.5 gives a MaxSpeed and MaxForce of 50; the input is not clamped, so
            // values above 1 give more than 100.
            var speed = newNormalizedSpeed * NpcMaxSpeed;
            _vehicle.MaxSpeed = speed;
            _vehicle.MaxForce = speed;
        }
        
        private void SetNormalizedTurnSpeed(float newNormalizedTurnSpeed)
        {
            // Clamps the input to the curve's 0..1 domain, so 1.4 evaluates the curve at 1.
            newNormalizedTurnSpeed = Mathf.Clamp01(newNormalizedTurnSpeed);
            float newTurnTime = turnTimeCurve.Evaluate(newNormalizedTurnSpeed);
            _vehicle.TurnTime = newTurnTime;
        }

        /// <summary>
        /// Passes the flag to all seven controllers, so the active one re-checks CanMove and the
        /// others hold the right value if started later.
        /// </summary>
        private void SetTowed(bool newBeingTowed)
        {
            beingTowed = newBeingTowed;
            meanderControl.SetBeingTowed(beingTowed);
            followControl.SetBeingTowed(beingTowed);
            combatMotionControl.SetBeingTowed(beingTowed);
            goToPointControl.SetBeingTowed(beingTowed);
            ramControl.SetBeingTowed(beingTowed);
            patrolControl.SetBeingTowed(beingTowed);
            warpOutControl.SetBeingTowed(beingTowed);
        }

        /// <summary>
        /// Same fan-out as SetTowed, for the rooted flag.
        /// </summary>
        private void SetRoot(bool newRooted)
        {
            rooted = newRooted;
            meanderControl.SetRooted(rooted);
            followControl.SetRooted(rooted);
            combatMotionControl.SetRooted(rooted);
            goToPointControl.SetRooted(rooted);
            ramControl.SetRooted(rooted);
            patrolControl.SetRooted(rooted);
            warpOutControl.SetRooted(rooted);
        }

        /// <summary>
        /// Same fan-out as SetTowed, for the engines-online flag.
        /// </summary>
        private void SetEnginesOnline(bool newEnginesOnline)
        {
            enginesOnline = newEnginesOnline;
            meanderControl.SetEnginesOnline(enginesOnline);
            followControl.SetEnginesOnline(enginesOnline);
            combatMotionControl.SetEnginesOnline(enginesOnline);
            goToPointControl.SetEnginesOnline(enginesOnline);
            ramControl.SetEnginesOnline(enginesOnline);
            patrolControl.SetEnginesOnline(enginesOnline);
            warpOutControl.SetEnginesOnline(enginesOnline);
        }
        
        private void OnMotionStateChanged(CharacterMotionStateEnum newMotionState)
        {
            switch (newMotionState)
            {
                // Several states share a controller: Follow and Protect follow a target;
                // GoToPoint, TakeCover and AutoNav travel to TargetPoint; Cue, None and
                // HoldPosition stop every controller.
                case CharacterMotionStateEnum.Meander:
                    Meander();
                    break;
                case CharacterMotionStateEnum.Follow:
                case CharacterMotionStateEnum.Protect:
                    FollowTarget(_npcMotionState.TargetId);
                    break;
                case CharacterMotionStateEnum.AttackMotion:
                    AttackTarget(_npcMotionState.TargetId);
                    break;
                case CharacterMotionStateEnum.GoToPoint:
                case CharacterMotionStateEnum.TakeCover:
                case CharacterMotionStateEnum.AutoNav:
                    GoToPoint(_npcMotionState.TargetPoint);
                    break;
                case CharacterMotionStateEnum.Cue:
                case CharacterMotionStateEnum.None:
                case CharacterMotionStateEnum.HoldPosition:
                    HoldPosition();
                    break;
                case CharacterMotionStateEnum.Ram:
                    RamTarget(_npcMotionState.TargetId);
                    break;
                case CharacterMotionStateEnum.Patrol:
                    Patrol(_npcMotionState.Waypoints);
                    break;
                case CharacterMotionStateEnum.WarpOut:
                    WarpOut();
                    break;
                default:
                    // Any enum value not listed above throws.
                    throw new ArgumentOutOfRangeException(nameof(newMotionState), newMotionState, null);
            }
        }

        /// <summary>
        /// Called by GoToPoint3D on arrival and passed on to NpcMotionState.
        /// </summary>
        internal void OnArrivedAtDestination()
        {
            _npcMotionState.OnArrivedAtDestination();
        }
        
        private void Meander()
        {
            // BeginMeander re-centres the wander sphere on the current position each time this
            // state is entered.
            meanderControl.BeginMeander();
            followControl.Stop();
            combatMotionControl.Stop();
            goToPointControl.Stop();
            ramControl.Stop();
            patrolControl.Stop();
            warpOutControl.Stop();
        }

        private void FollowTarget(int targetId)
        {
            // Refuses to target itself, then asks for the target's GameObject; the controllers
            // switch only in the callback.
            if (targetId == _npcMotionState.SpawnedObject.Id)
            {
                Debug.LogWarning($"[NpcMotion] Unable to follow target with ID {targetId} because that's this NPC.", gameObject);
                return;
            }
            
            Signals.Get<RequestSpawnedGameObjectSignal>().Dispatch(targetId, FollowTargetInternal);
        }

        /// <summary>
        /// Uses the first DetectableObject under the target. If the target or any DetectableObject
        /// is missing, it logs and leaves the current controllers running.
        /// </summary>
        private void FollowTargetInternal(int targetId, GameObject target)
        {
            if (target == null)
            {
                Debug.LogError($"[NpcMotion] Unable to follow target with ID {targetId} (not found).", gameObject);
                return;
            }

            var detectableObjects = target.GetComponentsInChildren<DetectableObject>();
            if (detectableObjects.Length == 0)
            {
                Debug.LogError($"[NpcMotion] Unable to follow target with ID {targetId} (not found).", gameObject);
                return;
            }
            
            meanderControl.Stop();
            followControl.FollowTarget(detectableObjects[0]);
            combatMotionControl.Stop();
            goToPointControl.Stop();
            ramControl.Stop();
            patrolControl.Stop();
            warpOutControl.Stop();
        }

        /// <summary>
        /// Same flow as FollowTarget, but it drives the ram controller.
        /// </summary>
        private void RamTarget(int targetId)
        {
            if (targetId == _npcMotionState.SpawnedObject.Id)
            {
                Debug.LogWarning($"[NpcMotion] Unable to ram target with ID {targetId} because that's this NPC.", gameObject);
                return;
            }
            
            Signals.Get<RequestSpawnedGameObjectSignal>().Dispatch(targetId, RamTargetInternal);
        }

        private void RamTargetInternal(int targetId, GameObject target)
        {
            if (target == null)
            {
                Debug.LogError($"[NpcMotion] Unable to ram target with ID {targetId} (not found).", gameObject);
                return;
            }
            
            var detectableObjects = target.GetComponentsInChildren<DetectableObject>();
            if (detectableObjects.Length == 0)
            {
                Debug.LogError($"[NpcMotion] Unable to ram target with ID {targetId} (not found).", gameObject);
                return;
            }

            meanderControl.Stop();
            followControl.Stop();
            combatMotionControl.Stop();
            goToPointControl.Stop();
            ramControl.FollowTarget(detectableObjects[0]);
            patrolControl.Stop();
            warpOutControl.Stop();
        }
        
        /// <summary>
        /// Same flow as FollowTarget, but it hands the target to the combat controller.
        /// </summary>
        private void AttackTarget(int targetId)
        {
            if (targetId == _npcMotionState.SpawnedObject.Id)
            {
                Debug.LogWarning($"[NpcMotion] Unable to attack target with ID {targetId} because that's this NPC.", gameObject);
                return;
            }
            
            Signals.Get<RequestSpawnedGameObjectSignal>().Dispatch(targetId, AttackTargetInternal);
        }

        private void AttackTargetInternal(int targetId, GameObject target)
        {
            if (target == null)
            {
                Debug.LogWarning($"[NpcMotion] Unable to attack target with ID {targetId} (not found).", gameObject);
                return;
            }
            
            var detectableObjects = target.GetComponentsInChildren<DetectableObject>();
            if (detectableObjects.Length == 0)
            {
                Debug.LogError($"[NpcMotion] Unable to attack target with ID {targetId} (not found).", gameObject);
                return;
            }
            
            meanderControl.Stop();
            followControl.Stop();
            combatMotionControl.AttackTarget(detectableObjects[0]);
            goToPointControl.Stop();
            ramControl.Stop();
            patrolControl.Stop();
            warpOutControl.Stop();
        }

        /// <summary>
        /// Leaves no controller active; the vehicle keeps whatever steering it has outside these
        /// controllers.
        /// </summary>
        private void HoldPosition()
        {
            meanderControl.Stop();
            followControl.Stop();
            combatMotionControl.Stop();
            goToPointControl.Stop();
            ramControl.Stop();
            patrolControl.Stop();
            warpOutControl.Stop();
        }

        private void GoToPoint(Vector3 newPoint)
        {
            meanderControl.Stop();
            followControl.Stop();
            combatMotionControl.Stop();
            goToPointControl.GoToPoint(newPoint);
            ramControl.Stop();
            patrolControl.Stop();
            warpOutControl.Stop();
        }

        /// <summary>
        /// The waypoint list is passed to PatrolBase unchanged.
        /// </summary>
        private void Patrol(List<Vector3> waypoints)
        {
            meanderControl.Stop();
            followControl.Stop();
            combatMotionControl.Stop();
            goToPointControl.Stop();
            ramControl.Stop();
            patrolControl.BeginPatrol(waypoints);
            warpOutControl.Stop();
        }

        private void WarpOut()
        {
            meanderControl.Stop();
            followControl.Stop();
            combatMotionControl.Stop();
            goToPointControl.Stop();
            ramControl.Stop();
            patrolControl.Stop();
            // The warp-out controller receives the vehicle and this NPC's spawned-object id.
            warpOutControl.WarpOut(_vehicle, _npcMotionState.SpawnedObject.Id);
        }
        
        /// <summary>
        /// On each pass, while the NPC is eligible, collects the ids of enemy spawned objects in
        /// range and cues an attack on one of them at random.
        /// </summary>
        private async UniTask CheckAggroRange()
        {
            // The initial half-second delay comes before the spawned-object id is read.
            await UniTask.Delay(TimeSpan.FromSeconds(.5));
            
            var myId = _npcMotionState.SpawnedObject.Id;
            var targetIdsWithinAggroRange = new List<int>();
            
            while (this != null && gameObject.activeInHierarchy)
            {
                // The destroy token cancels a pending wait, and the loop condition ends the loop
                // after deactivation.
                await UniTask.Delay(TimeSpan.FromSeconds(CheckAggroRangeInterval), cancellationToken: this.GetCancellationTokenOnDestroy());

                if (!EligibleToAggro())
                {
                    // Skipping still waits a full interval at the top of the loop before the next
                    // check.
                    continue;
                }
                
                targetIdsWithinAggroRange.Clear();
                
                foreach (var spawnedObject in SpawnedObject.AllSpawnedObjects)
                {
                    if (spawnedObject == _npcMotionState.SpawnedObject || spawnedObject == null)
                    {
                        continue;
                    }

                    // An object counts as an enemy when any of this NPC's enemy labels appears
                    // among its labels; objects without an affiliation state never match.
                    var isInEnemyLabels = _npcAffiliationState.Enemies.AsValueEnumerable().Any(enemy => spawnedObject.NpcAffiliationState?.Labels.Contains(enemy) ?? false);
                    if (!isInEnemyLabels)
                    {
                        continue;
                    }
                    
                    var distanceSqrMag = (spawnedObject.transform.position - transform.position).sqrMagnitude;
                    // Range scales with the target's Detectability and is squared to compare with
                    // the squared distance. Example: an AggroRange of 1000 and a Detectability of
                    // 0.5 give 500, squared 250000, so only targets closer than 500 units qualify.
                    var aggroRangeSqr = _npcMotionState.AggroRange * spawnedObject.CharacterState.Detectability;
                    aggroRangeSqr *= aggroRangeSqr;
                    if (distanceSqrMag < aggroRangeSqr)
                    {
                        targetIdsWithinAggroRange.Add(spawnedObject.Id);
                    }
                }

                if (targetIdsWithinAggroRange.Count > 0)
                {
                    // The cue asks for AttackMotion on the chosen id; once the state leaves
                    // Meander, EligibleToAggro fails and scanning pauses.
                    var chosenId = targetIdsWithinAggroRange.GetRandomItem();
                    Cue.CreateAndExecute("Character.SetMotionState", new
                    {
                        state = CharacterMotionStateEnum.AttackMotion,
                        Id = chosenId
                    }, myId);
                }
            }
        }

        private bool EligibleToAggro()
        {
            // Only a living, meandering NPC that can attack looks for targets, and only while time
            // runs and all its state references are set.
            return TimeState.TimeRunning
                   && _npcCombatState != null
                   && _npcHealthState != null
                   && _npcHealthState.Alive
                   && _npcMotionState != null
                   && _npcAffiliationState != null
                   && _npcCombatState.CanAttack
                   && _npcMotionState.CurrentMotionState == CharacterMotionStateEnum.Meander;
        }
    }
}
