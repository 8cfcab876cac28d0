/*
 * Sort keys for stock item lists: name, cost, or Null.
 */
namespace JALNERO.Core.GameState.Stock
{
    public enum StockItemSort
    {
        Name,
        Cost,
        Null
    }
}
