/*
 * Fires ship weapons when the weapons system state raises a fire request, checking the target, a
 * loaded weapon and ammo in that order before firing. The handler is subscribed only while the
 * component is enabled. Initialize sets SpawnedObject and the weapons state, so it must run before
 * any request arrives. Each successful shot goes through the inherited fire call and then uses up
 * one unit of the weapon's ammo.
 */
using VALVATOR.Config;
using VALVATOR.NPCs.Spawning;
using VALVATOR.Ship.Inventory;
using VALVATOR.Weapons;
using Mirror;
using UnityEngine;

namespace VALVATOR.Ship.Weapons
{
    public class ShipWeaponsController : NPCs.Combat.CombatBase
    {
        [SerializeField] private WeaponsSystemState weaponsSystemState;
        [SerializeField] private InventoryState inventoryState;

        public float MaxWeaponsRange => weaponsSystemState.MaxWeaponsRange;

        private void OnEnable()
        {
            weaponsSystemState.FireWeaponRequested += OnFireWeaponRequested;
        }

        private void OnDisable()
        {
            weaponsSystemState.FireWeaponRequested -= OnFireWeaponRequested;
        }

        public void Initialize(ShipWeaponSystemConfig shipWeaponSystemConfig, SpawnedObject spawnedObject)
        {
            SpawnedObject = spawnedObject;
            weaponsSystemState.Initialize(shipWeaponSystemConfig);
        }

        /// <summary>
        /// A failed check logs an error and returns, so nothing is fired and no ammo is taken.
        /// </summary>
        private void OnFireWeaponRequested(int attackTargetId, string launcherId, WeaponTarget targetSystem)
        {
            SpawnedObject target = SpawnedObject.GetSpawnedObjectById(attackTargetId);

            if (target == null)
            {
                Debug.LogError($"[ShipWeaponsController] Target with ID {attackTargetId} not found");
                return;
            }

            Weapon weaponToFire = weaponsSystemState.GetLoadedWeaponForLauncherId(launcherId);

            if (weaponToFire == null)
            {
                Debug.LogError($"[ShipWeaponsController] Could not find loaded weapon in launcher {launcherId}");
                return;
            }

            // A quantity of zero or less blocks the shot. A count of 1 passes, and one item is
            // then removed.
            if (inventoryState.GetQuantityForItemId(weaponToFire.config.ammoId) <= 0)
            {
                Debug.LogError($"[ShipWeaponsController] No ammo for weapon {weaponToFire.config.id}");
                return;
            }

            FireWeapon(target, weaponToFire, targetSystem);
        }

        private void FireWeapon(SpawnedObject target, Weapon weaponToFire, WeaponTarget targetSystem)
        {
            FireWeaponInternal(target, weaponToFire, targetSystem);
            // This runs after the inherited fire call and removes exactly one item, keyed by the
            // weapon config's ammo id.
            inventoryState.RemoveItems(weaponToFire.config.ammoId, 1);
        }
    }
}
