/*
 * Serializable payload that carries a single bool value for a cue.
 */
using System;

namespace VALVATOR.Scripting
{
    [Serializable]
    public class MultipurposeBoolValueCue
    {
        public bool value;
    }
}
