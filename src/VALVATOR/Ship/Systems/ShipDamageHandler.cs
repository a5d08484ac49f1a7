/*
 * Turns a weapon hit into damage on the ship's systems. ApplyWeaponHit plays a damage sound cue,
 * scales the weapon's effect value by the defense state, and passes it through ApplyShields.
 * ApplyShields reports the impact direction, wears down the Shields system, and subtracts a share
 * based on which shield facing was struck. What is left may trigger a rate-limited camera shake.
 * It is then dealt in random chunks, each chunk to a randomly chosen system through
 * SystemHealthController.
 */
using deVoid.Utils;
using VALVATOR.CoreTypes;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.NPCs;
using VALVATOR.NPCs.Spawning;
using VALVATOR.Ship.Defense;
using VALVATOR.Weapons;
using VALVATOR.Scripting;
using UnityEngine;

namespace VALVATOR.Ship.Systems
{
    public class ShipDamageHandler : MonoBehaviour, IWeaponHitConsumer
    {
        [SerializeField] private SpawnedObject spawnedObject;
        [SerializeField] private SystemHealthController systemHealthController;
        [SerializeField] private ShieldController shieldController;
        [SerializeField] private DefenseState defenseState;
        [SerializeField] private Transform model;

        [Header("Settings")]
        [SerializeField] private int maxChunkSize = 80;

        [Header("Camera Shake")]
        [SerializeField] private int cameraShakeThreshold = 50;
        [SerializeField] private float cameraShakeCooldown = 2f;

        /// <summary>
        /// Starts far in the past so the very first heavy hit can shake the camera without waiting
        /// out the cooldown.
        /// </summary>
        private float _lastCameraShakeTime = -1000f;
        private const string ShieldSystemId = "Shields";

        public void ApplyWeaponHit(SpawnedObject source, Vector3 impactPoint, Weapon details, WeaponTarget targetSystem)
        {
            Cue.CreateAndExecute("Scripts.TriggerCueCardFromFile", new
            {
                id = "ShipDamageSoundEffect"
            }, spawnedObject.Id);

            // Example: effectValue 100 with DamageMultiplier 1.2 gives 120, and absorption mode
            // cuts that to 30 before shields are applied.
            float incomingDamage = details.config.effectValue * defenseState.DamageMultiplier;
            if (defenseState.DamageAbsorptionEnabled)
                incomingDamage *= 0.25f;
            incomingDamage = ApplyShields(incomingDamage, impactPoint);

            // The threshold is checked against damage after shields, so a heavy hit soaked up by
            // strong shields does not shake the camera; the cooldown is measured from the last
            // shake that actually fired.
            if (incomingDamage > cameraShakeThreshold && Time.time > _lastCameraShakeTime + cameraShakeCooldown)
            {
                _lastCameraShakeTime = Time.time;
                Cue.CreateAndExecute("Scripts.TriggerCueCardFromFile", new
                {
                    id = "CameraShake"
                }, spawnedObject.Id);
            }

            // Rounding up means even 0.2 remaining damage becomes one point; zero or negative
            // damage skips the loop entirely.
            int damageRemaining = Mathf.CeilToInt(incomingDamage);
            const int maxIterations = 10;
            int iterations = 0;

            // Random.Range with ints excludes its upper bound, so each chunk is 1 to
            // maxChunkSize-1 points, clamped so the last chunk never exceeds what remains (60
            // remaining with a roll of 75 deals 60). The loop stops after 10 chunks, so anything
            // still left at that point is not dealt. Each chunk may land on a different system.
            while (damageRemaining > 0 && iterations < maxIterations)
            {
                int chunkAmount = Mathf.Clamp(Random.Range(1, maxChunkSize), 1, damageRemaining);
                systemHealthController.ModifyRandomSystemHealth(-chunkAmount);
                damageRemaining -= chunkAmount;
                iterations++;
            }
        }

        private float ApplyShields(float incomingDamage, Vector3 hitPoint)
        {
            float finalDamage = incomingDamage;

            float angleFromRight = 0f;
            float angleFromFront = 0f;

            // Vector3.Angle is unsigned (0 to 180), so the front angle alone cannot separate left
            // from right; the right-vector angle settles that below.
            Vector3 hitDirection = hitPoint - model.position;
            Vector3 front = model.forward;
            Vector3 right = model.right;

            angleFromFront = Vector3.Angle(hitDirection, front);
            angleFromRight = Vector3.Angle(hitDirection, right);

            // The defense state is told about every impact, whether or not shields are up.
            defenseState.OnImpact(hitDirection);

            if (shieldController.ShieldsUp)
            {
                // The Shields system itself loses 10% of the incoming damage, cast to int (45
                // becomes 4, anything under 10 becomes 0); this wear does not reduce the damage
                // returned.
                int shieldDamage = (int)(finalDamage * 0.1f);
                systemHealthController.ModifySystemHealth(ShieldSystemId, -shieldDamage);

                float absorbedDamage;

                // Sectors: within 60 degrees of forward is front, 120 or more is back, and the
                // band between is a side. Example: a hit straight off the right side has front
                // angle 90 and right angle 0, so the right shields absorb it.
                if (angleFromFront <= 60f)
                {
                    // The absorbed share grows with the absorption factor and with the normalized
                    // strength of the struck facing, and it is subtracted from the damage after
                    // this if-chain.
                    absorbedDamage = ShieldConstants.ShieldAbsorptionFactor * shieldController.GetNormalizedFrontShields() * finalDamage;
                }
                else if (angleFromFront >= 120f)
                {
                    absorbedDamage = ShieldConstants.ShieldAbsorptionFactor * shieldController.GetNormalizedBackShields() * finalDamage;
                }
                else if (angleFromRight <= 90f)
                {
                    absorbedDamage = ShieldConstants.ShieldAbsorptionFactor * shieldController.GetNormalizedRightShields() * finalDamage;
                }
                else
                {
                    absorbedDamage = ShieldConstants.ShieldAbsorptionFactor * shieldController.GetNormalizedLeftShields() * finalDamage;
                }

                finalDamage -= absorbedDamage;
            }

            return finalDamage;
        }
    }
}
