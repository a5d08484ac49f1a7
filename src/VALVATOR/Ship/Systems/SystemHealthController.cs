/*
 * Holds each ship system's health (0 to 100) in a synced float dictionary keyed by system id.
 * Initialize must run first: it stores the config, seeds every supported system, and starts a wear
 * loop that repeatedly damages a random system until the component is destroyed. Set clamps the
 * value, Modify ignores ids it does not hold, and the random variants choose only among systems
 * the change can affect. The query methods report a health fraction, the weakest system, or a
 * random damaged one.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using VALVATOR.Config;
using VALVATOR.Networking;
using VALVATOR.Setup;
using UnityEngine;

namespace VALVATOR.Ship.Systems
{
    public class SystemHealthController : MonoBehaviour
    {
        [SerializeField] private SyncDictionaryFloat healthDictionary;
        [SerializeField] private List<string> supportedSystems;
        private SystemsConfig _systemConfig;

        private const float DefaultInitialHealth = 75f;
        public const float MaxSystemHealth = 100f;
        public const float SystemOfflinePercentThreshold = 0.25f;

        internal void Initialize(SystemsConfig systemsConfig)
        {
            _systemConfig = systemsConfig;
            // Systems are seeded before the wear loop starts, so its first tick finds entries;
            // both steps read _systemConfig, which is assigned just above.
            InitializeSystems();
            WearAndTearAsync().Forget();
        }

        private void InitializeSystems()
        {
            foreach (var system in supportedSystems)
                healthDictionary.Add(system, DefaultInitialHealth);

            foreach (var systemConfig in _systemConfig.systems)
            {
                if (supportedSystems.Contains(systemConfig.id))
                {
                    healthDictionary.Set(systemConfig.id, systemConfig.initialHealth);
                }
            }
        }

        private async UniTaskVoid WearAndTearAsync()
        {
            var token = this.GetCancellationTokenOnDestroy();

            while (!token.IsCancellationRequested)
            {
                // The integer Random.Range excludes its maximum, so with minIntervalSeconds 30 and
                // maxIntervalSeconds 60 the wait is 30 to 59 seconds, converted to milliseconds.
                // Destroying the component cancels the token and ends the loop.
                await UniTask.Delay(UnityEngine.Random.Range((int)_systemConfig.automaticWearAndTear.minIntervalSeconds, (int)_systemConfig.automaticWearAndTear.maxIntervalSeconds) * 1000, cancellationToken: token);
                // While time is not running, the interval still elapses but no damage is applied.
                if (TimeState.TimeRunning)
                {
                    // The damage roll is also min-inclusive and max-exclusive; a roll of 0 passes
                    // a zero delta, which matches no system and does nothing.
                    int randomStrength = UnityEngine.Random.Range((int)_systemConfig.automaticWearAndTear.minDamage, (int)_systemConfig.automaticWearAndTear.maxDamage);
                    ModifyRandomSystemHealth(-randomStrength);
                }
            }
        }

        internal void SetSystemHealth(string key, float value)
        {
            // Example: current 90 plus 25 is stored as 100, and 10 minus 25 is stored as 0.
            float clamped = Mathf.Clamp(value, 0f, MaxSystemHealth);
            healthDictionary.Set(key, clamped);
        }

        internal void ModifySystemHealth(string key, float delta)
        {
            // Ids without an entry are ignored, so modifying never creates a system.
            if (!healthDictionary.TryGet(key, out float current))
                return;

            float newValue = current + delta;
            SetSystemHealth(key, newValue);
        }

        internal void ModifyRandomSystemHealth(float delta)
        {
            var keys = new List<string>(healthDictionary.Keys);
            if (keys.Count == 0) return;

            var eligible = new List<string>();
            foreach (var key in keys)
            {
                // Healing only picks systems below 100, and damage only picks systems above 1, so
                // random damage never selects a system at 1 or less. A zero delta matches neither
                // branch, leaves the list empty and returns.
                if (delta > 0f)
                {
                    if (healthDictionary.TryGet(key, out var health) && health < MaxSystemHealth)
                        eligible.Add(key);
                }
                else if (delta < 0f)
                {
                    if (healthDictionary.TryGet(key, out var health) && health > 1f)
                        eligible.Add(key);
                }
            }

            if (eligible.Count == 0) return;
            
            string chosenKey = eligible[UnityEngine.Random.Range(0, eligible.Count)];
            ModifySystemHealth(chosenKey, delta);
        }

        internal void ModifyAllSystemsHealth(float delta)
        {
            // The keys are copied first so the loop does not enumerate the collection it is
            // updating.
            var keys = new List<string>(healthDictionary.Keys);

            foreach (var key in keys) 
                ModifySystemHealth(key, delta);
        }

        /// <summary>
        /// Returns health as a 0-1 fraction (75 gives 0.75); an unknown id reports 1, the same as
        /// full health.
        /// </summary>
        public float GetHealthPercentForSystem(string key)
        {
            if (healthDictionary.TryGet(key, out var value))
                return value / MaxSystemHealth;

            return 1f;
        }

        internal string GetLowestHealthSystem()
        {
            string lowest = null;
            // Starting at the maximum with a strict less-than means systems at exactly 100 are
            // never returned, null comes back when all are full, and ties keep the first key seen.
            float min = MaxSystemHealth;
            foreach (var key in healthDictionary.Keys)
            {
                if (healthDictionary.TryGet(key, out var value))
                {
                    if (value < min)
                    {
                        min = value;
                        lowest = key;
                    }
                }
            }
            return lowest;
        }

        internal string GetRandomDamagedSystem()
        {
            var damaged = new List<string>();
            foreach (var key in healthDictionary.Keys)
            {
                if (healthDictionary.TryGet(key, out var value))
                {
                    if (value < MaxSystemHealth)
                        damaged.Add(key);
                }
            }

            // Null when every system is at full health.
            if (damaged.Count == 0) return null;
            return damaged[UnityEngine.Random.Range(0, damaged.Count)];
        }
    }
}
