/*
 * Serializable payload that carries a single string id for a cue.
 */
using System;

namespace VALVATOR.Scripting
{
    [Serializable]
    public class MultipurposeStringIdCue
    {
        public string id;
    }
}
