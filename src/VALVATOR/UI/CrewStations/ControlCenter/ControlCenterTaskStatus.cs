/*
 * Three states of a control-center task; Pending is the default (0).
 */
namespace VALVATOR.UI.CrewStations.ControlCenter
{
    public enum ControlCenterTaskStatus
    {
        Pending,
        Active,
        Completed
    }
}
