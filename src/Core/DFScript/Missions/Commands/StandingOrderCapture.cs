/*
 * Declares the two item group parameters of the standing capture order: slot 0 is the group
 * receiving the order and slot 1 the group to capture. Both are required and unset by default, so
 * fillUnspecifiedFields leaves their slots empty.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.Data;
using JALNERO.Core.DFScript.Common;

namespace JALNERO.Core.DFScript.Missions.Commands {
    [DustFleetEditorDoc("Tell an item group to capture another item group. This is a standing order and will be applied to all current ships of this item group, and any new ones that jump in. Also disables the ability to recieve other non-standing orders. Reset with SetAllowNewOrders to return control to the player/AI.")]
    public class StandingOrderCapture : BaseCommand {
        [ExposeInEditor]
        [DustFleetEditorDoc("The item group to give the order to")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Item group")]
        public ItemGroupData itemGroup;

        [ExposeInEditor]
        [DustFleetEditorDoc("The item group to capture")]
        [MapsToParameter(1)]
        [ValidationIsRequiredField]
        [EditorFieldName("Capturing")]
        public ItemGroupData itemGroupToAttack;
    }
}
