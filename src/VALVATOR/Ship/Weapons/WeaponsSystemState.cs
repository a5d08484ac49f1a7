/*
 * Holds a ship's weapon-system state on a Mirror networked object: per-launcher weapon IDs, weapon
 * labels, ammo counts, ammo limits, ammo labels, wind-up times and cooldowns in synced
 * dictionaries, plus a current and a maximum weapons range in SyncVars. On the server, Initialize
 * fills the dictionaries from config, resolving weapon labels and ammo item IDs through
 * RequestWeaponSignal. It then starts a loop that recomputes the current range from the lower of
 * the system's power and health percentages. Every add or change to a synced value is rebroadcast
 * as a global signal tagged with the object's ID. Commands arriving by signal either set the
 * maximum range or raise FireWeaponRequested, and inventory changes overwrite the ammo count of
 * each launcher whose weapon uses the changed item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using VALVATOR.Config;
using VALVATOR.CoreTypes;
using VALVATOR.CoreTypes.Inventory;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.Networking;
using VALVATOR.Ship.Inventory;
using VALVATOR.Ship.Systems;
using Mirror;
using UnityEngine;
using deVoid.Utils;
using VALVATOR.Scripting;
using VALVATOR.Weapons;
using Template.Scripts.Utilities;

namespace VALVATOR.Ship.Weapons
{
    public class WeaponsSystemState : NetworkBehaviour
    {
        [SerializeField]
        private IdentifiableObject spawnedObject;
        [SerializeField]
        private SystemHealthController systemHealthController;
        [SerializeField]
        private PowerController powerController;
        [SerializeField]
        private InventoryState inventoryState;

        /// <summary>
        /// Mirror calls the hook when a synced change arrives, and RefreshHooks calls it directly
        /// to replay the stored value.
        /// </summary>
        [SyncVar(hook = nameof(CurrentWeaponsRangeChangedHook))]
        [SerializeField]
        private float currentWeaponsRange;
        [SyncVar(hook = nameof(MaxWeaponsRangeChangedHook))]
        [SerializeField]
        private float maxWeaponsRange;
        [SerializeField]
        private SyncDictionaryString loadedWeaponIdDict;
        [SerializeField]
        private SyncDictionaryString loadedWeaponLabelDict;
        [SerializeField]
        private SyncDictionaryInt currentAmmoDict;
        [SerializeField]
        private SyncDictionaryInt maxAmmoDict;
        [SerializeField]
        private SyncDictionaryString ammoLabelsDict;
        [SerializeField]
        private SyncDictionaryFloat firingWindUpTimeDict;
        [SerializeField]
        private SyncDictionaryFloat firingCooldownDict;

        /// <summary>
        /// Milliseconds between range recomputations, passed to UniTask.Delay, so one second.
        /// </summary>
        private const int SlowUpdateInterval = 1000;
        /// <summary>
        /// Frames to wait before the first range recomputation.
        /// </summary>
        private const int SlowUpdateFrameStagger = 41;
        private ShipWeaponSystemConfig _settings;
        /// <summary>
        /// Key under which the power and health controllers report this system's percentages.
        /// </summary>
        private const string SystemId = "Weapons";

        /// <summary>
        /// Maps launcher ID -> ammo-item ID, used to keep currentAmmoDict in sync when the inventory
        /// changes. Launchers whose weapon consumes no inventory item map to an empty string.
        /// </summary>
        private readonly Dictionary<string, string> _ammoIdByLauncherId = new();

        public float MaxWeaponsRange => maxWeaponsRange;

        /// <summary>
        /// Raised with target object ID, launcher ID and target section; subscribers decide what
        /// firing does.
        /// </summary>
        public event Action<int, string, WeaponTarget> FireWeaponRequested;

        /// <summary>
        /// Each dictionary routes both "added" and "changed" to the same hook, so the initial Adds
        /// in Initialize signal the same way as later updates. Signal listeners are global, so
        /// every handler filters by spawnedObject.Id.
        /// </summary>
        private void Awake()
        {
            loadedWeaponIdDict.OnItemChangedAction += LoadedWeaponIdChangedHook;
            loadedWeaponIdDict.OnItemAddedAction += LoadedWeaponIdChangedHook;
            loadedWeaponLabelDict.OnItemChangedAction += LoadedWeaponLabelChangedHook;
            loadedWeaponLabelDict.OnItemAddedAction += LoadedWeaponLabelChangedHook;
            currentAmmoDict.OnItemChangedAction += AmmoChangedHook;
            currentAmmoDict.OnItemAddedAction += AmmoChangedHook;
            maxAmmoDict.OnItemChangedAction += MaxAmmoChangedHook;
            maxAmmoDict.OnItemAddedAction += MaxAmmoChangedHook;
            ammoLabelsDict.OnItemChangedAction += AmmoLabelChangedHook;
            ammoLabelsDict.OnItemAddedAction += AmmoLabelChangedHook;
            firingWindUpTimeDict.OnItemChangedAction += FiringWindUpTimeChangedHook;
            firingWindUpTimeDict.OnItemAddedAction += FiringWindUpTimeChangedHook;
            firingCooldownDict.OnItemChangedAction += FiringCooldownChangedHook;
            firingCooldownDict.OnItemAddedAction += FiringCooldownChangedHook;

            Signals.Get<SetMaxWeaponsRangeCommandSignal>().AddListener(CmdSetMaxWeaponsRange);
            Signals.Get<FireWeaponCommandSignal>().AddListener(CmdRequestFireWeapon);
            Signals.Get<RefreshHookSignal>().AddListener(RefreshHooks);

            Signals.Get<InventoryState.InventorySlotAndItemChangedSignal>().AddListener(OnInventoryChanged);
        }

        /// <summary>
        /// Mirrors Awake exactly; any subscription left here would keep calling into a destroyed
        /// component through the global signals.
        /// </summary>
        private void OnDestroy()
        {
            loadedWeaponIdDict.OnItemChangedAction -= LoadedWeaponIdChangedHook;
            loadedWeaponIdDict.OnItemAddedAction -= LoadedWeaponIdChangedHook;
            loadedWeaponLabelDict.OnItemChangedAction -= LoadedWeaponLabelChangedHook;
            loadedWeaponLabelDict.OnItemAddedAction -= LoadedWeaponLabelChangedHook;
            currentAmmoDict.OnItemChangedAction -= AmmoChangedHook;
            currentAmmoDict.OnItemAddedAction -= AmmoChangedHook;
            maxAmmoDict.OnItemChangedAction -= MaxAmmoChangedHook;
            maxAmmoDict.OnItemAddedAction -= MaxAmmoChangedHook;
            ammoLabelsDict.OnItemChangedAction -= AmmoLabelChangedHook;
            ammoLabelsDict.OnItemAddedAction -= AmmoLabelChangedHook;
            firingWindUpTimeDict.OnItemChangedAction -= FiringWindUpTimeChangedHook;
            firingWindUpTimeDict.OnItemAddedAction -= FiringWindUpTimeChangedHook;
            firingCooldownDict.OnItemChangedAction -= FiringCooldownChangedHook;
            firingCooldownDict.OnItemAddedAction -= FiringCooldownChangedHook;


            Signals.Get<SetMaxWeaponsRangeCommandSignal>().RemoveListener(CmdSetMaxWeaponsRange);
            Signals.Get<FireWeaponCommandSignal>().RemoveListener(CmdRequestFireWeapon);
            Signals.Get<RefreshHookSignal>().RemoveListener(RefreshHooks);

            Signals.Get<InventoryState.InventorySlotAndItemChangedSignal>().RemoveListener(OnInventoryChanged);
        }

        /// <summary>
        /// Replays every stored value as signals for one ship, so late listeners can catch up
        /// without waiting for a change; other object IDs are ignored.
        /// </summary>
        private void RefreshHooks(int targetObjectId)
        {
            if (spawnedObject.Id != targetObjectId)
                return;

            loadedWeaponIdDict.RefreshAllItems();
            loadedWeaponLabelDict.RefreshAllItems();
            currentAmmoDict.RefreshAllItems();
            maxAmmoDict.RefreshAllItems();
            ammoLabelsDict.RefreshAllItems();
            firingWindUpTimeDict.RefreshAllItems();
            firingCooldownDict.RefreshAllItems();

            // The current value is passed as both old and new because the hooks only forward the
            // new value.
            CurrentWeaponsRangeChangedHook(currentWeaponsRange, currentWeaponsRange);
            MaxWeaponsRangeChangedHook(maxWeaponsRange, maxWeaponsRange);
        }

        /// <summary>
        /// Server-only setup from config. The maximum range is set first so the first current-range
        /// calculation is clamped against it.
        /// </summary>
        [Server]
        internal void Initialize(ShipWeaponSystemConfig shipWeaponSystemConfig)
        {
            _settings = shipWeaponSystemConfig;
            SetMaxWeaponsRange(shipWeaponSystemConfig.maxWeaponsRange);
            foreach (WeaponsLauncherConfig launcherConfig in _settings.launchers)
            {
                loadedWeaponIdDict.Add(launcherConfig.id, launcherConfig.loadedWeapon);

                var loadedWeaponLabel = GetLabelForWeaponId(launcherConfig.loadedWeapon);
                loadedWeaponLabelDict.Add(launcherConfig.id, loadedWeaponLabel);

                // Resolve the weapon's backing ammo item (if any) and use its quantity as the initial ammo count.
                // Weapons that don't consume an inventory resource start at 0.
                var ammoId = GetAmmoIdForWeaponId(launcherConfig.loadedWeapon);
                // Launchers without an ammo item are stored as empty rather than null, so the map
                // never holds null values.
                _ammoIdByLauncherId[launcherConfig.id] = ammoId ?? string.Empty;
                // Example: a weapon whose ammo item has inventory quantity 12 starts at 12, while
                // the max comes from launcherConfig.maxAmmo whatever the inventory holds.
                int initialAmmo = ammoId != null ? inventoryState.GetQuantityForItemId(ammoId) : 0;
                int initialMax = launcherConfig.maxAmmo;
                currentAmmoDict.Add(launcherConfig.id, initialAmmo);
                maxAmmoDict.Add(launcherConfig.id, initialMax);
                ammoLabelsDict.Add(launcherConfig.id, launcherConfig.ammoLabel);
                firingWindUpTimeDict.Add(launcherConfig.id, launcherConfig.firingWindUpTime);
                firingCooldownDict.Add(launcherConfig.id, launcherConfig.firingCooldown);
            }

            // Fire-and-forget: the loop runs on its own until the component is destroyed.
            SlowUpdateAsync().Forget();
        }

        [Server]
        private async UniTaskVoid SlowUpdateAsync()
        {
            // The destroy token ends the loop either at the while check or by cancelling a pending
            // delay.
            await UniTask.DelayFrame(SlowUpdateFrameStagger, cancellationToken: this.GetCancellationTokenOnDestroy());
            while (!this.GetCancellationTokenOnDestroy().IsCancellationRequested)
            {
                UpdateCurrentWeaponsRange();

                await UniTask.Delay(SlowUpdateInterval, cancellationToken: this.GetCancellationTokenOnDestroy());
            }
        }

        /// <summary>
        /// Keeps the per-launcher ammo counts in sync with the ship's inventory. For every launcher whose
        /// weapon consumes the changed inventory item, the corresponding entry in <see cref="currentAmmoDict"/> is
        /// overwritten with the item's new quantity.
        /// </summary>
        private void OnInventoryChanged(int targetObjectId, InventorySlotAndItem item)
        {
            // Only the server writes synced dictionaries, so clients that receive this signal do
            // nothing.
            if (!isServer)
                return;

            if (spawnedObject.Id != targetObjectId)
                return;

            // Linear scan so that several launchers sharing one ammo item all receive the same new
            // quantity.
            foreach ((string launcherId, string ammoItemId) in _ammoIdByLauncherId)
            {
                if (ammoItemId != item.id)
                    continue;

                // Skips launchers not present in the synced dictionary, so Set is only used on
                // existing keys.
                if (!currentAmmoDict.ContainsKey(launcherId))
                    continue;

                currentAmmoDict.Set(launcherId, item.quantity);
            }
        }

        /// <summary>
        /// Reads weaponLabel right after Dispatch, so the label is only filled if a listener
        /// answers synchronously; otherwise, or when the weapon is missing, an empty string is
        /// returned.
        /// </summary>
        [Server]
        private static string GetLabelForWeaponId(string weaponId)
        {
            string weaponLabel = string.Empty;
            Signals.Get<RequestWeaponSignal>().Dispatch(weaponId, foundWeapon =>
            {
                if (foundWeapon == null)
                {
                    Debug.LogError($"[WeaponSystemState] Failed to find \"weapon\" with ID {weaponId}");
                    return;
                }

                weaponLabel = foundWeapon.config.label;
            });
            return weaponLabel;
        }

        /// <summary>
        /// Resolves the inventory item ID a weapon consumes as ammo, or null when the weapon cannot be found
        /// or its config names no ammo item.
        /// </summary>
        [Server]
        private static string GetAmmoIdForWeaponId(string weaponId)
        {
            // Stays null if no listener answers or the weapon is missing; Initialize then starts
            // that launcher at zero ammo.
            string ammoId = null;
            Signals.Get<RequestWeaponSignal>().Dispatch(weaponId, foundWeapon =>
            {
                if (foundWeapon == null)
                {
                    Debug.LogError($"[WeaponSystemState] Failed to find \"weapon\" with ID {weaponId} when resolving ammo ID");
                    return;
                }

                ammoId = foundWeapon.config.ammoId;
            });
            return ammoId;
        }

        [Server]
        public Weapon GetLoadedWeaponForLauncherId(string launcherId)
        {
            // For an unknown launcher the out value stays null, which leads to the error log and a
            // null result.
            loadedWeaponIdDict.TryGet(launcherId, out string loadedWeaponId);
            if (loadedWeaponId == null)
            {
                Debug.LogError($"[WeaponSystemState] Failed to find \"weapon\" with ID {launcherId}");
                return null;
            }

            Weapon loadedWeapon = null;
            // Returns null if no listener answers synchronously.
            Signals.Get<RequestWeaponSignal>().Dispatch(loadedWeaponId, result => loadedWeapon = result);
            return loadedWeapon;
        }


        [Server]
        private void UpdateCurrentWeaponsRange()
        {
            // Both percentages are treated as fractions; Clamp01 caps anything above 1 and raises
            // anything below 0.
            float powerPercent = powerController.GetPowerPercentForSystem(SystemId);
            float healthPercent = systemHealthController.GetHealthPercentForSystem(SystemId);

            float systemHealthMultiplier =
                Mathf.Clamp01(Mathf.Min(powerPercent, healthPercent));

            // Example: power 0.8, health 0.5 and max 1000 give multiplier 0.5 and a range of 500,
            // so the weaker of the two limits the range.
            currentWeaponsRange = Mathf.Clamp(systemHealthMultiplier * maxWeaponsRange, 0, maxWeaponsRange);
        }

        private void CurrentWeaponsRangeChangedHook(float oldValue, float newValue)
        {
            Signals.Get<CurrentWeaponsRangeChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        }

        [Server]
        private void SetMaxWeaponsRange(float newValue)
        {
            // Negative inputs become 0. The current range is recomputed at once instead of waiting
            // for the next slow tick.
            maxWeaponsRange = Mathf.Max(0, newValue);
            UpdateCurrentWeaponsRange();
        }

        /// <summary>
        /// Also registered as a signal listener, so a dispatched signal calls this Command, which
        /// Mirror runs on the server for any client. data is JSON for a MultipurposeFloatValueCue.
        /// </summary>
        [Command(requiresAuthority = false)]
        private void CmdSetMaxWeaponsRange(int targetObjectId, string data)
        {
            if (spawnedObject.Id != targetObjectId)
                return;

            // Parse failures only log; the range stays unchanged.
            if (JsonHelper.TryDeserializeObject(data, out MultipurposeFloatValueCue cue))
            {
                SetMaxWeaponsRange(cue.value);
            }
            else
            {
                Debug.LogError($"[WeaponsLauncherState] Failed to parse Set Max Weapons Range cue: {data}");
            }
        }

        [Server]
        private void RequestFireWeapon(int targetId, string launcherId, WeaponTarget targetSystem)
        {
            FireWeaponRequested?.Invoke(targetId, launcherId, targetSystem);
        }

        [Command(requiresAuthority = false)]
        private void CmdRequestFireWeapon(int targetObjectId, string data)
        {
            if (spawnedObject.Id != targetObjectId)
                return;

            if (JsonHelper.TryDeserializeObject(data, out FireWeaponCue cue))
            {
                WeaponTarget weaponTarget;
                // If cue.targetSystem is not a defined WeaponTarget member, a warning is logged
                // and UpperHull is used instead of rejecting the request.
                if (Enum.IsDefined(typeof(WeaponTarget), cue.targetSystem))
                {
                    weaponTarget = (WeaponTarget)cue.targetSystem;
                }
                else
                {
                    Debug.LogWarning($"Invalid target system value: {cue.targetSystem}");
                    weaponTarget = WeaponTarget.UpperHull; // Default to a safe value
                }
                RequestFireWeapon(cue.targetId, cue.launcherId, weaponTarget);
            }
            else
            {
                Debug.LogError($"[WeaponsLauncherState] Failed to parse Fire Weapon cue: {data}");
            }
        }

        /// <summary>
        /// Dispatches only the new value with the object ID; oldValue is not used.
        /// </summary>
        private void MaxWeaponsRangeChangedHook(float oldValue, float newValue)
        {
            Signals.Get<MaxWeaponsRangeChangedSignal>().Dispatch(spawnedObject.Id, newValue);
        }

        /// <summary>
        /// Each dictionary hook forwards launcher ID and value with the ship's object ID. Because
        /// of the wiring in Awake, it fires for both added and changed entries.
        /// </summary>
        private void LoadedWeaponIdChangedHook(string key, string value)
        {
            Signals.Get<LoadedWeaponIdChangedSignal>().Dispatch(spawnedObject.Id, key, value);
        }

        private void LoadedWeaponLabelChangedHook(string key, string value)
        {
            Signals.Get<LoadedWeaponLabelChangedSignal>().Dispatch(spawnedObject.Id, key, value);
        }

        /// <summary>
        /// Fires on initial Add, on inventory-driven Set and on RefreshHooks replays.
        /// </summary>
        private void AmmoChangedHook(string key, int value)
        {
            Signals.Get<AmmoChangedSignal>().Dispatch(spawnedObject.Id, key, value);
        }

        private void MaxAmmoChangedHook(string key, int value)
        {
            Signals.Get<MaxAmmoChangedSignal>().Dispatch(spawnedObject.Id, key, value);
        }

        private void AmmoLabelChangedHook(string key, string value)
        {
            Signals.Get<AmmoLabelChangedSignal>().Dispatch(spawnedObject.Id, key, value);
        }

        private void FiringWindUpTimeChangedHook(string key, float value)
        {
            Signals.Get<FireWeaponWindUpChangedSignal>().Dispatch(spawnedObject.Id, key, value);
        }

        /// <summary>
        /// The last dictionary hook; like the others, it carries no old value.
        /// </summary>
        private void FiringCooldownChangedHook(string key, float value)
        {
            Signals.Get<FireWeaponCooldownChangedSignal>().Dispatch(spawnedObject.Id, key, value);
        }
    }
}
