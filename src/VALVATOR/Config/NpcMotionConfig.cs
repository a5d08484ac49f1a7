/*
 * The nullable fields stay null when the JSON omits them, so an absent value can be told apart
 * from a set one.
 */
using System;

namespace VALVATOR.Config
{
    [Serializable]
    public class NpcMotionConfig
    {
        public float? NormalizedSpeed;
        public float? NormalizedTurnSpeed;
        public bool? CanMove;
        public string initialState;
        public float? AggroRange;
    }
}
