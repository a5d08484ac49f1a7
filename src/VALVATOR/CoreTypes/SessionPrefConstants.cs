/*
 * Keys for the assigned ship, ship config, crew station and server IP address;
 * AssignedShipConfigFallbackValue is a value, not a key.
 */
namespace VALVATOR.CoreTypes
{
	public static class SessionPrefConstants
	{
		public const string AssignedShipIdKey = "Assigned Ship ID";
		public const string AssignedShipConfigIdKey = "Assigned Ship Config ID";
		public const string AssignedShipConfigFallbackValue = "Example_Ship";
		public const string AssignedCrewStationKey = "Assigned Crew Station";

		public const string ServerIPAddressKey = "Server IP Address";
	}
}
