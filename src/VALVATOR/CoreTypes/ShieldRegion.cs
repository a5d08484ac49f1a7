/*
 * The four shield regions: front, back, left and right.
 */
namespace VALVATOR.CoreTypes
{
	public enum ShieldRegion
	{
		Front,
		Back,
		Left,
		Right
	}
}
