/*
 * Describes a filter over ship stock by faction, star system and status, and applies it to a list.
 * Each setter replaces one filter list and clears the cached index string; getIndexString rebuilds
 * that text key lazily from the current filters, and make only forces that build. run copies
 * single-entry filters into the search* fields and keeps each item that passes every filter and is
 * neither a demo item nor destroyed, in input order. A null or empty filter list places no limit
 * on that attribute.
 */
using JALNERO.Core.Starmap;
using System.Collections.Generic;
using JALNERO.Core.Data;
using JALNERO.Core.Supervisor;
using System.Text;

namespace JALNERO.Core.GameState.Stock
{
    public class ShipStockSearch
    {
        /// <summary>
        /// Null means stale. Every setter that changes a filter resets it, so the next
        /// getIndexString rebuilds it.
        /// </summary>
        private string indexString = null;
        private StringBuilder indexStringBuilder;

        /// <summary>
        /// Scratch values overwritten at the start of each run. They hold the lone filter value
        /// when a filter list has exactly one entry.
        /// </summary>
        private Faction searchSingleFaction = null;
        private bool searchUseSingleFaction = false;
        private StarSystem searchSingleLocation = null;
        private bool searchUseSingleLocation = false;
        private StockItemStatus searchSingleStatus = StockItemStatus.Null;
        private bool searchUseSingleStatus = false;

        private List<Faction> faction = new List<Faction>();
        private List<StarSystem> location = new List<StarSystem>();
        private List<StockItemStatus> status = new List<StockItemStatus>();

        /// <summary>
        /// No member of this class changes sort or sortDir, so both of their key segments are
        /// always "null".
        /// </summary>
        private StockItemSort sort = StockItemSort.Null;
        private StockItemSortDir sortDir = StockItemSortDir.Null;

        public ShipStockSearch()
        {

        }

        public ShipStockSearch(List<Faction> faction, List<StarSystem> starSystem, StockItemStatus status)
        {
            this.setFaction(faction);
            this.setLocation(starSystem);
            this.setStatus(status);
        }

        public void make()
        {
            this.getIndexString();
        }

        public void setFaction(Faction faction)
        {
            // A non-null faction becomes a one-entry list, and null clears the faction filter.
            if (faction != null)
            {
                this.faction = new List<Faction>() { faction };
            }
            else
            {
                this.faction = new List<Faction>();
            }
            this.indexString = null;
        }

        public void setFaction(List<Faction> faction)
        {
            if (faction != null)
            {
                // Stores the caller's list itself. Later changes to that list alter what run
                // matches, but an index string that was already built stays as it was.
                this.faction = faction;
            }
            else
            {
                this.faction = new List<Faction>();
            }
            
            this.indexString = null;
        }

        public void setLocation(StarSystem location)
        {
            if (location != null)
            {
                this.location = new List<StarSystem>() { location };
            }
            else
            {
                this.location = new List<StarSystem>();
            }
            this.indexString = null;
        }

        public void setLocation(List<StarSystem> location)
        {
            if (location != null)
            {
                // As with factions, the caller's list is kept rather than copied.
                this.location = location;
            }
            else
            {
                this.location = new List<StarSystem>();
            }
            
            this.indexString = null;
        }

        public void setStatus(StockItemStatus status)
        {
            // Always wraps the value, even StockItemStatus.Null, which then matches only items
            // whose status is Null.
            this.status = new List<StockItemStatus>() { status };
            this.indexString = null;
        }

        public void setStatus(List<StockItemStatus> status)
        {
            // A null list is ignored, so the previous status filter and index string stay in
            // place.
            if (status != null)
            {
                this.status = status;
                this.indexString = null;
            }
            
        }

