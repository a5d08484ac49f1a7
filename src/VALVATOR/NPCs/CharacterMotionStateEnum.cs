/*
 * Motion states a character can be put into; FdSensors uses GoToPoint with a target point.
 */
namespace VALVATOR.NPCs
{
    public enum CharacterMotionStateEnum
    {
        None,
        HoldPosition,
        Meander,
        Follow,
        AttackMotion,
        Ram,
        GoToPoint,
        Patrol,
        WarpOut,
        Cue,
        Protect,
        TakeCover,
        AutoNav
    }
}
