/*
 * Serializable payload that carries a single Unity Vector3 value for a cue.
 */
using System;
using UnityEngine;

namespace VALVATOR.Scripting
{
    [Serializable]
    public class MultipurposeVector3ValueCue
    {
        public Vector3 value;
    }
}
