/*
 * Serializable payload with one float; ScriptUtility reads it as the wait-for-seconds duration.
 */
using System;

namespace VALVATOR.Scripting
{
    [Serializable]
    public class MultipurposeFloatValueCue
    {
        public float value;
    }
}
