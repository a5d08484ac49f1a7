using System;

namespace VALVATOR.Weapons
{
    // How a weapon looks when fired.
    [Serializable]
    public class WeaponStyle
    {
    }
}
