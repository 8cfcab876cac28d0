/*
 * Represents a group of ships of one faction at a star system and moves it along a Path. Saved
 * state such as the name, reference name, flags, location names and path lives in a StarFleetData
 * object. Ships, faction and travel progress are held in fields, and GetGameData refreshes the
 * path part and returns a copy. Ships join through Add, which detaches them from their old fleet,
 * and a fleet disbands itself when its last ship leaves. Update, run each frame, counts down
 * distance and steps through path nodes, waiting at each intermediate node until
 * unlockNextPathNode is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Events;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using UnityEngine;

namespace JALNERO.Core.Starmap {

public class StarFleet
{

    public static string defaultNewFleetName = "New fleet";
    //Serialised
    StarFleetData starFleetData; 

    public Faction faction;
    public List<ShipStock> ships = new List<ShipStock>();
    public float travelSpeed = 150;
    public StarSystem location;

    /// <summary>
    /// Distance left on the current leg: above 0 while in flight, 0 when stopped. During flight,
    /// location already names the destination.
    /// </summary>
    public float distanceToNextNode = 0;
    Path path;
    public StarSystem previousLocation;

    GameEvents events;
    /// <summary>
    /// When true, the next Update moves on to the following path node even if the current leg is
    /// still under way; StartNextNode clears it.
    /// </summary>
    public bool unlockNextPathNode = false;

    /// <summary>
    /// Fleets made this way get a random GUID reference name at once.
    /// </summary>
    public StarFleet(StarSystem location, Faction f) {
        starFleetData = new StarFleetData();
        starFleetData.name = defaultNewFleetName;
        ConstructorCommon(location, f);
        GetRefName();
    }
    
    public StarFleet(string withRefName, StarSystem location, Faction f)
    {
        starFleetData = new StarFleetData();
        starFleetData.name = defaultNewFleetName;
        ConstructorCommon(location, f);
        SetRefName(withRefName);
    }
    
    /// <summary>
    /// previousLocation is set first because ConstructorCommon places the fleet without overwriting
    /// it. Path identifiers are resolved as star system reference names. The fleet has no ships
    /// yet, so SetJourney only stores the path, whose cost is 0, and distanceToNextNode starts at
    /// 0.
    /// </summary>
    public StarFleet(StarFleetData starFleetData, State state) {

        this.starFleetData = starFleetData;
        previousLocation = state.starMap.findByRefName(starFleetData.previousLocation);
        ConstructorCommon(state.starMap.findByRefName(starFleetData.location), state.campaignPackage.factionData.getById(starFleetData.factionId));
        if (starFleetData.pathData.pathNodeIdentifiers.Count > 0) {
            List<IPathNode> nodesToPath = new List<IPathNode>();
            for (int i = 0; i < starFleetData.pathData.pathNodeIdentifiers.Count; i++) {
                nodesToPath.Add(state.starMap.findByRefName(starFleetData.pathData.pathNodeIdentifiers[i]));
            }
            SetJourney(new Path(nodesToPath, state.campaignPackage.factionData.getById(starFleetData.pathData.factionId)));
        }
    }

    public void CancelJourney() {
        path = null;
    }

    public bool IsRetreating() {
        return starFleetData.retreating;
    }

    public void SetRetreating(bool newValue) {
        starFleetData.retreating = newValue;
    }

    public bool IsAggressive() {
        return starFleetData.ai_aggressive;
    }

    public void SetAggressive(bool newValue) {
        starFleetData.ai_aggressive = newValue;
    }

    public bool IsStationGuard() {
        return starFleetData.ai_stationGuard;
    }

    public void SetStationGuard(bool newValue) {
        starFleetData.ai_stationGuard = newValue;
    }

    /// <summary>
    /// Passes false to SetLocation so that placing the fleet neither overwrites previousLocation
    /// nor retags ships.
    /// </summary>
    void ConstructorCommon(StarSystem location, Faction f) {
        if (events == null) {
            events = Service<GameEvents>.GetInstance();
        }
        if (location != null)
            SetLocation(location, false);
        
        SetFaction(f);
    }

    public void SetAsStationFleet() {
        starFleetData.name = "Station fleet";
        starFleetData.showInList = false;
        starFleetData.isStationFleet = true;
    }

    /// <summary>
    /// location is left set, so the disbanded event still reports where the fleet was.
    /// </summary>
    public void Disband() {
        ships.Clear();
        if (location != null) {
            location.RemoveFleet(this);
        }
        
        Service<SupervisorService>.GetInstance().events.FireStarFleetDisbanded( this, location );
    }

    /// <summary>
    /// The returned object is a new StarFleetData parsed from the JSON form, not the fleet's own
    /// object.
    /// </summary>
    public StarFleetData GetGameData() {
        
        //Begin serialisation//
        if (path != null) {
            starFleetData.pathData = path.getData();
        }
        else {
            starFleetData.pathData = new PathData();
        }
        
        StarFleetData toRet = new StarFleetData();
        toRet.parse( starFleetData.getJSONObject(false)[0][0]);
        return toRet;
    }

    public Path GetPath() {
        return path;
    }

    public List<ShipStock> GetMiningShips() {
        return ships.Where(x => x.canHarvest()).ToList<ShipStock>();
    }
    
    public  List<ShipStock> GetNonMiningShips() {
        return ships.Where(x => !x.canHarvest()).ToList<ShipStock>();
    }

    /// <summary>
    /// For a station fleet, the faction follows the ships: the last ship with status Null decides
    /// it, or the first ship if none has that status. For other fleets, ships of any other faction
    /// are added to the fleet location.GetFleet returns for them. If no ship matches this fleet's
    /// faction, all ships leave and this fleet disbands when emptied.
    /// </summary>
    public void CheckFactions() {

        if (IsMainStationFleet()) {

            bool found = false;
            
            for (int i = 0; i < ships.Count; i++) {
                if (ships[i].getStatus() == StockItemStatus.Null ) {
                    SetFaction(ships[i].getFaction());
                    found = true;
                }
            }

            if (!found && ships.Count > 0) {
                SetFaction(ships[0].getFaction());
            }
            
        }
        else {
            //Sort ships by faction
            var sortedShips = ShipStock.organiseByFaction(ships, true); //Sorted Ships

            //If ships of other factions are present, break them off into fleets of their own
            if (sortedShips.Count != 1 || !sortedShips.ContainsKey(GetFaction())) {
                //Start breaking off from the main fleet by picking out factions by each group of ships
                foreach (var pair in sortedShips) {

                    //Don't create an extra group for my faction since it already exists (this fleet)
                    if (pair.Key != GetFaction()) {
                        var newFleet = location.GetFleet(pair.Key, StockItemStatus.Null);
                        newFleet.Add(pair.Value);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets the name only while it is empty; a second call logs an error and keeps the first name,
    /// which is returned either way.
    /// </summary>
    public string SetRefName(string newRefName) {
        if (starFleetData.refName == "") {
            starFleetData.refName = newRefName;
        }
        else {
            Debug.LogError("Attempt to set initial refName of fleet more than once: "+starFleetData.refName+ " -> " + newRefName);
        }
        return starFleetData.refName;
    }

    /// <summary>
    /// Creates a GUID when none is set, so any call, including one from FindByRefName, can assign a
    /// name.
    /// </summary>
    public string GetRefName() {
        if (starFleetData.refName == "") {
            starFleetData.refName = System.Guid.NewGuid().ToString();
        }
        return starFleetData.refName;
    }

    /// <summary>
    /// Copies name and travel state but no ships; the copy gets a new reference name and registers
    /// at the same location. path is the same Path object, so nodes removed by one fleet's
    /// StartNextNode also vanish from the other's route.
    /// </summary>
    public StarFleet Copy(Faction newFaction = null) {
        StarFleet result;
        if (newFaction != null) {
            result = new StarFleet(location, newFaction);
        }
        else {
            result = new StarFleet(location, GetFaction());
        }
        result.starFleetData.name = starFleetData.name;
        result.distanceToNextNode = distanceToNextNode;
        result.path = path;
        result.previousLocation = previousLocation;
        return result;
    }

    /// <summary>
    /// Trace for path [A,B,C] starting at A: an unlock makes StartNextNode drop A, set distance to
    /// the distance from A to B, move location to B and fire leave. Distance then falls by
    /// travelSpeed per second. Once it is below 0 with nodes left, it becomes 0, arrive fires and
    /// the fleet waits. Leaving for C leaves a single node, so the arrival there clears path.
    /// </summary>
    public void Update() {

        if (path != null) {
            //Update distance to next node
            if (distanceToNextNode > 0) {
                distanceToNextNode -= (travelSpeed) * Time.deltaTime;
            }
        
            //Move to next node if we've actually reached it (and it's unlocked)
            if (distanceToNextNode < 0 || unlockNextPathNode) {
                //Check if we're out of nodes, and if so - cancel journey
                if (path.nodes.Count > 1) {
                    
                    // Unlock takes priority over arrival when both hold in the same frame.
                    if (unlockNextPathNode) {
                        StartNextNode();
                        events.FireStarmapLeave(this, previousLocation, location);
                        starFleetData.retreating = false;
                    } else {
                        distanceToNextNode = 0;
                        events.FireStarmapArrive(this, previousLocation, location);
                        starFleetData.retreating = false;
                    }
                }
                else {
                    // Only the node the fleet stands at remains, so the journey ends.
                    path = null;
                    distanceToNextNode = 0;
                    events.FireStarmapArrive(this, previousLocation, location);
                    starFleetData.retreating = false;
                }
            }
        }
        
    }

    /// <summary>
    /// Marks only the ships present now as in hyperspace; ships added later take a status through
    /// Add.
    /// </summary>
    public void SetJourney(Path p) {

        path = p;
        for (int i = 0; i < ships.Count; i++) {
            ships[i].setStatus(StockItemStatus.Hyperspace);    
        }
    }

    /// <summary>
    /// A fleet that holds a path but waits at an intermediate node with distance 0 counts as not in
    /// transit.
    /// </summary>
    public bool IsInTransit() {

        if (path == null || distanceToNextNode == 0) {
            return false;
        }
        return true;
    }

    void FinishFirstNode() {
        path.nodes.RemoveAt(0);
        distanceToNextNode = 0;
    }

    /// <summary>
    /// Location switches to the next node on departure, not on arrival, so previousLocation becomes
    /// the node being left. Distance is measured before that switch.
    /// </summary>
    void StartNextNode() {
        FinishFirstNode();
        distanceToNextNode = Vector2.Distance(location.coords,((StarSystem)path.nodes[0]).coords);
        SetLocation((StarSystem)path.nodes[0]);
        unlockNextPathNode = false;
    }

    /// <summary>
    /// Distinct statuses in order of first appearance, so element 0 is the first ship's status.
    /// </summary>
    public List<StockItemStatus> GetStatus() {
        
        var toReturn = new List<StockItemStatus>();
        for (int i = 0; i < ships.Count; i++) {
            if (!toReturn.Contains(ships[i].getStatus())) {
                toReturn.Add(ships[i].getStatus());
            }
        }

        return toReturn;
    }
    
    public void SetStatus(StockItemStatus status) {

        for (int i = 0; i < ships.Count; i++) {
            ships[i].setStatus(status);
        }
    }

    /// <summary>
    /// Fleets with a null faction are logged and left out; station fleets are dropped only when
    /// includeStationFleet is false.
    /// </summary>
    public static Dictionary<Faction, List<StarFleet>> SortByFaction(List<StarFleet> fleets, bool includeStationFleet = true) {

        Dictionary<Faction, List<StarFleet>> toRet = new Dictionary<Faction, List<StarFleet>>();
        
        for (int i = 0; i < fleets.Count; i++) {

            if (includeStationFleet || !fleets[i].IsMainStationFleet()) {
                if (fleets[i].faction != null) {
                    if (!toRet.ContainsKey(fleets[i].faction)) {
                        toRet.Add(fleets[i].faction, new List<StarFleet>() );
                    }
                    toRet[fleets[i].faction].Add(fleets[i]);
                }
                else {
                    Debug.Log("Null faction in fleet. Fleet contents: ");
                    for (int j = 0; j < fleets[i].ships.Count; j++) {
                        if (fleets[i].ships[j].getGameData<ShipData>() != null) {
                            Debug.Log(j+": "+fleets[i].ships[j].getGameData<ShipData>().displayName);
                        }
                        else {
                            Debug.Log(j+": "+ "Null shipdata");
                        }
                    }
                }
            }
        }
        return toRet;
    }

    public List<ShipStock> GetByStatus(StockItemStatus status) {
        List<ShipStock> toRet = new List<ShipStock>();
        for (int i = 0; i < ships.Count; i++) {
            if (ships[i].getStatus() == status) {
                toRet.Add(ships[i]);
            }
        }
        return toRet;
    }

    /// <summary>
    /// When s is already the location, only the cache purge runs. With updateLast, previousLocation
    /// becomes the old location and ships are tagged with it. A null s removes the fleet from its
    /// old system without changing the saved location name.
    /// </summary>
    public void SetLocation(StarSystem s, bool updateLast = true) {
        
        if (s != location) {
            if (location != null) {
                location.RemoveFleet(this);
            }
            if(updateLast)
                previousLocation = location;
            location = s;
            if (location != null) {
                starFleetData.location = location.refName;
                if( previousLocation!=null )
                    starFleetData.previousLocation = previousLocation.refName;
                location.AddFleet(this);
            }
            
            //Tag the ships
            if (updateLast && previousLocation!=null) {
                for (int i = 0; i < ships.Count; i++) {
                    ships[i].arrivedFrom = previousLocation;
                }
            }
        }
        ShipStock.cache.purge();
    }

    public void Add(List<ShipStock> newShips) {
        for (int i = 0; i < newShips.Count; i++) {
            Add(newShips[i]);
        }
    }

    /// <summary>
    /// Accepts a ship of the fleet's faction, any ship into an empty fleet (the fleet's faction is
    /// left unchanged), or any station. A ship already in the list is ignored.
    /// </summary>
    public void Add(ShipStock newShip, bool matchStatus = true){
        if (!ships.Contains(newShip)) {
            if (newShip.getFaction() == faction || ships.Count == 0 || newShip.getGameData<ShipData>().isStation) {
                var previousFleet = newShip.fleet;
                ships.Add(newShip);

                newShip.fleet = this;
                if (previousFleet != null) {
                    // The back-pointer is moved before the old fleet's Remove runs so that Remove
                    // does not clear it. The old fleet disbands if this was its last ship.
                    previousFleet.Remove(newShip); //This is important. In case the ship is moved to a brand new fleet. Any remaining previous fleet needs to remove the ship from its list
                }

                bool isValidStatus = (newShip.getStatus() != StockItemStatus.Docked &&
                                      newShip.getStatus() != StockItemStatus.Erased &&
                                      newShip.getStatus() != StockItemStatus.Destroyed);
                bool isNotEditor = Service<SupervisorService>.GetInstance().getGameMode() != SupervisorService.GameMode.editor ;
                // The ship is already in the list, so in a non-empty fleet element 0 is the first
                // existing ship's status and the newcomer adopts it. A ship joining an empty fleet
                // keeps its own status.
                if (isValidStatus && matchStatus && isNotEditor ) {
                    var currentStatus = GetStatus();
                    if (currentStatus.Count > 0) {
                        newShip.setStatus(currentStatus[0]);
                    }
                }
            }
            else {
                Debug.LogError("Faction of ship being added differs from Fleet faction: "+ newShip.getPrefabName()+" "+newShip.getFaction().name + " vs " + GetFaction().name);
                for (int i = 0; i < ships.Count; i++) {
                    Debug.Log("Ship in this fleet:"+ships[i].getGameData<ShipData>().displayName );
                }
            }
        }
    }

    /// <summary>
    /// Picks up to count ships by ShipData reference, in list order, without removing them from the
    /// fleet; a shortfall only logs a warning.
    /// </summary>
    public List<ShipStock> GetByType(int count, ShipData shipData) {
        
        List<ShipStock> toRet = new List<ShipStock>();
        for (int i = 0; i < ships.Count; i++) {
            if (ships[i].getGameData<ShipData>() == shipData && count > 0) {
                count--;
                toRet.Add(ships[i]);
            }
        }
        if (count > 0) {
            Debug.LogWarning("There were not enough ships of that type -- couldn't remove requested amount.");
        }
        return toRet;
    }

    /// <summary>
    /// Clears the ship's fleet only if it still points here, which keeps the new pointer Add has
    /// set. Removing the last ship disbands the fleet.
    /// </summary>
    public void Remove(ShipStock newShip){
        ships.Remove(newShip);
        if (newShip.fleet == this) {
            newShip.fleet = null;
        }
        if (ships.Count == 0) {
            Disband();
        }
    }

    /// <summary>
    /// Returns a new list, so callers can change the fleet while iterating it.
    /// </summary>
    public List<ShipStock> GetList() {
        return new List<ShipStock>(ships);
    }

    public int ShipCount() {
        return ships.Count;
    }

    /// <summary>
    /// No jump is allowed while a leg is in progress or while the fleet contains a station.
    /// </summary>
    public bool CanHyperspace()
    {
        if (distanceToNextNode > 0){
            return false;
        }

        for (int i = 0; i < ships.Count; i++)
        {
            if (ships[i].getGameData<ShipData>().isStation) {
                return false;
            }
        }
        
        return true;
    }

    public static StarFleet FindByRefName(List<StarFleet> fleets, string refName) {

        for (int i = 0; i < fleets.Count; i++) {
            if (refName == fleets[i].GetRefName()) {
                return fleets[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Keeps the field and the saved faction id in step; assigning faction directly would leave the
    /// saved id unchanged.
    /// </summary>
    void SetFaction(Faction f) {
        faction = f;
        starFleetData.factionId = f.factionId;
    }

    public void SetShowInList(bool value) {
        starFleetData.showInList = value;
    }

    public bool GetShowInList() {
        return starFleetData.showInList;
    }

    public bool IsMainStationFleet() {
        return starFleetData.isStationFleet;
    }

    public void SetAsRallyPointFleet(bool isRallyPointFleet) {
        starFleetData.isRallyPointFleet = isRallyPointFleet;
    }

    public bool IsRallyPointFleet() {
        return starFleetData.isRallyPointFleet;
    }

    public void SetExpanded(bool newState) {
        starFleetData.expanded = newState;
    }
    
    public bool IsExpanded() {
        return starFleetData.expanded;
    }

    public Faction GetFaction() {
        return faction;
    }
    
    
    public string GetName() {
        return starFleetData.name;
    }

    public void SetName(string newName) {
        starFleetData.name = newName;
    }

    public bool HasDamagedShips() {
        for (int i = 0; i < ships.Count; i++) {
            if (ships[i].hasHullDamageOrIsMissingTurrets()) {
                return true;
            }
        }
        return false;
    }
}
}
