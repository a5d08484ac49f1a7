/*
 * Tracks how much power each ship system gets, along with the reactor's temperature and blowout
 * state, and pushes the results to PowerState and SystemHealthController. Initialize must run
 * first, because it fills the power table and starts a once-per-second loop. While game time runs,
 * each tick reads whether the reactor module is logged in. It then raises power on every system
 * when the module is not logged in, moves temperature according to total power output and reactor
 * health, and advances or rewinds the blowout countdown. A blowout zeroes all power and reactor
 * health, damages random systems and plays a cue, and it clears once reactor health is repaired
 * past a threshold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using VALVATOR.Config;
using VALVATOR.CoreTypes;
using VALVATOR.Networking;
using VALVATOR.Scripting;
using VALVATOR.Setup;
using VALVATOR.Ship.CrewStations;
using EditorAttributes;
using Mirror;
using UnityEngine;

namespace VALVATOR.Ship.Systems
{
    public class PowerController : MonoBehaviour
    {
        [SerializeField]
        private IdentifiableObject spawnedObject;
        [SerializeField]
        private SystemHealthController systemHealthController;

        /// <summary>
        /// Values stored through SetSystemPowerLevel are clamped to 0..MaxSystemPower; keys come
        /// only from supportedSystems.
        /// </summary>
        [SerializeField]
        private SyncDictionaryFloat powerDictionary; //Supported System id => power that was assigned
        [SerializeField]
        private PowerState powerState;
        [SerializeField]
        private List<string> supportedSystems;

        /// <summary>
        /// SetReactorTemperature keeps this within 0..MaxSystemPower.
        /// </summary>
        [SerializeField, ReadOnly, Range(0f, MaxSystemPower)]
        private float temperature;

        [Header("Blowout")]
        [SerializeField, ReadOnly]
        private bool blownOut;
        /// <summary>
        /// Counts seconds spent at or above the warning threshold: plus one per hot tick, minus one
        /// per cool tick, never below zero.
        /// </summary>
        [SerializeField, ReadOnly]
        private float blowOutProgress;

        [Header("Autopilot Mode")]
        [SerializeField]
        private CrewStationState crewStationState;
        /// <summary>
        /// Refreshed at the start of every tick, and read by the autopilot, temperature and blowout
        /// steps that follow.
        /// </summary>
        [SerializeField, ReadOnly]
        private bool moduleIsLoggedIn;

        
        private PowerConfig _powerSettings;
        private SystemsConfig _systemConfig;

        #region Contants
        /// <summary>
        /// One tick per second, so the temperature delta below is per tick.
        /// </summary>
        private const int UpdateTemperatureInterval = 1;

        private const int SlowUpdateInterval = 1000;
        /// <summary>
        /// Number of frames waited before the first tick of the slow loop.
        /// </summary>
        private const int SlowUpdateFrameStagger = 37;

        private const string ModuleId = "Reactor";
        private const string ReactorSystemId = "Reactor";
        private const float DefaultInitialPower = 50f;

        private const float BlowoutMinDamage = 30f;
        private const float BlowoutMaxDamage = 50f;
        #endregion

        public const float MaxSystemPower = 100f;
        public const float SystemOfflinePercentThreshold = .25f;

        internal void Initialize(PowerConfig powerConfig, SystemsConfig systemsConfig)
        {
            _powerSettings = powerConfig;
            _systemConfig = systemsConfig;

            InitializeSystems();
            SlowUpdateAsync().Forget();
        }
        

        private void InitializeSystems()
        {
            // Every supported system starts at DefaultInitialPower; config entries then override
            // it, but only for ids already in supportedSystems, so other config ids are ignored.
            foreach (var system in supportedSystems)
                powerDictionary.Add(system, DefaultInitialPower);
            foreach (var systemConfig in _systemConfig.systems)
            {
                if (supportedSystems.Contains(systemConfig.id))
                    powerDictionary.Set(systemConfig.id, systemConfig.initialPower);
            }
                
            powerState.SetBlowoutName(_powerSettings.blowoutName);
        }

        internal void SetReactorTemperature(float value)
        {
            temperature = Mathf.Clamp(value, 0f, MaxSystemPower);
            powerState.SetReactorTemperature(temperature);
        }

        internal void SetSystemPowerLevel(string key, float value)
        {
            // Example: 120 is stored as 100 and -5 as 0. Unlike ModifySystemPowerLevel, this
            // writes the key whether or not it already exists.
            float clampedValue = Mathf.Clamp(value, 0f, MaxSystemPower);
            powerDictionary.Set(key, clampedValue);
        }

        internal void ModifySystemPowerLevel(string key, float delta)
        {
            // Unknown keys are skipped, so relative changes never create new entries.
            if (!powerDictionary.TryGet(key, out float currentPower))
                return;
            float newPower = currentPower + delta;
            SetSystemPowerLevel(key, newPower);
        }

        #region Slow 1 second update loop
        private async UniTaskVoid SlowUpdateAsync()
        {
            var token = this.GetCancellationTokenOnDestroy();
            await UniTask.DelayFrame(SlowUpdateFrameStagger, cancellationToken: token);
            while (!token.IsCancellationRequested)
            {
                // While time is paused nothing changes, but the loop keeps waiting and checking.
                if (TimeState.TimeRunning)
                {
                    moduleIsLoggedIn = crewStationState.IsModuleLoggedIn(ModuleId);
                    HandleAutopilotMode();
                    UpdateReactorTemperature();
                    HandleRepairChecks();
                }

                await UniTask.Delay(SlowUpdateInterval, cancellationToken: token);
            }
        }
        #endregion

        void HandleAutopilotMode()
        {
            if (moduleIsLoggedIn)
                return;

            // Keys are copied because each modification writes back into the dictionary during the
            // loop.
            var keysCopy = new List<string>(powerDictionary.Keys);
            foreach (var key in keysCopy)
            {
                // Adds 0.25 per tick to every system while logged out, e.g. 50 becomes 50.25,
                // until the clamp stops it at 100.
                ModifySystemPowerLevel(key, SystemOfflinePercentThreshold);
            }
        }

        void UpdateReactorTemperature()
        {
            // When logged out, energy counts as zero and health as full, so temperature moves only
            // by tempDeltaAtMinEnergy and the health penalty is zero.
            float energyFraction = moduleIsLoggedIn ? NormalizedTotalEnergyOutput() : 0f;
            float reactorHealthPercent = moduleIsLoggedIn ? GetReactorHealthPercent() : 1f;

            // Temperature changes with energy output
            float energyDelta = Mathf.Lerp(_powerSettings.tempDeltaAtMinEnergy, _powerSettings.tempDeltaAtMaxEnergy, energyFraction);

            // If the reactor is damaged, temperature may not decrease
            float healthPenalty = Mathf.Lerp(_powerSettings.tempDeltaAtMinHealth, 0f, reactorHealthPercent) * energyFraction;

            // Example: energyFraction 0.5 with tempDeltaAtMinEnergy -1 and tempDeltaAtMaxEnergy 3
            // gives energyDelta 1; health 0.5 with tempDeltaAtMinHealth 2 gives 1 × 0.5 = 0.5;
            // delta = 1.5 × temperatureChangeSpeed.
            float delta = (energyDelta + healthPenalty) * UpdateTemperatureInterval * _powerSettings.temperatureChangeSpeed;
            SetReactorTemperature(temperature + delta);   
            CalculateBlowout();
        }

        void CalculateBlowout()
        {
            // The countdown is frozen during a blowout; only HandleRepairChecks clears it.
            if(blownOut)
                return;

            int signMultiplier = 1;
            bool temperatureBelowThreshold = temperature < _powerSettings.temperatureWarningThreshold;
            powerState.SetBlowoutWarning(!temperatureBelowThreshold);
            if (temperature < _powerSettings.temperatureWarningThreshold)
                signMultiplier *= -1;
            blowOutProgress = Mathf.Max(0f, blowOutProgress + signMultiplier);
            float blownOutTime = _powerSettings.blowOutWarningDuration - blowOutProgress;
            powerState.SetBlowoutWarningSeconds(blownOutTime);
            // Example: with blowOutWarningDuration 10, progress must reach 11, so the blowout
            // fires on the eleventh hot tick in a row; the seconds shown to PowerState can then
            // reach -1.
            if (blowOutProgress > _powerSettings.blowOutWarningDuration)
                BlowoutReactor(true);
        }

        private void HandleRepairChecks()
        {
            if(!blownOut)
                return;
            // Health percent is multiplied by 100 so blowOutRepairThreshold is compared on a 0–100
            // scale.
            if (GetReactorHealthPercent() * MaxSystemPower >= _powerSettings.blowOutRepairThreshold)
            {
                BlowoutReactor(false);
            }     
        }

        float GetReactorHealthPercent()
        {
            return systemHealthController.GetHealthPercentForSystem(ReactorSystemId);
        }

        float NormalizedTotalEnergyOutput()
        {
            float totalPower = 0f;
            // Example: three systems at 50, 100 and 0 give 150 / 300 = 0.5; an empty table returns
            // 0.
            foreach (var key in powerDictionary.Keys)
            {
                if (powerDictionary.TryGet(key, out var power))
                    totalPower += power;
            }
            var systemCount = powerDictionary.Count;
            if (systemCount <= 0)
                return 0f;
            return totalPower / (MaxSystemPower * systemCount);
        }

        /// <summary>
        /// Passing false only clears the flag and tells PowerState; power levels and health stay as
        /// they were. Passing true resets the countdown, zeroes power and reactor health, damages
        /// systems and triggers the cue.
        /// </summary>
        internal void BlowoutReactor(bool newBlownOut)
        {
            blownOut = newBlownOut;

            if (!blownOut)
            {
                // If it's undoing the blowout, we're done here...
                powerState.SetReactorBlowout(false);
                return;
            }

            // Reset warning state
            blowOutProgress = 0f;

            // Zero out all system power
            var keysCopy = new List<string>(powerDictionary.Keys);
            // Keys are copied because Set writes into the dictionary during the loop.
            foreach (var system in keysCopy)
            {
                Debug.Log($"[PowerController] Setting power of {system} to 0 due to blowout");
                powerDictionary.Set(system, 0f);
            }

            // Also damage the reactor
            systemHealthController.SetSystemHealth(ReactorSystemId, 0f);

            // Damage systems
            for (int i = 0; i < _powerSettings.systemsToDamageInBlowout; i++)
            {
                // Adjust each one by a significant amount
                float damage = UnityEngine.Random.Range(BlowoutMinDamage, BlowoutMaxDamage);
                // Each pass picks a system through the health controller and removes 30 to 50
                // points of health from it.
                systemHealthController.ModifyRandomSystemHealth(-damage);
            }
                
            
            // Reactor blowout effects
            BlowoutEffect();
            blownOut = true;
            powerState.SetReactorBlowout(true);
        }

        public float GetPowerPercentForSystem(string key)
        {
            // Returns a 0..1 fraction, e.g. 75 gives 0.75; an unknown key reports full power (1).
            if (powerDictionary.TryGet(key, out var power))
                return power / PowerController.MaxSystemPower;
            return 1;
        }

        private void BlowoutEffect()
        {
            // Runs the BlowoutReactor cue card script, targeted at this ship's spawned object id.
            Cue.CreateAndExecute(@$"Scripts.TriggerCueCardFromFile", new { id = "BlowoutReactor" }, spawnedObject.Id);
        }
    }
}
