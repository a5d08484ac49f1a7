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

        private float _lastCameraShakeTime = -1000f;
        private const string ShieldSystemId = "Shields";

        public void ApplyWeaponHit(SpawnedObject source, Vector3 impactPoint, Weapon details, WeaponTarget targetSystem)
        {
            Cue.CreateAndExecute("Scripts.TriggerCueCardFromFile", new
            {
                id = "ShipDamageSoundEffect"
            }, spawnedObject.Id);

            float incomingDamage = details.config.effectValue * 1f * defenseState.DamageMultiplier;
            if (defenseState.DamageAbsorptionEnabled)
                incomingDamage *= 0.25f;
            incomingDamage = ApplyShields(incomingDamage, impactPoint);

            if (incomingDamage > cameraShakeThreshold && Time.time > _lastCameraShakeTime + cameraShakeCooldown)
            {
                _lastCameraShakeTime = Time.time;
                Cue.CreateAndExecute("Scripts.TriggerCueCardFromFile", new
                {
                    id = "CameraShake"
                }, spawnedObject.Id);
            }

            int damageRemaining = Mathf.CeilToInt(incomingDamage);
            const int maxIterations = 10;
            int iterations = 0;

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

            float angleFromLeft = 0f;
            float angleFromRight = 0f;

            Vector3 hitDirection = hitPoint - model.position;
            Vector3 front = model.forward;
            Vector3 right = model.right;

            angleFromRight = Vector3.Angle(hitDirection, front);
            angleFromLeft = Vector3.Angle(hitDirection, right);

            defenseState.OnImpact(hitDirection);

            if (shieldController.ShieldsUp)
            {
                int shieldDamage = (int)(finalDamage * 0.1f);
                systemHealthController.ModifySystemHealth(ShieldSystemId, -shieldDamage);

                float newShieldDamage;

                if (angleFromRight <= 60f)
                {
                    newShieldDamage = 0.85f * shieldController.GetNormalizedFrontShields() * finalDamage;
                }
                else if (angleFromRight >= 120f)
                {
                    newShieldDamage = 0.85f * shieldController.GetNormalizedBackShields() * finalDamage;
                }
                else if (angleFromLeft <= 90f)
                {
                    newShieldDamage = 0.85f * shieldController.GetNormalizedRightShields() * finalDamage;
                }
                else
                {
                    newShieldDamage = 0.85f * shieldController.GetNormalizedLeftShields() * finalDamage;
                }

                finalDamage -= newShieldDamage;
            }

            return finalDamage;
        }
    }
}
