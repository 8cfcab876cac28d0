/*
 * Pairs one ship's stock with one module's data; the constructor stores both references as given,
 * without checking them.
 */
using System;
using JALNERO.Core.Data;
using JALNERO.Core.GameState.Stock;

namespace JALNERO.Core.Tactical.Ship
{
    [Serializable]
    public class ModuleController
    {
        private ShipStock shipStock;
        /// <summary>
        /// Unlike shipStock, this field is public, so any caller can replace it after construction.
        /// </summary>
        public ModuleData moduleData;

        public ModuleController(ShipStock shipStock, ModuleData moduleData)
        {
            this.shipStock = shipStock;
            this.moduleData = moduleData;
        }
    }
}
