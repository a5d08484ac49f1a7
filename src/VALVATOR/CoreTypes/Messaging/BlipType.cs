/*
 * Three blip categories: flight director, navigation and sensors, and weapons.
 */
namespace VALVATOR.CoreTypes.Messaging
{
	public enum BlipType
	{
		FlightDirector,
		NavigationAndSensors,
		Weapons
	}
}
