/*
 * Applies weapon hits from the owning spawned object to a target. It picks an impact point, logs
 * the shot, then passes the hit to the target's ApplyWeaponHit. SetLaunchPoints replaces the whole
 * launch point list.
 */
using System.Collections.Generic;
using UnityEngine;
using VALVATOR.NPCs.Spawning;
using VALVATOR.Weapons;

namespace VALVATOR.NPCs.Combat
{
    // Fires weapons from a spawned object at others.
    public class CombatBase : MonoBehaviour
    {
        [SerializeField] private SpawnedObject spawnedObject;
        [SerializeField] private List<Transform> launchPoints = new();

        public SpawnedObject SpawnedObject
        {
            get => spawnedObject;
            set => spawnedObject = value;
        }

        public void SetLaunchPoints(List<Transform> newLaunchPoints)
        {
            launchPoints = newLaunchPoints;
        }

        // The hit lands on the target's side that faces the shooter.
        protected void FireWeaponInternal(SpawnedObject target, Weapon weapon, WeaponTarget targetSystem)
        {
            var targetPosition = target.transform.position;
            // The impact point sits one unit from the target toward the shooter. A target at
            // (10,0,0) and a shooter at the origin give (9,0,0). With no shooter, or one at the
            // same spot, the impact point is the target's position.
            var impactPoint = spawnedObject != null ? targetPosition + (spawnedObject.transform.position - targetPosition).normalized : targetPosition;
            // -1 in the log marks a hit with no shooter.
            Debug.Log($"[CombatBase] {(spawnedObject != null ? spawnedObject.Id : -1)} fires {weapon.config.id} at {target.Id} ({targetSystem})");
            target.ApplyWeaponHit(spawnedObject, impactPoint, weapon, targetSystem);
        }
    }
}
