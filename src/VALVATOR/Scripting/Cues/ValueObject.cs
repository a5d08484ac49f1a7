/*
 * Serializable wrapper holding a single value field of any type T.
 */
using System;

namespace VALVATOR.Scripting.Cues
{
    [Serializable]
    public class ValueObject<T>
    {
        public T value;

        public ValueObject(T value)
        {
            this.value = value;
        }
    }
}
