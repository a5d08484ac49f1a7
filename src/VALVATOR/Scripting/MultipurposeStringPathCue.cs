/*
 * Serializable payload that carries a single string path for a cue.
 */
using System;

namespace VALVATOR.Scripting
{
    [Serializable]
    public class MultipurposeStringPathCue
    {
        public string path;
    }
}
