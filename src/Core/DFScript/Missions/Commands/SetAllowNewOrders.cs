/*
 * Controls whether an item group may receive new orders: the group at parameter 0 and the flag at
 * parameter 1, both marked required.
 */
using JALNERO.Core.Data;
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.Attributes;

namespace JALNERO.Core.DFScript.Missions.Commands
{
    [DustFleetEditorDoc("Set an item group to a specific faction. Useful for apparent allies to turn against the player or vice versa.")]
    public class SetAllowNewOrders : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The item group that will be having it's order mode changed")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Group")]
        public ItemGroupData itemGroup;

        /// <summary>
        /// Has no initializer, so it starts as false, which would keep the group on its standing
        /// orders.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("Check the box to allow the group to dynamically be ordered around by the player or controlling AI player")]
        [MapsToParameter(1)]
        [ValidationIsRequiredField]
        [EditorFieldName("Allow new orders")]
        public bool allowNewOrders;
    }
}
