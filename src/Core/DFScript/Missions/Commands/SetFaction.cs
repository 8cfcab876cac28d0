/*
 * Moves item groups to a faction: a required list of groups at parameter 0 and the faction at
 * parameter 1. Because itemGroup is a List, one command can switch several groups.
 */
using System.Collections.Generic;
using JALNERO.Core.Data;
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.Attributes;

namespace JALNERO.Core.DFScript.Missions.Commands
{
    [DustFleetEditorDoc("Set an item group to a specific faction. Useful for apparent allies to turn against the player or vice versa.")]
    public class SetFaction : BaseCommand
    {
        /// <summary>
        /// Has no initializer, so it is null until assigned.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("The item group that will be switching factions")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Group")]
        public List<ItemGroupData> itemGroup;

        [ExposeInEditor]
        [DustFleetEditorDoc("The faction to join")]
        [MapsToParameter(1)]
        [ValidationIsRequiredField]
        [EditorFieldName("New faction")]
        public Faction faction;
    }
}
