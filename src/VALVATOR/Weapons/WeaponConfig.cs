using System;

namespace VALVATOR.Weapons
{
    // A weapon definition; effectValue is the damage of one hit.
    [Serializable]
    public class WeaponConfig
    {
        /// <summary>
        /// Public fields, so Unity serializes them and shows them in the inspector.
        /// </summary>
        public string id;
        public string label;
        public string ammoId;
        public float effectValue;
    }
}
