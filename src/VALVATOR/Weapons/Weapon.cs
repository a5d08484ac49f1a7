/*
 * Pairs a weapon's config with its visual style; both stay public and mutable.
 */
namespace VALVATOR.Weapons
{
    public class Weapon
    {
        public WeaponConfig config;
        public WeaponStyle style;

        public Weapon(WeaponConfig config, WeaponStyle style)
        {
            this.config = config;
            this.style = style;
        }
    }
}
