/*
 * Serializable payload that carries a single string value for a cue.
 */
using System;

namespace VALVATOR.Scripting
{
    [Serializable]
    public class MultipurposeStringValueCue
    {
        public string value;
    }
}
