/*
 * An NPC's behaviour settings: four cooldowns and one trigger per event, with Self and Other
 * variants for each collision phase and for ram arrival.
 */
using System;

namespace VALVATOR.Config
{
    [Serializable]
    public class NpcBehaviorConfig
    {
        /// <summary>
        /// The cooldowns default to 0; the triggers default to null, so an event missing from the
        /// JSON has no trigger object.
        /// </summary>
        public float EnterCooldown;
        public float StayCooldown;
        public float ExitCooldown;
        public float RamArrivedCooldown;

        public NpcBehaviorTrigger onSpawned;
        public NpcBehaviorTrigger onDied;
        public NpcBehaviorTrigger onCollisionEnterSelf;
        public NpcBehaviorTrigger onCollisionEnterOther;
        public NpcBehaviorTrigger onCollisionStaySelf;
        public NpcBehaviorTrigger onCollisionStayOther;
        public NpcBehaviorTrigger onCollisionExitSelf;
        public NpcBehaviorTrigger onCollisionExitOther;
        public NpcBehaviorTrigger onRamArrivedSelf;
        public NpcBehaviorTrigger onRamArrivedOther;
    }
}
