/*
 * Sort directions for stock item lists: ascending, descending, or Null.
 */
namespace JALNERO.Core.GameState.Stock
{
    public enum StockItemSortDir
    {
        Asc,
        Desc,
        Null
    }
}
