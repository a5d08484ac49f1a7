/*
 * Keeps an NPC's networked health, shields, regen settings, damage absorption flag, and weapons,
 * shields and engines percentages. The server sets them from a CharacterConfig. While the NPC is
 * alive and time runs, the server regenerates health and shields each frame; weapon hits drain
 * shields before health. Script commands arrive as signals, are parsed against the spawned object,
 * then written through the clamping setters or straight to the field. Hooks rebroadcast most
 * synced changes as signals keyed by the object's id. Health reaching zero calls SetAlive(false),
 * and engines crossing zero percent raise OnEnginesOnlineChanged.
 */
using System;
using deVoid.Utils;
using Mirror;
using UnityEngine;
using VALVATOR.Config;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.NPCs.Spawning;
using VALVATOR.Scripting;
using VALVATOR.Setup;
using VALVATOR.Weapons;

namespace VALVATOR.NPCs
{
    // Health, shields and subsystem percentages of an NPC: takes weapon hits, regenerates, dies at zero health.
    public class NpcHealthState : CharacterHealthBase, IWeaponHitConsumer
    {
        /// <summary>
        /// With absorption on, a hit does a quarter of its effect value: 40 becomes 10.
        /// </summary>
        private const float AbsorbedDamageFactor = 0.25f;

        [SyncVar(hook = nameof(OnHealthChanged))] private float health;
        [SyncVar(hook = nameof(OnMaxHealthChanged))] private float maxHealth;
        /// <summary>
        /// The regen rates have no hooks, so no signal announces a change to them.
        /// </summary>
        [SyncVar] private float healthRegenPerSecond;
        [SyncVar(hook = nameof(OnHealthRegenEnabledChanged))] private bool healthRegenEnabled;
        [SyncVar(hook = nameof(OnShieldsChanged))] private float shields;
        [SyncVar(hook = nameof(OnMaxShieldsChanged))] private float maxShields;
        [SyncVar] private float shieldsRegenPerSecond;
        [SyncVar(hook = nameof(OnShieldsRegenEnabledChanged))] private bool shieldsRegenEnabled;
        [SyncVar(hook = nameof(OnDamageAbsorptionEnabledChanged))] private bool damageAbsorptionEnabled;
        /// <summary>
        /// All three percentages start at 1 and are left alone by Initialize; only the commands
        /// change them.
        /// </summary>
        [SyncVar(hook = nameof(OnWeaponsPercentChanged))] private float weaponsPercent = 1f;
        [SyncVar(hook = nameof(OnShieldsPercentChanged))] private float shieldsPercent = 1f;
        [SyncVar(hook = nameof(OnEnginesPercentChanged))] private float enginesPercent = 1f;

        public float Health => health;
        public float MaxHealth => maxHealth;
        public float HealthRegenPerSecond => healthRegenPerSecond;
        public bool HealthRegenEnabled => healthRegenEnabled;
        public float Shields => shields;
        public float MaxShields => maxShields;
        public float ShieldsRegenPerSecond => shieldsRegenPerSecond;
        public bool ShieldsRegenEnabled => shieldsRegenEnabled;
        public bool DamageAbsorptionEnabled => damageAbsorptionEnabled;

        // Server: engines are online while their percentage is above zero.
        public event Action<bool> OnEnginesOnlineChanged;

        /// <summary>
        /// base.Awake runs first. Each listener added here is removed in OnDestroy in the same
        /// order.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            Signals.Get<CharacterSetHealthCommandSignal>().AddListener(CmdSetHealth);
            Signals.Get<CharacterChangeHealthCommandSignal>().AddListener(CmdChangeHealth);
            Signals.Get<CharacterSetMaxHealthCommandSignal>().AddListener(CmdSetMaxHealth);
            Signals.Get<CharacterSetHealthRegenPerSecondCommandSignal>().AddListener(CmdSetHealthRegenPerSecond);
            Signals.Get<CharacterSetHealthRegenEnabledCommandSignal>().AddListener(CmdSetHealthRegenEnabled);
            Signals.Get<CharacterSetDamageAbsorptionEnabledCommandSignal>().AddListener(CmdSetDamageAbsorptionEnabled);
            Signals.Get<CharacterSetShieldsCommandSignal>().AddListener(CmdSetShields);
            Signals.Get<CharacterSetShieldsRegenEnabledCommandSignal>().AddListener(CmdSetShieldsRegenEnabled);
            Signals.Get<CharacterSetWeaponsPercentCommandSignal>().AddListener(CmdSetWeaponsPercent);
            Signals.Get<CharacterSetShieldsPercentCommandSignal>().AddListener(CmdSetShieldsPercent);
            Signals.Get<CharacterSetEnginesPercentCommandSignal>().AddListener(CmdSetEnginesPercent);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Signals.Get<CharacterSetHealthCommandSignal>().RemoveListener(CmdSetHealth);
            Signals.Get<CharacterChangeHealthCommandSignal>().RemoveListener(CmdChangeHealth);
            Signals.Get<CharacterSetMaxHealthCommandSignal>().RemoveListener(CmdSetMaxHealth);
            Signals.Get<CharacterSetHealthRegenPerSecondCommandSignal>().RemoveListener(CmdSetHealthRegenPerSecond);
            Signals.Get<CharacterSetHealthRegenEnabledCommandSignal>().RemoveListener(CmdSetHealthRegenEnabled);
            Signals.Get<CharacterSetDamageAbsorptionEnabledCommandSignal>().RemoveListener(CmdSetDamageAbsorptionEnabled);
            Signals.Get<CharacterSetShieldsCommandSignal>().RemoveListener(CmdSetShields);
            Signals.Get<CharacterSetShieldsRegenEnabledCommandSignal>().RemoveListener(CmdSetShieldsRegenEnabled);
            Signals.Get<CharacterSetWeaponsPercentCommandSignal>().RemoveListener(CmdSetWeaponsPercent);
            Signals.Get<CharacterSetShieldsPercentCommandSignal>().RemoveListener(CmdSetShieldsPercent);
            Signals.Get<CharacterSetEnginesPercentCommandSignal>().RemoveListener(CmdSetEnginesPercent);
        }

