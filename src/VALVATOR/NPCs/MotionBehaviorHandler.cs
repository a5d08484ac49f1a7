/*
 * Fires NPC behavior cue cards when this object reports arriving at a ram target. A cooldown from
 * the config that Initialize supplies limits how often this happens.
 */
using VALVATOR.Config;
using VALVATOR.NPCs.Spawning;
using VALVATOR.Scripting;
using EditorAttributes;
using UnityEngine;

namespace VALVATOR.NPCs
{
    public class MotionBehaviorHandler : MonoBehaviour
    {
        [SerializeField]
        private SpawnedObject spawnedObject;

        [SerializeField]
        [ReadOnly]
        private NpcBehaviorConfig behaviorConfig;

        private float _lastArrivedTime;

        internal void Initialize(NpcBehaviorConfig newBehaviorConfig)
        {
            behaviorConfig = newBehaviorConfig;
        }

        /// <summary>
        /// A null trigger does nothing. A maxTriggers above zero caps firings using the count
        /// stored on the trigger. Each cue card id is then run against the given object Id.
        /// </summary>
        private static void ProcessNpcBehaviorTrigger(NpcBehaviorTrigger trigger, int targetObjectId)
        {
            if (trigger == null)
            {
                return;
            }

            if (trigger.maxTriggers > 0)
            {
                if (trigger.currentTriggerCount >= trigger.maxTriggers)
                {
                    return;
                }

                trigger.currentTriggerCount++;
            }

            foreach (string cueCardId in trigger.cueCardIds)
            {
                Cue.CreateAndExecute("Scripts.TriggerCueCardFromFile", new { id = cueCardId }, targetObjectId);
            }
        }

        public void OnRamArrived(SpawnedObject target)
        {
            if (behaviorConfig == null)
            {
                return;
            }

            // _lastArrivedTime starts at 0, so an arrival before Time.time reaches
            // RamArrivedCooldown is ignored. After that, any arrival closer than the cooldown to
            // the previous accepted one is dropped. A null target still fires the self trigger.
            if (Time.time - _lastArrivedTime < behaviorConfig.RamArrivedCooldown)
            {
                return;
            }

            _lastArrivedTime = Time.time;
            ProcessNpcBehaviorTrigger(behaviorConfig.onRamArrivedSelf, spawnedObject.Id);
            if (target != null)
            {
                ProcessNpcBehaviorTrigger(behaviorConfig.onRamArrivedOther, target.Id);
            }
        }
    }
}
