/*
 * Repair rate and bounds for the help-request interval; Validate corrects bad values in place and
 * logs a warning for each correction.
 */
using System;
using UnityEngine;

namespace VALVATOR.Config
{
    [Serializable]
    public class RepairsConfig
    {
        public float repairAmountPerSecond = 1f;
        public float minHelpRequestIntervalSeconds = 30f;
        public float maxHelpRequestIntervalSeconds = 60f;

        public void Validate()
        {
            // A negative rate is clamped, so -2 becomes 0; 0 itself is accepted without a warning.
            if (repairAmountPerSecond < 0f)
            {
                Debug.LogWarning($"[RepairsConfig] repairAmountPerSecond {repairAmountPerSecond} is negative; using 0.");
                repairAmountPerSecond = 0f;
            }

            // Only max is changed: min 30 with max 20 becomes 30 and 30, and equal bounds pass
            // unchanged.
            if (maxHelpRequestIntervalSeconds < minHelpRequestIntervalSeconds)
            {
                Debug.LogWarning($"[RepairsConfig] maxHelpRequestIntervalSeconds is below minHelpRequestIntervalSeconds; using the minimum.");
                maxHelpRequestIntervalSeconds = minHelpRequestIntervalSeconds;
            }
        }
    }
}
