/*
 * Reactor tuning with defaults for omitted keys: blowout name, temperature deltas and change
 * speed, warning threshold, blowout warning duration, repair threshold and the count of systems
 * damaged.
 */
using System;

namespace VALVATOR.Config
{
    [Serializable]
    public class PowerConfig
    {
        public string blowoutName = "Blowout";
        public float tempDeltaAtMinEnergy = -1f;
        public float tempDeltaAtMaxEnergy = 1f;
        public float tempDeltaAtMinHealth = 1f;
        public float temperatureChangeSpeed = 1f;
        public float temperatureWarningThreshold = 80f;
        public float blowOutWarningDuration = 30f;
        public float blowOutRepairThreshold = 50f;
        public int systemsToDamageInBlowout = 3;
    }
}
