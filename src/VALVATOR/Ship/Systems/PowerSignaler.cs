/*
 * Specializes the base signaler for power, scaling values against MaxSystemPower and publishing
 * them on the system power percent-changed signal.
 */
using VALVATOR.CoreTypes.Messaging;
using deVoid.Utils;
using UnityEngine;

namespace VALVATOR.Ship.Systems
{
    public class PowerSignaler : SystemSignalerBase
    {
        protected override float MaxValue => PowerController.MaxSystemPower;

        protected override ASignal<int, string, float> TargetSignal => Signals.Get<SystemPowerPercentChangedSignal>();
    }
}
