/*
 * Runs the periodic repair tick for a ship's systems and tracks each repair crew's assignment,
 * status and help request. A loop started by Initialize calls RepairLoop once per interval. While
 * CrewStationIsLoggedIn is true, only crews in Repairing status heal their targets; otherwise two
 * systems are healed automatically. AssignRepairCrew puts a crew InTransit and starts a 20-second
 * fail-safe that marks it arrived if no arrival notice comes. Arrival sets Repairing, which starts
 * a random timer; when it fires, the crew raises a help request and pauses until
 * FulfillRepairCrewHelpRequest. Status changes are mirrored into repairCrewState.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using VALVATOR.Config;
using VALVATOR.Ship.Systems;
using VALVATOR.Setup;
using EditorAttributes;
using UnityEngine;
using Random = UnityEngine.Random;

namespace VALVATOR.Ship.CrewStations.Repairs
{
    public class RepairControllerBase : MonoBehaviour
    {
        [SerializeField] private SystemHealthController systemHealthController;
        [Space(10)]
        [SerializeField] private RepairCrew[] repairCrews = new RepairCrew[3];
        /// <summary>
        /// Holds each crew's assignment, status name and help flag. The help flag is read back from
        /// here, not from RepairCrew.
        /// </summary>
        [SerializeField] protected RepairCrewState repairCrewState;
        [SerializeField] protected CrewStationState crewStationState;
        [Space(10)]
        [SerializeField, ReadOnly] protected RepairsConfig settings;
        
        /// <summary>
        /// Holds the pending arrival fail-safe for each crew id, at most one per crew. An entry is
        /// removed when it is cancelled or when its task ends.
        /// </summary>
        private readonly Dictionary<string, CancellationTokenSource> _arrivalFailSafeTokens = new();
        /// <summary>
        /// Holds the pending help-request timer for each crew id, at most one per crew, with the
        /// same removal rules as the fail-safe map.
        /// </summary>
        private readonly Dictionary<string, CancellationTokenSource> _helpRequestTokens = new();

        /// <summary>
        /// Milliseconds between RepairLoop calls. The repair amount is scaled by this value, so at
        /// 500 each tick heals half the per-second amount, twice per second.
        /// </summary>
        private const int SlowUpdateInterval = 1000;
        private const int SlowUpdateFrameStagger = 31; // random number so processes are spread across frames, reducing GC spikes
        
        /// <summary>
        /// Seconds an InTransit crew may wait for NotifyRepairCrewArrived before the fail-safe
        /// treats it as arrived.
        /// </summary>
        private const float CrewArrivalFailSafeSeconds = 20f;
        public RepairCrew[] RepairCrews => repairCrews;

        /// <summary>
        /// Validates the config before the loop can read it. Each call starts another
        /// SlowUpdateAsync loop, so a second call would double the healing per interval.
        /// </summary>
        internal virtual void Initialize(RepairsConfig repairsConfig)
        {
            settings = repairsConfig;
            settings.Validate();
            
            SlowUpdateAsync().Forget();
        }

        /// <summary>
        /// Cancels pending timers so none fires on a destroyed object. SlowUpdateAsync stops
        /// through its own destroy token.
        /// </summary>
        protected virtual void OnDestroy()
        {
            CancelAllArrivalFailSafes();
            CancelAllHelpRequestTimers();
        }

        private async UniTaskVoid SlowUpdateAsync()
        {
            var token = this.GetCancellationTokenOnDestroy();
            await UniTask.DelayFrame(SlowUpdateFrameStagger, cancellationToken: token);

            // On destroy the awaits throw OperationCanceledException, which ends the loop; the
            // while condition catches a cancel seen between awaits.
            while (!token.IsCancellationRequested)
            {
                RepairLoop();
                await UniTask.Delay(SlowUpdateInterval, cancellationToken: token);
            }
        }

        private void RepairLoop()
        {
            // While game time is stopped, no system heals and no crew is set idle.
            if (!TimeState.TimeRunning)
            {
                return;
            }

            // The base override returns false, so only a subclass enables crew-driven repair.
            if (CrewStationIsLoggedIn())
            {
                foreach (var repairCrew in repairCrews)
                {
                    if (CanRepairAssignedSystem(repairCrew))
                    {
                        // The per-tick amount is repairAmountPerSecond * 1000 / 1000; with 2.5,
                        // each Repairing crew adds 2.5 per tick. The multiply runs first on the
                        // floating-point value, so the integer division cannot truncate.
                        systemHealthController.ModifySystemHealth(repairCrew.TargetSystem, settings.repairAmountPerSecond * SlowUpdateInterval / 1000);
                    }
                }
            } 
            else
            {
                // Without a logged-in station, crews are ignored. The lowest-health system and a
                // random damaged one each get one tick of repair. Nothing here stops both picks
                // from being the same system, which then heals twice.
                var lowestHealthSystem = systemHealthController.GetLowestHealthSystem();
                if (lowestHealthSystem != null)
                {
                    systemHealthController.ModifySystemHealth(lowestHealthSystem, settings.repairAmountPerSecond * SlowUpdateInterval / 1000);
                }
                
                var randomDamagedSystem = systemHealthController.GetRandomDamagedSystem();
                if (randomDamagedSystem != null)
                {
                    systemHealthController.ModifySystemHealth(randomDamagedSystem, settings.repairAmountPerSecond * SlowUpdateInterval / 1000);
                }
            }

            // Runs in both modes, so crews whose system reached full health become idle on the
            // same tick.
            SetIdleForFullyRepairedCrews();
        }

        /// <summary>
        /// Override hook; the base answer of false keeps the controller in automatic repair.
        /// </summary>
        protected virtual bool CrewStationIsLoggedIn()
        {
            return false;
        }

        /// <summary>
        /// Unknown crew ids are ignored. The old fail-safe is cancelled first, so a reassignment
        /// restarts the 20-second window; a null or empty systemId unassigns the crew instead.
        /// </summary>
        internal void AssignRepairCrew(string systemId, string crewId)
        {
            if (!TryGetRepairCrew(crewId, out var repairCrew))
            {
                return;
            }

            CancelArrivalFailSafe(crewId);

            if (string.IsNullOrEmpty(systemId))
            {
                SetCrewIdle(repairCrew);
                return;
            }

            repairCrew.SetTargetSystem(systemId);
            repairCrewState.SetRepairCrewAssignment(crewId, systemId);
            // InTransit also cancels any help timer, because RefreshHelpRequestTimer restarts it
            // only for Repairing crews.
            SetCrewStatus(repairCrew, RepairCrewStatus.InTransit);
            BeginArrivalFailSafeAsync(repairCrew, systemId).Forget();
        }

        /// <summary>
        /// Ignored for unknown, unassigned or Idle crews. A crew whose target is already at full
        /// health goes straight to Idle; any other crew becomes Repairing, which starts its
        /// help-request timer.
        /// </summary>
        internal void NotifyRepairCrewArrived(string crewId)
        {
            if (!TryGetRepairCrew(crewId, out var repairCrew))
            {
                return;
            }

            if (!repairCrew.HasTargetSystem()) 
            { 
                return; 
            }

            if (repairCrew.Status == RepairCrewStatus.Idle)
            {
                return;
            }

            if (IsSystemFullyRepaired(repairCrew.TargetSystem))
            {
                SetCrewIdle(repairCrew);
                return;
            }

            // When this call comes from the fail-safe itself, it removes that task's own entry, so
            // the task's finally block finds nothing left to remove.
            CancelArrivalFailSafe(crewId);
            SetCrewStatus(repairCrew, RepairCrewStatus.Repairing);
        }

        /// <summary>
        /// Acts only while a help request is open. Clearing the flag lets CanRepairAssignedSystem
        /// pass again, and the refresh starts a new random timer for the next request.
        /// </summary>
        internal void FulfillRepairCrewHelpRequest(string crewId)
        {
            if (!TryGetRepairCrew(crewId, out var repairCrew))
            {
                return;
            }

            if (!repairCrewState.IsRepairCrewHelpRequested(crewId))
            {
                return;
            }

            repairCrewState.SetRepairCrewHelpRequested(crewId, false);
            RefreshHelpRequestTimer(repairCrew);
        }

        /// <summary>
        /// Registers its source under the crew id, replacing any entry. AssignRepairCrew has
        /// cancelled the previous entry just before.
        /// </summary>
        private async UniTaskVoid BeginArrivalFailSafeAsync(RepairCrew repairCrew, string expectedSystemId)
        {
            var cancellationTokenSource = new CancellationTokenSource();
            _arrivalFailSafeTokens[repairCrew.CrewId] = cancellationTokenSource;

            try
            {
                await UniTask.Delay(TimeSpan.FromSeconds(CrewArrivalFailSafeSeconds), cancellationToken: cancellationTokenSource.Token);

                // After the wait, a crew that was reassigned or is no longer InTransit needs
                // nothing.
                if (!repairCrew.IsAssignedToSystem(expectedSystemId))
                {
                    return;
                }

                if (repairCrew.Status != RepairCrewStatus.InTransit)
                {
                    return;
                }

                NotifyRepairCrewArrived(repairCrew.CrewId);
            }
            catch (OperationCanceledException)
            {
                
            }
            finally
            {
                // A newer assignment may have stored its own source under the same id. The
                // reference check keeps this task from removing that entry.
                if (_arrivalFailSafeTokens.TryGetValue(repairCrew.CrewId, out var registeredToken) && ReferenceEquals(registeredToken, cancellationTokenSource))
                {
                    _arrivalFailSafeTokens.Remove(repairCrew.CrewId);
                }

                cancellationTokenSource.Dispose();
            }
        }

        private void SetIdleForFullyRepairedCrews()
        {
            foreach (var repairCrew in repairCrews)
            {
                if (!ShouldSetCrewIdleForFullyRepairedSystem(repairCrew))
                {
                    continue;
                }

                SetCrewIdle(repairCrew);
            }
        }

        /// <summary>
        /// Stops both timers before clearing, so no pending task can later set Repairing or a help
        /// request on an idle crew. The state then gets an empty assignment, a cleared help flag
        /// and the status name Idle.
        /// </summary>
        private void SetCrewIdle(RepairCrew repairCrew)
        {
            CancelArrivalFailSafe(repairCrew.CrewId);
            CancelHelpRequestTimer(repairCrew.CrewId);
            repairCrew.ClearAssignment();
            repairCrewState.SetRepairCrewAssignment(repairCrew.CrewId, string.Empty);
            repairCrewState.SetRepairCrewHelpRequested(repairCrew.CrewId, false);
            repairCrewState.SetRepairCrewStatus(repairCrew.CrewId, nameof(RepairCrewStatus.Idle));
        }

        /// <summary>
        /// Writes the enum to the crew and its name to the state, then restarts or drops the help
        /// timer to match the new status.
        /// </summary>
        private void SetCrewStatus(RepairCrew repairCrew, RepairCrewStatus status)
        {
            repairCrew.SetStatus(status);
            repairCrewState.SetRepairCrewStatus(repairCrew.CrewId, status.ToString());
            RefreshHelpRequestTimer(repairCrew);
        }

        private void RefreshHelpRequestTimer(RepairCrew repairCrew)
        {
            // Cancels first, so at most one help timer exists per crew.
            CancelHelpRequestTimer(repairCrew.CrewId);

            if (!ShouldStartHelpRequestTimer(repairCrew))
            {
                return;
            }

            BeginHelpRequestTimerAsync(repairCrew, repairCrew.TargetSystem).Forget();
        }

        /// <summary>
        /// A crew adds repair only while it is Repairing, assigned, not waiting for help, and its
        /// system is below full health.
        /// </summary>
        private bool CanRepairAssignedSystem(RepairCrew repairCrew)
        {
            if (repairCrew.Status != RepairCrewStatus.Repairing)
            {
                return false;
            }

            if (!repairCrew.HasTargetSystem())
            {
                return false;
            }

            if (repairCrewState.IsRepairCrewHelpRequested(repairCrew.CrewId))
            {
                return false;
            }

            return !IsSystemFullyRepaired(repairCrew.TargetSystem);
        }

        private bool ShouldSetCrewIdleForFullyRepairedSystem(RepairCrew repairCrew)
        {
            if (repairCrew.Status != RepairCrewStatus.Repairing)
            {
                return false;
            }

            if (!repairCrew.HasTargetSystem())
            {
                return false;
            }

            return IsSystemFullyRepaired(repairCrew.TargetSystem);
        }

        /// <summary>
        /// A timer starts only for a Repairing crew with an unfinished target and no open request.
        /// </summary>
        private bool ShouldStartHelpRequestTimer(RepairCrew repairCrew)
        {
            if (repairCrew.Status != RepairCrewStatus.Repairing)
            {
                return false;
            }

            if (!repairCrew.HasTargetSystem())
            {
                return false;
            }

            if (IsSystemFullyRepaired(repairCrew.TargetSystem))
            {
                return false;
            }

            return !repairCrewState.IsRepairCrewHelpRequested(repairCrew.CrewId);
        }

        /// <summary>
        /// Re-checks after the random wait, because the crew may have moved, stopped, finished or
        /// already asked. If all checks pass, the help flag is set, which halts this crew's
        /// repairs.
        /// </summary>
        private async UniTaskVoid BeginHelpRequestTimerAsync(RepairCrew repairCrew, string expectedSystemId)
        {
            var cancellationTokenSource = new CancellationTokenSource();
            _helpRequestTokens[repairCrew.CrewId] = cancellationTokenSource;

            try
            {
                await UniTask.Delay(TimeSpan.FromSeconds(GetRandomHelpRequestDelaySeconds()), cancellationToken: cancellationTokenSource.Token);

                if (!repairCrew.IsAssignedToSystem(expectedSystemId))
                {
                    return;
                }

                if (repairCrew.Status != RepairCrewStatus.Repairing)
                {
                    return;
                }

                if (IsSystemFullyRepaired(expectedSystemId))
                {
                    return;
                }

                if (repairCrewState.IsRepairCrewHelpRequested(repairCrew.CrewId))
                {
                    return;
                }

                repairCrewState.SetRepairCrewHelpRequested(repairCrew.CrewId, true);
            }
            catch (OperationCanceledException)
            {
                
            }
            finally
            {
                if (_helpRequestTokens.TryGetValue(repairCrew.CrewId, out var registeredToken) && ReferenceEquals(registeredToken, cancellationTokenSource))
                {
                    _helpRequestTokens.Remove(repairCrew.CrewId);
                }

                cancellationTokenSource.Dispose();
            }
        }

        /// <summary>
        /// Clamps min to at least 0 and max to at least min. For example, min -5 and max 3 give a
        /// range of 0 to 3; min 10 and max 4 return 10 without calling Random.
        /// </summary>
        private float GetRandomHelpRequestDelaySeconds()
        {
            var minHelpRequestIntervalSeconds = Mathf.Max(0f, settings.minHelpRequestIntervalSeconds);
            var maxHelpRequestIntervalSeconds = Mathf.Max(minHelpRequestIntervalSeconds, settings.maxHelpRequestIntervalSeconds);
            if (!Mathf.Approximately(minHelpRequestIntervalSeconds, maxHelpRequestIntervalSeconds))
            {
                return Random.Range(minHelpRequestIntervalSeconds, maxHelpRequestIntervalSeconds);
            }

            return minHelpRequestIntervalSeconds;
        }

        private bool IsSystemFullyRepaired(string systemId)
        {
            // Health percent is read as a fraction, so 1.0 or above counts as fully repaired.
            return systemHealthController.GetHealthPercentForSystem(systemId) >= 1.0f;
        }

        /// <summary>
        /// Linear ordinal search. With duplicate ids the first crew in the array wins, and a null
        /// crewId matches none.
        /// </summary>
        private bool TryGetRepairCrew(string crewId, out RepairCrew repairCrew)
        {
            foreach (var crew in repairCrews)
            {
                if (!crew.CrewId.Equals(crewId, StringComparison.Ordinal))
                {
                    continue;
                }

                repairCrew = crew;
                return true;
            }

            repairCrew = null;
            return false;
        }

        internal void SetRepairSpeed(float value)
        {
            // RepairLoop reads this on each tick, so the new rate applies from the next tick.
            settings.repairAmountPerSecond = value;
        }

        private void CancelArrivalFailSafe(string crewId)
        {
            if (!_arrivalFailSafeTokens.TryGetValue(crewId, out var cancellationTokenSource))
            {
                return;
            }

            // The entry is removed before cancelling, so the cancelled task's finally block finds
            // nothing to remove.
            _arrivalFailSafeTokens.Remove(crewId);
            cancellationTokenSource.Cancel();
            cancellationTokenSource.Dispose();
        }

        private void CancelAllArrivalFailSafes()
        {
            foreach (var cancellationTokenSource in _arrivalFailSafeTokens.Values)
            {
                cancellationTokenSource.Cancel();
                cancellationTokenSource.Dispose();
            }

            _arrivalFailSafeTokens.Clear();
        }

        private void CancelHelpRequestTimer(string crewId)
        {
            // Remove with an out value takes and returns the entry in one lookup.
            if (!_helpRequestTokens.Remove(crewId, out var cancellationTokenSource))
            {
                return;
            }

            cancellationTokenSource.Cancel();
            cancellationTokenSource.Dispose();
        }

        private void CancelAllHelpRequestTimers()
        {
            foreach (var cancellationTokenSource in _helpRequestTokens.Values)
            {
                cancellationTokenSource.Cancel();
                cancellationTokenSource.Dispose();
            }

            _helpRequestTokens.Clear();
        }
    }
}
