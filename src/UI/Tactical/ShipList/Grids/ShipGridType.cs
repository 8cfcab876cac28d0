/*
 * Ship list grid kinds: a single ship or a stack; Ship is the default.
 */
namespace JALNERO.UI.Tactical.ShipList.Grids
{
    public enum ShipGridType
    {
        Ship,
        Stack
    }
}
