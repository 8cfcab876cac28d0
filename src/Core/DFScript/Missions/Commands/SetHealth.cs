/*
 * Sets an item group's hull health as a fraction: the required group at parameter 0 and the value
 * at parameter 1, documented as 0.0 to 1.0.
 */
using JALNERO.Core.Data;
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.Attributes;

namespace JALNERO.Core.DFScript.Missions.Commands
{
    [DustFleetEditorDoc("Set the health level of an item group.")]
    public class SetHealth : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The item group that will be switching factions")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Group")]
        public ItemGroupData itemGroup;

        /// <summary>
        /// The field itself enforces no range; for example, 0.5 is the documented way to ask for
        /// half hull.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("The health of the ship's hull, range 0.0 - 1.0")]
        [MapsToParameter(1)]
        [ValidationIsRequiredField]
        [EditorFieldName("Ship health (0.0 - 1.0)")]
        public float fraction;
    }
}
