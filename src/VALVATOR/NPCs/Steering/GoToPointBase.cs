/*
 * Base for go-to-point controllers: GoToPoint reactivates the GameObject and sets Active, and the
 * class holds the NpcMotion that subclasses report arrival to.
 */
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.Setup;
using deVoid.Utils;
using UnityEngine;
using Random = UnityEngine.Random;

namespace VALVATOR.NPCs.Steering
{
    public class GoToPointBase : MotionControlBase
    {
        [SerializeField] protected NpcMotion npcMotion;
        
        internal virtual void GoToPoint(Vector3 newPoint)
        {
            gameObject.SetActive(true);
            Active = true;
        }
    }
}
