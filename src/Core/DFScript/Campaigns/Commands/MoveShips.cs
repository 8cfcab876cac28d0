/*
 * Holds the arguments of a campaign command that moves one faction's ships between two starmap
 * locations. It has no methods of its own. Each field is bound to a parameter slot by its
 * MapsToParameter index, 0 to 3, and all four are marked required.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.Data;
using JALNERO.Core.DFScript.Campaigns.Conditions;
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.DFScript.Common.ProxyTypes;
using JALNERO.Core.DFScript.Missions;
using UnityEngine;

namespace JALNERO.Core.DFScript.Campaigns.Commands
{
    [DustFleetEditorDoc("Move ships of a chosen faction from one location to another. There must be a valid path between the locations (ie no missions or enemies in the way), or the ships will not be moved. Use sparingly and only in situations where you know the state of the starmap. Stations will never be moved.")]
    public class MoveShips : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("Which faction you want to move the ships for")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Faction")]
        [IsMissionField]
        public Faction faction;

        /// <summary>
        /// Slot 1 has the same StarSystemAny type as the destination, and nothing in this class
        /// forbids both naming the same system.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("Where the ships are")]
        [MapsToParameter(1)]
        [ValidationIsRequiredField]
        [EditorFieldName("Source location")]
        [IsLocationField]
        public StarSystemAny sourceStarSystem;

        [ExposeInEditor]
        [DustFleetEditorDoc("Where to move them to")]
        [MapsToParameter(2)]
        [ValidationIsRequiredField]
        [EditorFieldName("Destination location")]
        [IsLocationField]
        public StarSystemAny destinationStarSystem;

        /// <summary>
        /// Slot 3 is a ShipStarmapStatus rather than a location, yet it is still required, since
        /// the placement rule in its doc text depends on it.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("Ships in hyperspace will start behind the wormhole of the location they arrived from, determined by the path between source and destination. Ships in normal space will be arranged around the center of the map.")]
        [MapsToParameter(3)]
        [ValidationIsRequiredField]
        [EditorFieldName("Status")]
        public ShipStarmapStatus status;
    }
}
