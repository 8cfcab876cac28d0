/*
 * Carries data into a tactical session: the star system's reference name, or null when no location
 * is given, plus a restart state and a loaded state set after construction.
 */
using JALNERO.Core.Data.GameState;
using JALNERO.Core.Starmap;
using UnityEngine;

namespace JALNERO.Core.Supervisor {
    public class TacticalPayload  {
        

        public string locationRefName;
	    public StateData restartState;
	    public StateData loadedState;
	    


	    public TacticalPayload(StarSystem location) {

		    if (location != null) {

                locationRefName = location.refName;
            } else {

                locationRefName =  null;
	        }

            
	    }

        

	    public void setRestartState(StateData restartState) {


		    this.restartState = restartState;

		    // The log reads the first faction's funds, so restartState, its factionData and a
		    // non-empty factionStateData are required here.
		    Debug.Log("Setting restart state... " + restartState.factionData.factionStateData[0].funds);
        }

	    public void setLoadedState(StateData loadedState)
        {
						
		    this.loadedState = loadedState;

        }
    }
}
