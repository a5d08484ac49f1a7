/*
 * Weapons, sensor and comm signals, mostly shaped as (int, value) or (int, string, value) for
 * per-launcher state.
 */
using System;
using deVoid.Utils;
using VALVATOR.Weapons;

namespace VALVATOR.CoreTypes.Messaging
{
    /// <summary>
    /// The only signal here without an int: a string plus a callback that receives the Weapon, so
    /// the answer comes back through the Action rather than another signal.
    /// </summary>
    public class RequestWeaponSignal : ASignal<string, Action<Weapon>> { }

    public class CurrentWeaponsRangeChangedSignal : ASignal<int, float> { }
    public class MaxWeaponsRangeChangedSignal : ASignal<int, float> { }
    public class LoadedWeaponIdChangedSignal : ASignal<int, string, string> { }
    public class LoadedWeaponLabelChangedSignal : ASignal<int, string, string> { }
    public class AmmoChangedSignal : ASignal<int, string, int> { }
    public class MaxAmmoChangedSignal : ASignal<int, string, int> { }
    public class AmmoLabelChangedSignal : ASignal<int, string, string> { }
    public class FireWeaponWindUpChangedSignal : ASignal<int, string, float> { }
    public class FireWeaponCooldownChangedSignal : ASignal<int, string, float> { }

    public class CharacterClickedSignal : ASignal<int, BlipType> { }

    /// <summary>
    /// FdSensorScreenUi listens to the max and current range signals for sensors, weapons and
    /// comms, keeping only those whose int matches its assigned ship's Id.
    /// </summary>
    public class CurrentSensorRangeChangedSignal : ASignal<int, float> { }
    public class MaxSensorRangeChangedSignal : ASignal<int, float> { }
    public class HighlightSensorsTargetOnViewscreenChangedSignal : ASignal<int, bool> { }
    public class CurrentCommRangeChangedSignal : ASignal<int, float> { }
    public class MaxCommRangeChangedSignal : ASignal<int, float> { }
}
