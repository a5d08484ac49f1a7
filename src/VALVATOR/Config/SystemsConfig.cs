/*
 * Ship systems, each starting at health 75 and power 50 unless set, plus min and max bounds for
 * automatic wear and tear: interval 30 to 60 seconds and damage 1 to 5 by default.
 */
using System;
using System.Collections.Generic;

namespace VALVATOR.Config
{
    [Serializable]
    public class SystemsConfig
    {
        public List<SystemConfig> systems = new();
        public WearAndTearConfig automaticWearAndTear = new();

        [Serializable]
        public class SystemConfig
        {
            public string id;
            public float initialHealth = 75f;
            public float initialPower = 50f;
        }

        [Serializable]
        public class WearAndTearConfig
        {
            public float minIntervalSeconds = 30f;
            public float maxIntervalSeconds = 60f;
            public float minDamage = 1f;
            public float maxDamage = 5f;
        }
    }
}
