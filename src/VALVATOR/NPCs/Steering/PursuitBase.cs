/*
 * Stores the pursued target and activates the control; RaiseArrived gives listeners the target's
 * SpawnedObject, found on the target or a parent, or null if there is none.
 */
using System;
using UnitySteer.Behaviors;
using VALVATOR.NPCs.Spawning;

namespace VALVATOR.NPCs.Steering
{
    // Follows or rams a target; reports the arrival at it.
    public class PursuitBase : MotionControlBase
    {
        protected DetectableObject Target;

        public event Action<SpawnedObject> OnArrivedEvent;

        internal virtual void FollowTarget(DetectableObject newTarget)
        {
            gameObject.SetActive(true);
            Target = newTarget;
            Active = true;
        }

        protected void RaiseArrived()
        {
            OnArrivedEvent?.Invoke(Target.GetComponentInParent<SpawnedObject>());
        }
    }
}