        // Server, called when the NPC is spawned: full health and shields, then the spawn cue cards.
        [Server]
        public void Initialize(CharacterConfig config)
        {
            // A negative max becomes 0. With max health 0, SetHealth ignores every change, so
            // health never drops and the NPC cannot die from hits.
            maxHealth = Mathf.Max(0f, config.maxHealth);
            // Health and shields start full.
            health = maxHealth;
            healthRegenPerSecond = config.healthRegenPerSecond;
            healthRegenEnabled = config.healthRegenEnabled;
            maxShields = Mathf.Max(0f, config.maxShields);
            shields = maxShields;
            shieldsRegenPerSecond = config.shieldsRegenPerSecond;
            shieldsRegenEnabled = config.shieldsRegenEnabled;
            damageAbsorptionEnabled = config.damageAbsorptionEnabled;
            Initialize(config.behavior);
        }

        private void Update()
        {
            // Only the server regenerates; clients see the result through the SyncVars. Nothing
            // regenerates while the NPC is dead or time is stopped.
            if (!isServer || !Alive || !TimeState.TimeRunning)
            {
                return;
            }
            if (healthRegenEnabled && health < maxHealth)
            {
                // The per-second rate is scaled by frame time: 5/s over a 0.02 s frame adds 0.1.
                // SetHealth clamps at max, so health cannot overshoot. The rate itself is not
                // clamped, so a negative rate drains health and can reach zero.
                SetHealth(health + healthRegenPerSecond * Time.deltaTime);
            }
            if (shieldsRegenEnabled && shields < maxShields)
            {
                // SetShields clamps the result to the range 0 to maxShields.
                SetShields(shields + shieldsRegenPerSecond * Time.deltaTime);
            }
        }

        // Shields take the hit first; damage absorption cuts it as on the ship.
        public void ApplyWeaponHit(SpawnedObject source, Vector3 impactPoint, Weapon weapon, WeaponTarget target)
        {
            // Hits on a dead NPC change nothing.
            if (!Alive)
            {
                return;
            }
            // Example: effect 100, absorption off, shields 30 gives 30 off shields and 70 off
            // health. With absorption on, the damage is 25 and comes entirely off shields, leaving
            // 5.
            float damage = weapon.config.effectValue * (damageAbsorptionEnabled ? AbsorbedDamageFactor : 1f);
            // Shields absorb at most what they hold; the rest carries through to health.
            float shieldsDamage = Mathf.Min(shields, damage);
            SetShields(shields - shieldsDamage);
            SetHealth(health - (damage - shieldsDamage));
        }

        // An object without health (max health 0) cannot die.
        [Server]
        private void SetHealth(float value)
        {
            // Once dead, health freezes at its last value, since every later change is dropped.
            if (!Alive || maxHealth <= 0f)
            {
                return;
            }
            // Over-healing clamps: 150 with max 100 stores 100.
            health = Mathf.Clamp(value, 0f, maxHealth);
            // Death is triggered only here, when a change clamps health to exactly zero.
            if (health <= 0f)
            {
                SetAlive(false);
            }
        }

        /// <summary>
        /// Not server-only. With max shields 0, shields stay at 0.
        /// </summary>
        private void SetShields(float value) => shields = Mathf.Clamp(value, 0f, maxShields);

        [Command(requiresAuthority = false)]
        private void CmdSetHealth(int targetObjectId, string data)
        {
            // Routed through SetHealth, so clamping and death apply; setting 0 kills a living NPC
            // that has health.
            if (spawnedObject.TryParseCue(targetObjectId, data, out MultipurposeFloatValueCue cue)) SetHealth(cue.value);
        }

        [Command(requiresAuthority = false)]
        private void CmdChangeHealth(int targetObjectId, string data)
        {
            // Relative change: health 80 with -30 becomes 50, and with +50 clamps to max.
            if (spawnedObject.TryParseCue(targetObjectId, data, out MultipurposeFloatValueCue cue)) SetHealth(health + cue.value);
        }

