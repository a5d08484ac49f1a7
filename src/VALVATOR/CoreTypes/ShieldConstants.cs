/*
 * Shield level caps of six per shield and sixteen in total, plus two absorption factors.
 */
namespace VALVATOR.CoreTypes
{
	public static class ShieldConstants
	{
		public const int MaxIndividualShieldLevel = 6;
		public const int MaxTotalShieldLevel = 16;
		public const float DamageAbsorptionFactor = 0.75f;
		public const float ShieldAbsorptionFactor = 0.85f;
	}
}
