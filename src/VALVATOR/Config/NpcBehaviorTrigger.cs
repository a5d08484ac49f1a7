using System;
using System.Collections.Generic;

namespace VALVATOR.Config
{
    // Cue cards run when a behaviour event happens, at most maxTriggers times (0: no limit).
    [Serializable]
    public class NpcBehaviorTrigger
    {
        public List<string> cueCardIds = new();
        public int maxTriggers;
        /// <summary>
        /// Starts at 0 unless the JSON gives a value.
        /// </summary>
        public int currentTriggerCount;
    }
}
