/*
 * Offers the player a withdraw option when their fleet in the current tactical system is gone, and
 * fails the mission once a cancellable countdown runs out. Awake hides the withdraw panel and
 * subscribes to ship add, destroy and leave events, which OnDestroy unsubscribes. Each of these
 * events runs shipChangeHandler, which decides whether the panel is visible. Pressing withdraw
 * swaps in the cancel panel and starts a timer that Update counts down each frame. Cancelling
 * swaps the panels back and stops the countdown; reaching zero marks the current mission Failed.
 */
using System.Collections.Generic;
using JALNERO;
using JALNERO.Core;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.DFScript;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical;
using TMPro;
using UnityEngine;

namespace Assets.Script.Fleet.Game.Tactical
{
	public class WithdrawController : MonoBehaviour
	{
        public GameObject withdrawContainer;
        public GameObject withdrawCancelContainer;
        public TextMeshProUGUI withdrawCancelCounter;

        /// <summary>
        /// Length of the countdown in whole seconds.
        /// </summary>
        private int countdownSize = 5;

        private MapController mapController;

		private float countdownStartAt;

		private bool countdownInProgress;

        private int currentCountdownValue;

        /// <summary>
        /// Latched to true when a local-player ship is destroyed or leaves, and never reset here.
        /// It keeps the button hidden at the start of a mission, before any ship has gone.
        /// </summary>
        private bool shipsHaveLeftOrBeenDestroyed = false;
        
		public void Awake()
		{
            withdrawContainer.SetActive(false);
            mapController = FindObjectOfType<MapController>();
            Service<SupervisorService>.GetInstance().events.NewShip += shipAddHandler;
            Service<SupervisorService>.GetInstance().events.ShipDestroyed += shipLeaveHandler;
            Service<SupervisorService>.GetInstance().events.ShipLeave += shipLeaveHandler;
        }
		

		public void OnDestroy()
		{
			Service<SupervisorService>.GetInstance().events.NewShip -= shipAddHandler;
			Service<SupervisorService>.GetInstance().events.ShipDestroyed -= shipLeaveHandler;
			Service<SupervisorService>.GetInstance().events.ShipLeave -= shipLeaveHandler;
		}
		
		
		public void withdrawButtonHandler()
		{
			withdrawCancelContainer.SetActive(true);
            withdrawContainer.SetActive(false);
            countdownInProgress = true;
			// Time.time is scaled game time, so the countdown pauses whenever the time scale is
			// zero.
			countdownStartAt = Time.time;
        }

		public void withdrawCancelHandler()
		{
			withdrawCancelContainer.SetActive(false);
			withdrawContainer.SetActive(true);
			countdownInProgress = false;
		}

		public void Update()
		{
			if (countdownInProgress)
			{
				// Elapsed seconds are floored. For example, 2.4 s after the press the value is 5 -
				// 2 = 3, and it reaches 0 at 5 s.
				currentCountdownValue = countdownSize - Mathf.FloorToInt(Time.time - countdownStartAt);
				withdrawCancelCounter.text = currentCountdownValue.ToString();
				if (currentCountdownValue <= 0)
				{
					doWithdraw();
					withdrawCancelContainer.SetActive(false);
				}
			}
		}

		private void doWithdraw()
		{
			mapController.currentMission.setMissionState(ConditionCompletionState.Failed);
		}

        private void shipAddHandler(object sender, GameEventArgsOps e)
        {
            // Ignore when missiles are added
            if (e.source.databaseShip.shipStock.getGameData<ShipData>().weightClass != WeightClass.Missile)
	            shipChangeHandler(sender, e);
        }

        /// <summary>
        /// Only ships of the local player's faction set the latch, but every destroy or leave
        /// re-evaluates the panel.
        /// </summary>
        private void shipLeaveHandler(object sender, GameEventArgsOps e)
        {
	        if (e.source.databaseShip.shipStock.getFaction() == Service<SupervisorService>.GetInstance().match.state
		            .factionStates.localPlayerFaction)
	        {
				shipsHaveLeftOrBeenDestroyed = true;
	        }
	        shipChangeHandler(sender, e);
        }
        
        private void shipChangeHandler(object sender, GameEventArgsOps e)
        {
            var system = Service<SupervisorService>.GetInstance().match.state.getTacticalSystem();
            if (system != null)
            {
                // The count includes only ships that are not stations, are selectable and are not
                // fighters. Missiles are filtered out earlier, in shipAddHandler.
                IList<ShipStock> ships = ShipStock.getStock(system.activePlayerShips);
                int nonStationShipCount = 0;
                for (int i = 0; i < ships.Count; i++)
                {
	                if (ships[i].getGameData<ShipData>().isStation == false &&
	                    ships[i].getGameData<ShipData>().isSelectable == true &&
	                    ships[i].getGameData<ShipData>().weightClass != WeightClass.Fighter)
		                nonStationShipCount++;
                }
                
                // Both conditions are needed. Having zero qualifying ships is not enough until a
                // ship has actually been lost or has left.
                if (nonStationShipCount == 0 && this.shipsHaveLeftOrBeenDestroyed)
                {
                	withdrawContainer.SetActive(true);
                }
                else
                {
                	withdrawContainer.SetActive(false);
                }
            }
        }
	}
}
