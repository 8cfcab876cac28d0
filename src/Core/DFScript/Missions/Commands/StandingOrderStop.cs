/*
 * Declares the single parameter of the standing stop order, the required item group in slot 0.
 * With one mapped field, fillUnspecifiedFields acts only when the stored data has no entries at
 * all.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.Data;
using JALNERO.Core.DFScript.Common;

namespace JALNERO.Core.DFScript.Missions.Commands {
    [DustFleetEditorDoc("Tell an item group to stop. This will cancel existing scripted standing orders, but will not make the ship inactive - it will still seek and react to enemies. Also disables the ability to recieve other non-standing orders. Reset with SetAllowNewOrders to return control to the player/AI.")]
    public class StandingOrderStop : BaseCommand {
        [ExposeInEditor]
        [DustFleetEditorDoc("The item group to give the order to")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Item group")]
        public ItemGroupData itemGroup;
    }
}
