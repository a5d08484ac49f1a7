/*
 * Crew sensors class for operations that adds nothing to its base class.
 */
using VALVATOR.Ship.Shared;


namespace VALVATOR.Ship.CrewStations.Navigation
{
    public class OperationsSensors : CrewSensorsBase
    {

    }
}
