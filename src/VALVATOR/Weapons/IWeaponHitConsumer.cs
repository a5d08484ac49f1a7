using UnityEngine;
using VALVATOR.NPCs.Spawning;

namespace VALVATOR.Weapons
{
    // Takes the weapon hits on a spawned object.
    public interface IWeaponHitConsumer
    {
        /// <summary>
        /// details carries both the config and the style of the weapon.
        /// </summary>
        void ApplyWeaponHit(SpawnedObject source, Vector3 impactPoint, Weapon details, WeaponTarget targetSystem);
    }
}
