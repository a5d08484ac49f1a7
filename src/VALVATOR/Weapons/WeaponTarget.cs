/*
 * Parts of a target that a weapon hit can be aimed at.
 */
namespace VALVATOR.Weapons
{
    public enum WeaponTarget
    {
        Primary,
        UpperHull
    }
}
