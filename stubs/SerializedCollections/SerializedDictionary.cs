// Stand-in for AYellowpaper.SerializedCollections: a SerializedDictionary is a Dictionary that the inspector shows.
using System;
using System.Collections.Generic;

namespace AYellowpaper.SerializedCollections
{
    [Serializable]
    public class SerializedDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}
