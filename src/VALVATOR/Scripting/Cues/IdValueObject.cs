/*
 * Serializable wrapper holding a single id field of any type T.
 */
using System;

namespace VALVATOR.Scripting.Cues
{
    [Serializable]
    public class IdValueObject<T>
    {
        public T id;

        public IdValueObject(T id)
        {
            this.id = id;
        }
    }
}
