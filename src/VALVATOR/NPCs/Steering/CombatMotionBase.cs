/*
 * Base for combat motion controllers: AttackTarget reactivates the controller's GameObject and
 * marks it Active. GetAttackTarget reports no target unless a subclass overrides it.
 */
using System;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.Setup;
using deVoid.Utils;
using UnityEngine;
using UnitySteer;
using UnitySteer.Behaviors;
using UnitySteer.Helpers;
using Random = UnityEngine.Random;

namespace VALVATOR.NPCs.Steering
{
    public class CombatMotionBase : MotionControlBase
    {
        internal virtual void AttackTarget(DetectableObject newTarget)
        {
            gameObject.SetActive(true);
            Active = true;
        }

        internal virtual DetectableObject GetAttackTarget()
        {
            return null;
        }
    }
}
