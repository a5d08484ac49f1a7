/*
 * Change notifications for ship systems, reactor, repairs, damage, shields and inventory. Each
 * starts with an int; the per-system signals add a system string before the float percent.
 */
using deVoid.Utils;

namespace VALVATOR.CoreTypes.Messaging
{
    public class SystemHealthPercentChangedSignal : ASignal<int, string, float> { }
    public class SystemPowerPercentChangedSignal : ASignal<int, string, float> { }

    public class ReactorTemperatureChangedSignal : ASignal<int, float> { }
    public class ReactorShowBlowoutWarningChangedSignal : ASignal<int, bool> { }
    public class ReactorBlowoutWarningSecondsChangedSignal : ASignal<int, float> { }
    public class ReactorBlowoutNameChangedSignal : ASignal<int, string> { }

    public class RepairSpeedChangedSignal : ASignal<int, float> { }

    public class DamageMultiplierChangedSignal : ASignal<int, float> { }
    public class ShieldsUpChangedSignal : ASignal<int, bool> { }

    /// <summary>
    /// Unlike the crew-station requests, this icon request carries no client connection.
    /// </summary>
    public class RequestInventoryIconSpriteSignal : ASignal<int, string> { }
    public class InventorySlotRemovedSignal : ASignal<int, string> { }
}
