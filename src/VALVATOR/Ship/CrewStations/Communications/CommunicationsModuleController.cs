/*
 * Crew-station module controller for communications that adds nothing to its base class.
 */
namespace VALVATOR.Ship.CrewStations.Communications
{
    public class CommunicationsModuleController : CrewStationModuleController
    {

    }
}
