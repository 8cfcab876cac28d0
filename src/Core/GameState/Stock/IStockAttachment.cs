/*
 * Stock item that can be attached to a ShipStock at a numbered port, detached from it, queried for
 * that ship and port, and erased.
 */
namespace JALNERO.Core.GameState.Stock
{
    public interface IStockAttachment : IStock<IStockAttachment>
    {
        void setAttachedShip(ShipStock ship, int port);

        void unsetAttachedShip();

        ShipStock getAttachedShip();

        int getAttachedShipPort();

        void erase();
    }
}
