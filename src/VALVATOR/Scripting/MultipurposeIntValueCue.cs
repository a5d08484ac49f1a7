/*
 * Serializable payload that carries a single int value for a cue.
 */
using System;

namespace VALVATOR.Scripting
{
    [Serializable]
    public class MultipurposeIntValueCue
    {
        public int value;
    }
}
