/*
 * One launcher: id, loaded weapon, ammo capacity and label, firing wind-up and cooldown times.
 */
using System;

namespace VALVATOR.Config
{
    [Serializable]
    public class WeaponsLauncherConfig
    {
        public string id;
        public string loadedWeapon;
        public int maxAmmo;
        public string ammoLabel;
        public float firingWindUpTime;
        public float firingCooldown;
    }
}
