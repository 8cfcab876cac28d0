/*
 * Tilts an optional bank part of a ship around its local Z axis toward a roll angle derived from
 * the turn still needed to reach the target marker. Each update computes that target, wraps the
 * difference into -180..180, then speeds up, holds or brakes a bank rate limited by the turn speed
 * and inertia from the flight cache. It then adds that rate into the angle it writes to the part.
 * The rate and angle can be saved and restored through the state data methods.
 */
using static JALNERO.Core.Data.GameState.ShipStateData;
using static JALNERO.Core.Data.GameState.ShipStateData.ShipTacticalStateData;
using JALNERO.Core.GameState;
using UnityEngine;

namespace JALNERO.Core.Tactical.Ship.Movement
{
	public class Bank : IGameState<BankStateData>
    {
        private OperationsControl ops;
        private Transform partToBankTransform;
        private bool partToBankExists = false;

        private float bankAmount;
        private float bankRate;

		public Bank(OperationsControl ops)
        {
            this.ops = ops;
			// Ships without a bank part leave the flag false, which makes update do nothing.
			if (ops.unitPrefabInfo.bankPart != null)
			{
				partToBankExists = true;
				partToBankTransform = ops.unitPrefabInfo.bankPart.transform;
			}
		}
		
        public BankStateData exportStateData()
        {
            return new BankStateData()
            {
                bankAmount = bankAmount,
                bankRate = bankRate
            };
        }

        public void importStateData(BankStateData bsd)
        {
            bankAmount = bsd.bankAmount;
            bankRate = bsd.bankRate;
        }

		public float getBankTarget()
        {
            if (ops.aiControl.pather.getNextWaypoint(true) != null && Mathf.Abs(ops.shipControl.angleToTargetMarker[1]) > 20)
            {
                // The ship banks only with a waypoint ahead and more than 20 degrees of yaw left;
                // the roll equals that angle capped at bankMax with the opposite sign, e.g. 35
                // degrees with bankMax 30 gives -30.
                float result = Mathf.Min(Mathf.Abs(ops.shipControl.angleToTargetMarker[1]), ops.databaseShip.shipData.flightCharacteristics.bankMax);
                if (ops.shipControl.angleToTargetMarker[1] > 0)
                {
                    result = -result;
                }
                return result;
            }
			return 0.0f;
		}
        public void update() //update without dependency on character movement component
        {
			if (partToBankExists == true)
			{
				float dTime;
				int speedupRate;
				// Above normal speed the step runs once per unit of time scale on the unscaled
				// delta, e.g. scale 3 gives three steps, so the motion advances in small steps
				// instead of one large one.
				if (global::UnityEngine.Time.timeScale > 1)
				{
					dTime = global::UnityEngine.Time.unscaledDeltaTime;
					speedupRate = Mathf.RoundToInt(global::UnityEngine.Time.timeScale);
				}
				else
				{
					dTime = global::UnityEngine.Time.deltaTime;
					speedupRate = 1;
				}
				for (int i = 0; i < speedupRate; i++)
				{
					float currentBank = partToBankTransform.localRotation.eulerAngles.z;
					float targetBank = getBankTarget() - currentBank;
					// Euler z reads back in 0..360, so the difference is wrapped: target -30
					// against current 350 gives -380, then -20.
					if (targetBank > 180f)
					{
						targetBank -= 360;
					}
					else if (targetBank < -180f)
					{
						targetBank += 360;
					}

					float absDistanceToBankTarget = Mathf.Abs(targetBank);
					float fullSpeed = ops.flightCharacteristicsCache.getTurnSpeed();
					// The change of rate per step is at least fullSpeed over inertia and grows
					// with the current rate.
					float bankSpeed = Mathf.Max(Mathf.Abs(bankRate), fullSpeed / ops.flightCharacteristicsCache.getTurnInertia()) * dTime;

					// Angle covered while slowing from the current rate: rate 10, full speed 20,
					// inertia 2 give 10/20*2*10 = 10 degrees.
					float brakingDistance = Mathf.Abs((bankRate / fullSpeed) * ops.flightCharacteristicsCache.getTurnInertia() * bankRate);
					//if close and stopped, stay stopped
					if (absDistanceToBankTarget < 0.05f && Mathf.Abs(bankRate) < bankSpeed)
					{
						bankRate = 0;
					}
					else if (absDistanceToBankTarget > brakingDistance)
					{
						if (targetBank < 0)//if target to the left
						{
							if (bankRate > -fullSpeed)
							{
								bankRate -= bankSpeed;
							}
							if (bankRate < -fullSpeed)
							{
								bankRate = -fullSpeed;
							}
						}
						else if (targetBank > 0)//if target to the right
						{
							if (bankRate < fullSpeed)
							{
								bankRate += bankSpeed;
							}
							if (bankRate > fullSpeed)
							{
								bankRate = fullSpeed;
							}
						}
					}
					else //need to slow down
					{
						// Inside the braking distance only a rate still moving toward the target
						// is reduced; one already moving away is left as it is.
						if (targetBank > 0 && bankRate > 0)
						{
							if (bankRate > -fullSpeed)
							{
								bankRate -= bankSpeed;
							}
							if (bankRate < -fullSpeed)
							{
								bankRate = -fullSpeed;
							}
						}
						else if (targetBank < 0 && bankRate < 0)
						{
							if (bankRate < fullSpeed)
							{
								bankRate += bankSpeed;
							}
							if (bankRate > fullSpeed)
							{
								bankRate = fullSpeed;
							}
						}
					}

					bankAmount += bankRate * dTime;
					partToBankTransform.localRotation = Quaternion.Euler(0, 0, bankAmount);
				}
			}
        }
    }
}
