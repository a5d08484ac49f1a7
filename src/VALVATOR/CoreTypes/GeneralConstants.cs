/*
 * Shared constants: a 0.2 targetable-system offline threshold, unidentified-object name and marker
 * text, and the player ship label.
 */
namespace VALVATOR.CoreTypes
{
	public static class GeneralConstants
	{
		public const float TargetableSystemOfflineThreshold = 0.2f;

		public const string UnidentifiedName = "Unidentified Object";
		public const string UnidentifiedMarker = "(Unidentified) ";

		public const string PlayerShipLabel = "PlayerShip";
	}
}
