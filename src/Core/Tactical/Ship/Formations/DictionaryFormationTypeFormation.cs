/*
 * Concrete serializable dictionary type mapping each FormationType to a Formation.
 */
using System;

namespace JALNERO.Core.Tactical.Ship.Formations {
    [Serializable]
    public class DictionaryFormationTypeFormation : SerializableDictionary<FormationType, Formation> { }
}
