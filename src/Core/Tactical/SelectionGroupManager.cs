using System.Collections.Generic;

namespace JALNERO.Core.Tactical
{
    /// <summary>
    /// The selection groups of a battle: index 0 (ships in no group, also unassignedGroup) and the
    /// numbered groups 1 to 10, listed in index order.
    /// </summary>
    public class SelectionGroupManager
    {
        public const int numberedGroups = 10;

        public List<SelectionGroup> selectionGroups = new List<SelectionGroup>();
        public SelectionGroup unassignedGroup;

        private MapController mapController;

        public SelectionGroupManager(MapController mapController)
        {
            this.mapController = mapController;
        }

        public void setUpForMap()
        {
            selectionGroups = new List<SelectionGroup>();
            for (int i = 0; i <= numberedGroups; i++)
            {
                selectionGroups.Add(new SelectionGroup(i));
            }
            unassignedGroup = selectionGroups[0];
        }
    }
}
