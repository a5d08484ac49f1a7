/*
 * Two viewscreen camera views: first person and third person.
 */
namespace VALVATOR.CoreTypes
{
	public enum ViewscreenCameraPosition
	{
		FirstPerson,
		ThirdPerson
	}
}
