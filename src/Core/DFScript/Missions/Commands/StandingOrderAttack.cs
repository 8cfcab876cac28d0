/*
 * Declares the parameters of the standing attack order command. targetType picks how the target is
 * chosen. ItemGroup shows the itemGroupToAttack slot, while ByRule shows the faction and optional
 * ship type slots. As a result, only one branch is visible in the editor at a time.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.DFScript.Common;

namespace JALNERO.Core.DFScript.Missions.Commands {
    [DustFleetEditorDoc("Tell an item group to attack another item group. This is a standing order and will be applied to all current ships of this item group, and any new ones that jump in. Also disables the ability to recieve other non-standing orders. Reset with SetAllowNewOrders to return control to the player/AI.")]
    public class StandingOrderAttack : BaseCommand {
        [ExposeInEditor]
        [DustFleetEditorDoc("The item group to give the order to")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Item group")]
        public ItemGroupData itemGroup;

        /// <summary>
        /// An enum field with no initializer, so a fresh instance holds the enum's zero value,
        /// which fillUnspecifiedFields stores by name.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("The type of target you want to use")]
        [MapsToParameter(1)]
        [EditorFieldName("Target method")]
        public StandingOrderAttackType targetType;

        [ExposeInEditor]
        [DustFleetEditorDoc("The item group to attack")]
        [MapsToParameter(2)]
        [ValidationIsRequiredField]
        [EditorFieldName("Attacking")]
        [EditorShowIf("targetType", StandingOrderAttackType.ItemGroup)]
        public ItemGroupData itemGroupToAttack;

        [ExposeInEditor]
        [DustFleetEditorDoc("The faction to attack")]
        [MapsToParameter(3)]
        [ValidationIsRequiredField]
        [EditorFieldName("Faction")]
        [EditorShowIf("targetType", StandingOrderAttackType.ByRule)]
        public Faction faction;

        /// <summary>
        /// Not marked required; the editor doc treats a blank value as any ship type.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("The ship type you want to attack. Leave blank for 'any'.")]
        [MapsToParameter(4)]
        [EditorFieldName("")]
        [EditorShowIf("targetType", StandingOrderAttackType.ByRule)]
        public ShipData shipData;
    }
}
