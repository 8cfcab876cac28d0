using JALNERO.Core.Data;
using JALNERO.Core.GameState.Stock;

namespace JALNERO.Core.Tactical.Ship
{
    /// <summary>
    /// Contract for parts initialised from a StockItemAttachable that return their GameData.
    /// </summary>
    internal interface IPart
    {
        void initialisePart(StockItemAttachable stockItemAttachable);

        GameData getData();
    }
}
