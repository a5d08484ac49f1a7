/*
 * Serializable class with no fields, for data that carries nothing at all.
 */
using System;

namespace VALVATOR.Scripting.Cues
{
    [Serializable]
    public class VoidDataObject
    {
    }
}