        [Command(requiresAuthority = false)]
        private void CmdSetMaxHealth(int targetObjectId, string data)
        {
            if (!spawnedObject.TryParseCue(targetObjectId, data, out MultipurposeFloatValueCue cue)) return;
            // Health is trimmed down but never raised. Health 80 with a new max of 50 becomes 50.
            maxHealth = Mathf.Max(0f, cue.value);
            // This bypasses SetHealth. A new max of 0 leaves health at 0 without calling SetAlive.
            health = Mathf.Min(health, maxHealth);
        }

        [Command(requiresAuthority = false)]
        private void CmdSetHealthRegenPerSecond(int targetObjectId, string data)
        {
            // The rate is stored as given, negative values included.
            if (spawnedObject.TryParseCue(targetObjectId, data, out MultipurposeFloatValueCue cue)) healthRegenPerSecond = cue.value;
        }

        [Command(requiresAuthority = false)]
        private void CmdSetHealthRegenEnabled(int targetObjectId, string data)
        {
            if (spawnedObject.TryParseCue(targetObjectId, data, out MultipurposeBoolValueCue cue)) healthRegenEnabled = cue.value;
        }

        [Command(requiresAuthority = false)]
        private void CmdSetDamageAbsorptionEnabled(int targetObjectId, string data)
        {
            if (spawnedObject.TryParseCue(targetObjectId, data, out MultipurposeBoolValueCue cue)) damageAbsorptionEnabled = cue.value;
        }

        [Command(requiresAuthority = false)]
        private void CmdSetShields(int targetObjectId, string data)
        {
            // Through SetShields, so 500 with max 200 stores 200 and -10 stores 0.
            if (spawnedObject.TryParseCue(targetObjectId, data, out MultipurposeFloatValueCue cue)) SetShields(cue.value);
        }

        [Command(requiresAuthority = false)]
        private void CmdSetShieldsRegenEnabled(int targetObjectId, string data)
        {
            if (spawnedObject.TryParseCue(targetObjectId, data, out MultipurposeBoolValueCue cue)) shieldsRegenEnabled = cue.value;
        }

        // Percentages run from 0 to 1.
        [Command(requiresAuthority = false)]
        private void CmdSetWeaponsPercent(int targetObjectId, string data)
        {
            // Clamp01 keeps percentages in range: 1.5 becomes 1 and -0.2 becomes 0.
            if (spawnedObject.TryParseCue(targetObjectId, data, out MultipurposeFloatValueCue cue)) weaponsPercent = Mathf.Clamp01(cue.value);
        }

        [Command(requiresAuthority = false)]
        private void CmdSetShieldsPercent(int targetObjectId, string data)
        {
            if (spawnedObject.TryParseCue(targetObjectId, data, out MultipurposeFloatValueCue cue)) shieldsPercent = Mathf.Clamp01(cue.value);
        }

        [Command(requiresAuthority = false)]
        private void CmdSetEnginesPercent(int targetObjectId, string data)
        {
            if (!spawnedObject.TryParseCue(targetObjectId, data, out MultipurposeFloatValueCue cue)) return;
            // The online state before the change, so only a crossing of zero raises the event.
            bool wasOnline = enginesPercent > 0f;
            enginesPercent = Mathf.Clamp01(cue.value);
            // Going from 0.5 to 0 raises the event; going from 0.3 to 0.6 does not.
            if (wasOnline != enginesPercent > 0f)
            {
                // !wasOnline equals the new online state, so listeners receive whether the engines
                // are now online.
                OnEnginesOnlineChanged?.Invoke(!wasOnline);
            }
        }

        /// <summary>
        /// Each hook sends the new value with this object's id. The regen rate fields have no hooks
        /// and send nothing.
        /// </summary>
        private void OnHealthChanged(float oldValue, float newValue) => Signals.Get<CharacterHealthChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        private void OnMaxHealthChanged(float oldValue, float newValue) => Signals.Get<CharacterMaxHealthChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        private void OnHealthRegenEnabledChanged(bool oldValue, bool newValue) => Signals.Get<CharacterHealthRegenEnabledChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        private void OnShieldsChanged(float oldValue, float newValue) => Signals.Get<CharacterShieldsChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        private void OnMaxShieldsChanged(float oldValue, float newValue) => Signals.Get<CharacterMaxShieldsChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        private void OnShieldsRegenEnabledChanged(bool oldValue, bool newValue) => Signals.Get<CharacterShieldsRegenEnabledChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        private void OnDamageAbsorptionEnabledChanged(bool oldValue, bool newValue) => Signals.Get<CharacterDamageAbsorptionEnabledChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        private void OnWeaponsPercentChanged(float oldValue, float newValue) => Signals.Get<CharacterWeaponsPercentChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        private void OnShieldsPercentChanged(float oldValue, float newValue) => Signals.Get<CharacterShieldsPercentChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        private void OnEnginesPercentChanged(float oldValue, float newValue) => Signals.Get<CharacterEnginesPercentChangedSignal>().Dispatch(spawnedObject.Id, newValue);
    }
}
