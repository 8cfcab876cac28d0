/*
 * Spawns fleets of preset ships for one faction at a star system on a turn schedule. update
 * activates it once the local player can see the system, or at once when visibility is not
 * required. It then spawns whenever the game turn equals the scheduled turn and schedules the next
 * one. Spawns grow with iterationCount times scale, and getData together with the data constructor
 * carry every field across a save.
 */
using System;
using JALNERO.Core.Data;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;

namespace JALNERO.Core.Starmap {
public class ShipGenerator {

    int nextTurnActivation;
    int turnInterval;
    int turnIntervalRandom;
    
    Faction fleetFaction;
    bool active;
    bool initialised;
    
    StarSystem location;
    State state;

    public JALNERO.Core.Data.StarmapData.StarSystemData.ShipGeneratorData getData() {
        return new JALNERO.Core.Data.StarmapData.StarSystemData.ShipGeneratorData() {
            nextTurnActivation = nextTurnActivation,
            turnInterval = turnInterval,
            turnIntervalRandom = turnIntervalRandom,
            scale = scale,
            onlyIfVisible = onlyIfVisible,
            fleetFactionId = fleetFaction.factionId,
            fleet = fleet,
            iterationCount = iterationCount,
            active = active,
            initialised = initialised
        };
    }

    private float scale = 1f;
    private bool onlyIfVisible = true;
    private ItemGroupData fleet = new ItemGroupData();
    /// <summary>
    /// Starts at 1 and rises before each spawn, so the first spawn already uses 2.
    /// </summary>
    private int iterationCount = 1; //Keeps track of how many times this has been triggered
    

    public ShipGenerator(MissionData missionData, StarSystem location) {

        state = location.starMap.state;
        this.location = location;

        turnInterval = missionData.generateShipsTurns;
        turnIntervalRandom = missionData.generateShipsTurnsRandomise;
        onlyIfVisible = missionData.generateShipsOnlyIfVisible;
        scale = missionData.generateShipsScale;
        fleetFaction = state.campaignPackage.factionData.getById(missionData.generateShipsFleetFactionId);
        fleet = missionData.generateShipsFleet;
        
        initialised = true;
    }


    public ShipGenerator(JALNERO.Core.Data.StarmapData.StarSystemData.ShipGeneratorData data, StarSystem location) {
        
        state = location.starMap.state;
        this.location = location;
        
        nextTurnActivation = data.nextTurnActivation;

        turnInterval = data.turnInterval;
        turnIntervalRandom = data.turnIntervalRandom;
        scale = data.scale;
        onlyIfVisible = data.onlyIfVisible;
        fleetFaction = state.campaignPackage.factionData.getById(data.fleetFactionId);
        fleet = data.fleet;
        iterationCount = data.iterationCount;
        active = data.active;
        initialised = data.initialised;
    }
    

    /// <summary>
    /// Leaves all fields at their defaults, so isInitialised reports false and no location or state
    /// is set.
    /// </summary>
    public ShipGenerator() {
        
    }

    public bool isActive() {
        return active;
    }
    
    public bool isInitialised() {
        return initialised;
    }
    
    
    public void update() {

        if (!active) {
            if (location.IsVisible(state.factionStates.localPlayerFaction) || !onlyIfVisible) {
                active = true;
                setNextTurn();
            }
        }
        
        // Needs an exact match of turns. setNextTurn always schedules at least one turn ahead, so
        // no spawn happens in the same call that activates the generator.
        if (active && state.turn == nextTurnActivation) {
            iterationCount++;
            spawnFleet();
            setNextTurn();
        }
    }


    void spawnFleet() {

        // The StarFleet constructor already places the new fleet at location, so an empty item
        // list still leaves an empty fleet there.
        StarFleet starFleet = new StarFleet(location, fleetFaction);
        
        for (int i = 0; i < fleet.items.Count; i++) {
            
            // With scale 1.5 and a preset count of 2, the first spawn (iterationCount 2) makes
            // 3+2=5 ships. The second makes Math.Round(4.5), which rounds to even 4, plus 2, so 6.
            int c = (int) Math.Round(iterationCount * scale) + fleet.items[i].count;
            for (int j = 0; j < c; j++) {
                
                UnityEngine.Debug.Log("CREATE:"+fleet.items[i].shipPresetData.shipPrefabName);
                ShipStock shipStock = new ShipStock(fleet.items[i].shipPresetData, fleetFaction, location, state, "", false);
                shipStock.setStatus(StockItemStatus.Active);
                shipStock.arrivedFrom = location;
                starFleet.Add(shipStock);
            }
        }
    }

    void setNextTurn() {
        
        // The int overload of Random.Range excludes its upper bound. So at turn 10 with interval 5
        // and random 2, the next spawn falls on turn 13 to 16.
        nextTurnActivation = state.turn + turnInterval + UnityEngine.Random.Range(0 - turnIntervalRandom, turnIntervalRandom);
        // A large negative offset can land on or before the current turn; it is moved to the next
        // turn so the wait is at least one turn.
        if (getTurnsUntilSpawn() < 1) {
            nextTurnActivation = state.turn + 1;
        }
    }

    public int getTurnsUntilSpawn() {
        return (nextTurnActivation - state.turn);
    }
}
}
