/*
 * Builds the shared static ShipStockSearch filters that other code reads. init fills three
 * dictionaries with one search each for the local player's active items. mapInit builds shortcut
 * searches for a given set of star systems, plus two that cover the whole star map. Both read the
 * current match from SupervisorService, so the match and its faction states must exist first, and
 * each call replaces the earlier search objects rather than updating them.
 */
using JALNERO.Core.Starmap;
using System.Collections.Generic;
using JALNERO.Core.Data;

namespace JALNERO.Core.GameState.Stock
{
    public class StockManager
    {
        /// <summary>
        /// The keys used here are "playerActive" for turrets and modules and "player" for ships.
        /// Each init replaces the dictionaries, dropping any other entries.
        /// </summary>
        public static Dictionary<string, ShipStockSearch> turretStockSearch = new Dictionary<string, ShipStockSearch>();
        public static Dictionary<string, ShipStockSearch> shipStockSearch = new Dictionary<string, ShipStockSearch>();
        public static Dictionary<string, ShipStockSearch> moduleStockSearch = new Dictionary<string, ShipStockSearch>();

        // shortcuts
        public static ShipStockSearch activePlayerShips;
        public static ShipStockSearch activeEnemyShips;
        public static ShipStockSearch activeNeutralShips;
        public static ShipStockSearch activeShips;
        public static ShipStockSearch hyperspacePlayerShips;
        public static ShipStockSearch hyperspaceShips;
        public static ShipStockSearch allPlayerShips;
        public static ShipStockSearch allPlayerShipsHyperspace;

        public static void init()
        {
            match = JALNERO.Core.Supervisor.SupervisorService.GetInstance().match;

            turretStockSearch = new Dictionary<string, ShipStockSearch>();
            // An empty location list means no location filter, so these searches match the local
            // player's active items in any system. make builds each index string up front.
            turretStockSearch.Add("playerActive", new ShipStockSearch());
            turretStockSearch["playerActive"].setFaction(match.state.factionStates.localPlayerFaction);
            turretStockSearch["playerActive"].setLocation(new List<StarSystem>());
            turretStockSearch["playerActive"].setStatus(StockItemStatus.Active);
            turretStockSearch["playerActive"].make();

            shipStockSearch = new Dictionary<string, ShipStockSearch>();
            shipStockSearch.Add("player", new ShipStockSearch());
            shipStockSearch["player"].setFaction(match.state.factionStates.localPlayerFaction);
            shipStockSearch["player"].setLocation(new List<StarSystem>());
            shipStockSearch["player"].setStatus(StockItemStatus.Active);
            shipStockSearch["player"].make();

            moduleStockSearch = new Dictionary<string, ShipStockSearch>();
            moduleStockSearch.Add("playerActive", new ShipStockSearch());
            moduleStockSearch["playerActive"].setFaction(match.state.factionStates.localPlayerFaction);
            moduleStockSearch["playerActive"].setLocation(new List<StarSystem>());
            moduleStockSearch["playerActive"].setStatus(StockItemStatus.Active);
            moduleStockSearch["playerActive"].make();
        }

        /// <summary>
        /// Set by both init and mapInit.
        /// </summary>
        public static Match match;

        public static void mapInit(List<StarSystem> forMap)
        {
            match = JALNERO.Core.Supervisor.SupervisorService.GetInstance().match;

            activePlayerShips = new ShipStockSearch();
            activePlayerShips.setFaction(match.state.factionStates.localPlayerFaction);
            // setLocation keeps forMap itself, so these searches follow later changes to that list
            // while their prebuilt index strings do not. An empty forMap removes the location
            // filter.
            activePlayerShips.setLocation(forMap);
            activePlayerShips.setStatus(StockItemStatus.Active);
            activePlayerShips.make();

            activeEnemyShips = new ShipStockSearch();
            // Filters by the whole list of the local player's enemies; with exactly one enemy, run
            // compares it directly.
            activeEnemyShips.setFaction(match.state.factionStates.factionDataCollection.getEnemies(match.state.factionStates.localPlayerFaction));
            activeEnemyShips.setLocation(forMap);
            activeEnemyShips.setStatus(StockItemStatus.Active);
            activeEnemyShips.make();

            activeNeutralShips = new ShipStockSearch();
            activeNeutralShips.setFaction(match.state.factionStates.worldFaction);
            activeNeutralShips.setLocation(forMap);
            activeNeutralShips.setStatus(StockItemStatus.Active);
            activeNeutralShips.make();

            // activeShips and hyperspaceShips set no faction, so they match ships of every
            // faction.
            activeShips = new ShipStockSearch();
            activeShips.setLocation(forMap);
            activeShips.setStatus(StockItemStatus.Active);
            activeShips.make();

            hyperspacePlayerShips = new ShipStockSearch();
            hyperspacePlayerShips.setFaction(match.state.factionStates.localPlayerFaction);
            hyperspacePlayerShips.setLocation(forMap);
            hyperspacePlayerShips.setStatus(StockItemStatus.Hyperspace);
            hyperspacePlayerShips.make();

            hyperspaceShips = new ShipStockSearch();
            hyperspaceShips.setLocation(forMap);
            hyperspaceShips.setStatus(StockItemStatus.Hyperspace);
            hyperspaceShips.make();

            allPlayerShips = new ShipStockSearch();
            allPlayerShips.setFaction(match.state.factionStates.localPlayerFaction);
            // These last two cover every system of the star map instead of forMap.
            allPlayerShips.setLocation(match.state.starMap.starSystems);
            allPlayerShips.setStatus(StockItemStatus.Active);
            allPlayerShips.make();

            allPlayerShipsHyperspace = new ShipStockSearch();
            allPlayerShipsHyperspace.setFaction(match.state.factionStates.localPlayerFaction);
            allPlayerShipsHyperspace.setLocation(match.state.starMap.starSystems);
            allPlayerShipsHyperspace.setStatus(StockItemStatus.Hyperspace);
            allPlayerShipsHyperspace.make();
        }
    }
}
