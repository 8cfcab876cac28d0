/*
 * Drives an attention highlight on the deploy button from the list of ships waiting in hyperspace
 * that its caller passes in. Whenever the ticker allows a check, the highlight is raised while the
 * local player still has deployable ships and lowered once none are left. Deployable ships are
 * counted per ship type, so types already at their deploy limit do not count. Enabling guided mode
 * or clicking the button lowers the highlight. Nothing here sets guidedMode back to false, so
 * enabling it also stops the automatic checks for good.
 */
using System.Collections.Generic;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using UnityEngine;
using UnityEngine.EventSystems;

namespace JALNERO.Core.Tactical.UI.ShipList
{
    public class DeployButtonHighlighter : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// The highlight state is only re-evaluated on calls where checkTick.tick(true) returns
        /// true, although the count is refreshed on every call.
        /// </summary>
        private Ticker checkTick;        
        
        private bool guidedMode;
        private int _undeployedShips;
        private bool highlightOn;
        
        /// <summary>
        /// Keyed by every entry of ShipData.list; rebuilt or zeroed by resetTypeCounts before each
        /// count.
        /// </summary>
        private Dictionary<ShipData, int> typeCountsInHyperspace;
        private Dictionary<ShipData, int> typeCountsInPlay;
        private List<ShipStock> activePlayerShips;
        
        void Awake()
        {
            Service<SupervisorService>.GetInstance().events.TutorialSetGuidedMode += guidedModeChangeHandler;
            
            checkTick = new Ticker(2);
        }

        void OnDestroy()
        {
            Service<SupervisorService>.GetInstance().events.TutorialSetGuidedMode -= guidedModeChangeHandler;
        }
        
        /// <summary>
        /// Only a true setting has an effect; a false setting leaves guidedMode and the highlight
        /// unchanged.
        /// </summary>
        private void guidedModeChangeHandler(object sender, GameEventArgsBool e)
        {   
            if (e.setting)
            {
                guidedMode = true;

                Service<SupervisorService>.GetInstance().events.FireUIEffect(this.gameObject, JALNERO.Core.Events.Args.GameEventArgsHighlightElement.HighlightType.Attention, false);

                highlightOn = false;
            }
        }

        public void setQueuedCount(int undeployedShipsCount)
        {
            this._undeployedShips = undeployedShipsCount;
        }

        /// <summary>
        /// Expected to be called repeatedly by the owner with the current hyperspace list. It
        /// raises or lowers the highlight only on a change, so the event is not fired twice for the
        /// same state.
        /// </summary>
        public void updateManual(IList<ShipStock> shipsInHyperspace)
        {
            setQueuedCount(PlayerShipsAvailableToDeployCount(shipsInHyperspace));
            
            if (!guidedMode && checkTick.tick(true))
            {   
                if (_undeployedShips > 0 && !highlightOn)
                {   
                    Service<SupervisorService>.GetInstance().events.FireUIEffect(this.gameObject, JALNERO.Core.Events.Args.GameEventArgsHighlightElement.HighlightType.Attention, true);
    
                    highlightOn = true;
                }
                else if (_undeployedShips == 0 && highlightOn)
                {   
                    Service<SupervisorService>.GetInstance().events.FireUIEffect(this.gameObject, JALNERO.Core.Events.Args.GameEventArgsHighlightElement.HighlightType.Attention, false);
    
                    highlightOn = false;
                }
            }
        }

        /// <summary>
        /// Clicking dismisses the highlight, but if deployable ships remain it is raised again at
        /// the next allowed check in updateManual.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (highlightOn)
            {
                Service<SupervisorService>.GetInstance().events.FireUIEffect(this.gameObject, JALNERO.Core.Events.Args.GameEventArgsHighlightElement.HighlightType.Attention, false);
                highlightOn = false;
            }
        }

        /// <summary>
        /// The first call creates both dictionaries with a zero for every registered ship type;
        /// later calls zero the existing keys instead of reallocating.
        /// </summary>
        public void resetTypeCounts()
        {
            if (this.typeCountsInHyperspace == null)
            {
                this.typeCountsInHyperspace = new Dictionary<ShipData, int>();
                
                foreach (var entry in ShipData.list)
                {
                    this.typeCountsInHyperspace.Add(entry.Value, 0);
                }
            }
            else
            {
                foreach (var entry in ShipData.list)
                {
                    this.typeCountsInHyperspace[entry.Value] = 0;
                }
            }
            
            if (this.typeCountsInPlay == null)
            {
                this.typeCountsInPlay = new Dictionary<ShipData, int>();
                
                foreach (var entry in ShipData.list)
                {
                    this.typeCountsInPlay.Add(entry.Value, 0);
                }
            }
            else
            {
                foreach (var entry in ShipData.list)
                {
                    this.typeCountsInPlay[entry.Value] = 0;
                }
            }
        }

        /// <summary>
        /// Counts, per type, the local player's hyperspace ships that are not already queued to
        /// jump and the local ships in play that are not mission-temporary. It then sums the
        /// hyperspace counts of the types still under their deploy limit.
        /// </summary>
        private int PlayerShipsAvailableToDeployCount(IList<ShipStock> shipsInHyperspace)
        {
            resetTypeCounts();
            
            activePlayerShips =
                Service<SupervisorService>.GetInstance().match.state.getTacticalSystem().GetAllActiveShips(Service<SupervisorService>
                    .GetInstance().match.state.factionStates.localPlayerFaction);
            
            for (int i = 0; i < shipsInHyperspace.Count; i++)
            {
                if (shipsInHyperspace[i].getFaction() == Service<SupervisorService>.GetInstance().match.state
                    .factionStates.localPlayerFaction && !shipsInHyperspace[i].jumpQueued)
                {
                    // The ship's type must be in ShipData.list, since the dictionary holds only
                    // those keys and indexing a missing key throws.
                    this.typeCountsInHyperspace[shipsInHyperspace[i].getGameData<ShipData>()]++;
                }
            }
            
            for (int i = 0; i < activePlayerShips.Count; i++)
            {
                if (!activePlayerShips[i].missionTemporary)
                {   
                    this.typeCountsInPlay[activePlayerShips[i].getGameData<ShipData>()]++;
                }
            }
            
            int count = 0;
            
            foreach (var entry in this.typeCountsInHyperspace)
            {
                // A deployLimit of 0 means no limit. Example: limit 3 with 2 in play and 4 waiting
                // adds all 4, while limit 2 with 2 in play adds 0.
                if (entry.Key.deployLimit == 0 || entry.Key.deployLimit > this.typeCountsInPlay[entry.Key])
                {   
                    count += entry.Value;
                }
            }
            
            return count;
        }
    }
}
