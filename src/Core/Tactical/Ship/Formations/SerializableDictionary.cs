using System;
using System.Collections.Generic;

namespace JALNERO.Core.Tactical.Ship.Formations
{
    /// <summary>
    /// A dictionary that concrete subclasses make serializable.
    /// </summary>
    [Serializable]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}
