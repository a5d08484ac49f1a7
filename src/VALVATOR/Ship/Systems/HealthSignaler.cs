/*
 * Configures the base signaler for system health, passing SystemHealthController.MaxSystemHealth
 * as MaxValue and the health-percent signal as TargetSignal.
 */
using VALVATOR.CoreTypes.Messaging;
using deVoid.Utils;

namespace VALVATOR.Ship.Systems
{
    public class HealthSignaler : SystemSignalerBase
    {
        protected override float MaxValue => SystemHealthController.MaxSystemHealth;

        protected override ASignal<int, string, float> TargetSignal =>
            Signals.Get<SystemHealthPercentChangedSignal>();
    }
}
