/*
 * Keeps a ship's four flight figures. The constructor reads them from ship data alone.
 * updateWithFullInfo reloads them from the database ship's data, or from the ship's own data when
 * there is none, then multiplies in the stock's tech scaling and the systems' speed buffs. The
 * getters return the values from the last load.
 */
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Database;
using JALNERO.Core.GameState.Stock;

namespace JALNERO.Core.Tactical.Ship
{
    /// <summary>
    /// The ship's working flight figures. Built from the ship data alone; updateWithFullInfo then
    /// adds the tech scaling of the stock (1 + scale, as turrets scale theirs) and, for the speeds,
    /// the buffs of the ship's systems. Systems asks for an update whenever its buffs change.
    /// </summary>
    public class FlightCharacteristicsCache
    {
        private float movementSpeed;
        private float movementInertia;
        private float turnSpeed;
        private float turnInertia;

        public FlightCharacteristicsCache(ShipData shipData)
        {
            setFromData(shipData);
        }

        private void setFromData(ShipData shipData)
        {
            // When the data or its flight characteristics are missing, the fields keep their
            // previous values, which are zero on a new cache.
            if (shipData != null && shipData.flightCharacteristics != null)
            {
                FlightCharacteristics fc = shipData.flightCharacteristics;
                movementSpeed = fc.movementSpeed;
                movementInertia = fc.movementInertia;
                turnSpeed = fc.turnSpeed;
                turnInertia = fc.turnInertia;
            }
        }

        public void updateWithFullInfo(OperationsControl ops)
        {
            ShipData shipData = ops.shipData;
            if (ops.databaseShip != null && ops.databaseShip.shipData != null)
            {
                shipData = ops.databaseShip.shipData;
            }

            // Reloading first keeps repeated updates from stacking when data is present. For
            // example, speed 10 with a scale of 0.2 gives 12 on every call, not 14.4 on the
            // second.
            setFromData(shipData);

            if (ops.databaseShip == null || ops.databaseShip.shipStock == null)
            {
                return;
            }

            ShipStock stock = ops.databaseShip.shipStock;
            // A scale of 0 leaves a figure unchanged, and a scale of -1 zeroes it.
            movementSpeed *= 1.0f + stock.getMovementSpeedScale();
            movementInertia *= 1.0f + stock.getMovementInertiaScale();
            turnSpeed *= 1.0f + stock.getTurnSpeedScale();
            turnInertia *= 1.0f + stock.getTurnInertiaScale();

            // Only the two speeds take buffs, so the inertias keep just their tech scaling.
            Systems systems = stock.GetSystems();
            if (systems != null)
            {
                movementSpeed *= systems.getMaxSpeedBuff();
                turnSpeed *= systems.getMaxTurnSpeedBuff();
            }
        }

        public float getMovementSpeed()
        {
            return movementSpeed;
        }

        public float getMovementInertia()
        {
            return movementInertia;
        }

        public float getTurnSpeed()
        {
            return turnSpeed;
        }

        public float getTurnInertia()
        {
            return turnInertia;
        }
    }
}
