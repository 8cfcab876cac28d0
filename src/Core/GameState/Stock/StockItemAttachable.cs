/*
 * Tracks which ship and port an attachable stock item is bound to. Attaching copies the ship's
 * status and faction onto the item, and detaching resets the port and returns the item to storage.
 */
using JALNERO.Core.Data;
using UnityEngine;


namespace JALNERO.Core.GameState.Stock
{
    public abstract class StockItemAttachable : StockItem, IStockAttachment, IStock<IStockAttachment>
    {
        /// <summary>
        /// A value of -1 means the item is not attached; unsetAttachedShip puts it back to -1.
        /// </summary>
        private int portNumber = -1;

        public int getAttachedShipPort() => portNumber; 
        
        private ShipStock attachedTo;
        


        public void setAttachedShip(ShipStock ship, int portNum)
        {
            attachedTo = ship;
            portNumber = portNum;
            setStatus(ship.getStatus());
            setFaction(ship.getFaction());
        }
        public override void destroy()
        {
            // Only an attached item asks its ship to detach the port it occupies before the base
            // teardown runs.
            if (attachedTo != null)
            {
                attachedTo.detachItem(portNumber);
            }

            base.destroy();
        }
        public void unsetAttachedShip()
        {
            attachedTo = null;            
            portNumber = -1;
            setStatus(StockItemStatus.Storage);
        }

        /// <summary>
        /// The base version only marks the item Active and returns no object; subclasses override
        /// it to spawn one.
        /// </summary>
        public virtual GameObject addToScene(SceneAddMethod method = SceneAddMethod.AtPosition)
        {
            setStatus(StockItemStatus.Active);
            return null;
        }
        public ShipStock getAttachedShip()
        {
            return attachedTo;
        }

        public virtual void erase() { }
    }
}
