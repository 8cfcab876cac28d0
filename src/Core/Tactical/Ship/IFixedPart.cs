/*
 * Contract for fixed parts: initialise without arguments and return their GameData.
 */
using JALNERO.Core.Data;

namespace JALNERO.Core.Tactical.Ship
{
    internal interface IFixedPart
    {
        void initialiseFixedPart();

        GameData getData();
    }
}
