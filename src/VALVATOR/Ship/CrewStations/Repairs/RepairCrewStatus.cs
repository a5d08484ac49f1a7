/*
 * Three states a repair crew can be in: idle, travelling, repairing.
 */
namespace VALVATOR.Ship.CrewStations.Repairs
{
    public enum RepairCrewStatus
    {
        Idle,
        InTransit,
        Repairing
    }
}
