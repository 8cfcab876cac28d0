/*
 * Applies a movement override to an item group: the required group at parameter 0 and a
 * CommandMovementOverride value at parameter 1. The override has no initializer, so it starts at
 * the enum's zero value.
 */
using JALNERO.Core.Data;
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.Attributes;

namespace JALNERO.Core.DFScript.Missions.Commands
{
    [DustFleetEditorDoc("Set the movement override of a ship, useful for derelict ships where you want to keep them resting at different angles.")]
    public class SetMovementOverride : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The ship(s) you are setting the movement override for")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("")]
        public ItemGroupData itemGroup;

        [ExposeInEditor]
        [DustFleetEditorDoc("The override mode - 'default' will make it behave normally.")]
        [MapsToParameter(1)]
        [EditorFieldName("")]
        public CommandMovementOverride movementOverride;
    }
}
