/*
 * Fires NPC behavior cue cards when this object's collider or trigger enters, stays in or leaves
 * contact with another object. Unity's six collision and trigger callbacks feed three handlers, so
 * solid and trigger contacts share the same cooldown timestamps. Each handler does nothing until
 * Initialize supplies settings. It then checks its cooldown, runs the self trigger against this
 * object's Id, and runs the other trigger only when the touching object carries a SpawnedObject.
 */
using VALVATOR.Config;
using VALVATOR.NPCs.Spawning;
using VALVATOR.Scripting;
using EditorAttributes;
using UnityEngine;

namespace VALVATOR.NPCs
{
    public class CollisionHandler : MonoBehaviour
    {
        [SerializeField]
        private SpawnedObject spawnedObject;

        [SerializeField]
        [ReadOnly]
        private NpcBehaviorConfig settings;

        /// <summary>
        /// These times start at 0, so an event is ignored until Time.time passes its cooldown: with
        /// EnterCooldown 0.5, an enter at time 0.3 does nothing. The cooldowns are kept per
        /// handler, not per touching object, so a second object arriving inside the window is
        /// ignored too.
        /// </summary>
        private float _lastCollisionEnterTime;
        private float _lastCollisionStayTime;
        private float _lastCollisionExitTime;

        internal void Initialize(NpcBehaviorConfig newSettings)
        {
            settings = newSettings;
        }

        /// <summary>
        /// A null trigger does nothing, and a maxTriggers of zero or less means no limit. Otherwise
        /// the count stored on the trigger caps firings, so with maxTriggers 2 the third call
        /// returns early. Because the count lives on the trigger object, every caller given that
        /// same trigger shares it.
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

        private void OnCollisionEnter(Collision collision)
        {
            HandleEnter(collision.gameObject);
        }

        private void OnCollisionStay(Collision collision)
        {
            HandleStay(collision.gameObject);
        }

        private void OnCollisionExit(Collision collision)
        {
            HandleExit(collision.gameObject);
        }

        private void OnTriggerEnter(Collider other)
        {
            HandleEnter(other.gameObject);
        }

        private void OnTriggerStay(Collider other)
        {
            HandleStay(other.gameObject);
        }

        private void OnTriggerExit(Collider other)
        {
            HandleExit(other.gameObject);
        }

        private void HandleEnter(GameObject other)
        {
            if (settings == null)
            {
                return;
            }

            if (Time.time - _lastCollisionEnterTime < settings.EnterCooldown)
            {
                return;
            }

            _lastCollisionEnterTime = Time.time;
            // The self trigger fires even when the other object has no SpawnedObject.
            ProcessNpcBehaviorTrigger(settings.onCollisionEnterSelf, spawnedObject.Id);

            if (other.TryGetComponent(out SpawnedObject spawnedOther))
            {
                ProcessNpcBehaviorTrigger(settings.onCollisionEnterOther, spawnedOther.Id);
            }
        }

        private void HandleStay(GameObject other)
        {
            if (settings == null)
            {
                return;
            }

            // Stay is also held back while the enter cooldown runs. With EnterCooldown 1, a stay
            // half a second after an enter does nothing even if StayCooldown has passed.
            if (Time.time - _lastCollisionStayTime < settings.StayCooldown || Time.time - _lastCollisionEnterTime < settings.EnterCooldown)
            {
                return;
            }

            _lastCollisionStayTime = Time.time;
            ProcessNpcBehaviorTrigger(settings.onCollisionStaySelf, spawnedObject.Id);

            if (other.TryGetComponent(out SpawnedObject spawnedOther))
            {
                ProcessNpcBehaviorTrigger(settings.onCollisionStayOther, spawnedOther.Id);
            }
        }

        private void HandleExit(GameObject other)
        {
            if (settings == null)
            {
                return;
            }

            if (Time.time - _lastCollisionExitTime < settings.ExitCooldown)
            {
                return;
            }

            _lastCollisionExitTime = Time.time;
            ProcessNpcBehaviorTrigger(settings.onCollisionExitSelf, spawnedObject.Id);

            if (other.TryGetComponent(out SpawnedObject spawnedOther))
            {
                ProcessNpcBehaviorTrigger(settings.onCollisionExitOther, spawnedOther.Id);
            }
        }
    }
}
