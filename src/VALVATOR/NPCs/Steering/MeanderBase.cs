/*
 * Base for meander controllers: it remembers where meandering started and restarts meandering when
 * one point has been pursued longer than abandonTargetAfterSeconds.
 */
using UnityEngine;

namespace VALVATOR.NPCs.Steering
{
    public class MeanderBase : MotionControlBase
    {
        [SerializeField] private float abandonTargetAfterSeconds = 120;

        protected Vector3 Center = Vector3.zero;
        
        /// <summary>
        /// Example: at Time.time 0 the check compares 0 with -1000 + 120 = -880, so the first
        /// Update that can move triggers BeginMeander.
        /// </summary>
        private float _lastFindTargetTime = -1000;

        internal virtual void BeginMeander()
        {
            gameObject.SetActive(true);
            Center = transform.position;
            Active = true;
        }

        protected virtual void FindNewTarget()
        {
            _lastFindTargetTime = Time.time;
        }

        private void Update()
        {
            if (!CanMove() || Time.time <= _lastFindTargetTime + abandonTargetAfterSeconds)
            {
                return;
            }

            // BeginMeander re-centres on the current position, so an NPC that is stuck then
            // wanders around where it now is.
            BeginMeander();
        }
    }
}
