using System;

namespace VALVATOR.Weapons
{
    // How a weapon looks when fired (no visuals in this project).
    [Serializable]
    public class WeaponStyle
    {
    }
}
