using UnityEngine;

namespace JALNERO.Core.Tactical.Map
{
    /// <summary>
    /// A place on the battle map a ship can be spawned at (ShipStock.spawnPointOfInterest): the
    /// Positioner puts the ship at item's position, or for a hostile wormhole a quarter of the way
    /// from the centre, facing away from it.
    /// </summary>
    public class PointOfInterest
    {
        public enum InterestType
        {
            HostileWormhole
        }

        public InterestType interestType;
        public Transform item;
    }
}
