/*
 * A ship's maximum weapons range and its launcher configs, empty by default.
 */
using System;
using System.Collections.Generic;

namespace VALVATOR.Config
{
    [Serializable]
    public class ShipWeaponSystemConfig
    {
        public float maxWeaponsRange;
        public List<WeaponsLauncherConfig> launchers = new();
    }
}