        public string getIndexString()
        {
            if (this.indexString == null)
            {
                // The segments are faction names, location names, statuses, sort and sort
                // direction, joined by "_", with "null" for an empty or unset part. Items within
                // one list are appended with no separator. Example: faction Red, no locations and
                // status Active give "Red_null_Active_null_null".
                this.indexStringBuilder = new StringBuilder();
                
                if (this.faction != null && this.faction.Count > 0)
                {
                    for (int i = 0; i < this.faction.Count; i++)
                    {
                        this.indexStringBuilder.Append(this.faction[i].name);
                    }
                }
                else
                {
                    this.indexStringBuilder.Append("null");
                }

                this.indexStringBuilder.Append("_");

                if (this.location != null && this.location.Count > 0)
                {
                    for (int i = 0; i < this.location.Count; i++)
                    {
                        this.indexStringBuilder.Append(this.location[i].name);
                    }
                }
                else
                {
                    this.indexStringBuilder.Append("null");
                }

                this.indexStringBuilder.Append("_");

                if (this.status != null && this.status.Count > 0)
                {
                    for (int i = 0; i < this.status.Count; i++)
                    {
                        this.indexStringBuilder.Append(this.status[i].ToString());
                    }
                }
                else
                {
                    this.indexStringBuilder.Append("null");
                }

                this.indexStringBuilder.Append("_");

                if(this.sort != StockItemSort.Null)
                {
                    this.indexStringBuilder.Append(this.sort.ToString());
                }
                else
                {
                    this.indexStringBuilder.Append("null");
                }

                this.indexStringBuilder.Append("_");

                if (this.sortDir != StockItemSortDir.Null)
                {
                    this.indexStringBuilder.Append(this.sortDir.ToString());
                }
                else
                {
                    this.indexStringBuilder.Append("null");
                }

                this.indexString = this.indexStringBuilder.ToString();
            }

            return this.indexString;
        }

        public List<ShipStock> run(List<ShipStock> allItems)
        {
            this.searchSingleFaction = null;
            this.searchUseSingleFaction = false;
            // A one-entry list is resolved to a single value here, so the loop below compares with
            // != instead of calling Contains.
            if (this.faction != null && this.faction.Count == 1)
            {
                searchSingleFaction = this.faction[0];
                searchUseSingleFaction = true;
            }

            this.searchSingleLocation = null;
            this.searchUseSingleLocation = false;
            if (this.location != null && this.location.Count == 1)
            {
                searchSingleLocation = this.location[0];
                searchUseSingleLocation = true;
            }

            this.searchSingleStatus = StockItemStatus.Null;
            this.searchUseSingleStatus = false;
            if (this.status != null && this.status.Count == 1)
            {
                searchSingleStatus = this.status[0];
                searchUseSingleStatus = true;
            }

            List<ShipStock> searchPassItems = new List<ShipStock>();

            bool searchHasValidItem;
            ShipStock searchCheckItem;
            for (int searchI = 0; searchI < allItems.Count; searchI++)
            {
                searchCheckItem = allItems[searchI];
                searchHasValidItem = true;

                // The else-if chain stops at the first failed test. Demo and destroyed items are
                // dropped whatever the filters say. Example: with no faction or location filter
                // and status Active, only the status test can reject a living, non-demo item.
                if (searchCheckItem.isDemoItem())
                {
                    searchHasValidItem = false;
                }
                else if (searchCheckItem.isDestroyed())
                {
                    searchHasValidItem = false;
                }
                else if (
                    (this.searchUseSingleFaction && this.searchSingleFaction != searchCheckItem.getFaction()) ||
                    (!this.searchUseSingleFaction && this.faction != null && this.faction.Count > 0 && !this.faction.Contains(searchCheckItem.getFaction()))
                )
                {
                    // Reached when the item's faction differs from the lone faction, or is not in
                    // a multi-entry list. A null or empty faction list never rejects an item.
                    searchHasValidItem = false;
                }
                else if (
                    (this.searchUseSingleLocation && this.searchSingleLocation != searchCheckItem.getLocation()) ||
                    (!this.searchUseSingleLocation && this.location != null && this.location.Count > 0 && !this.location.Contains(searchCheckItem.getLocation()))
                )
                {
                    searchHasValidItem = false;
                }
                else if (
                    (this.searchUseSingleStatus && this.searchSingleStatus != searchCheckItem.getStatus()) ||
                    (!this.searchUseSingleStatus && this.status != null && this.status.Count > 0 && !this.status.Contains(searchCheckItem.getStatus()))
                )
                {
                    searchHasValidItem = false;
                }
                // Passing items are collected in the order of allItems, and allItems itself is not
                // modified.
                if (searchHasValidItem == true)
                {
                    searchPassItems.Add(searchCheckItem);
                }
            }

            return searchPassItems;
        }
    }
}
