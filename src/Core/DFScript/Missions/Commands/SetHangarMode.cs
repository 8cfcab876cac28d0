/*
 * Sets the hangar launch behaviour for an item group: the required group at parameter 0 and a
 * HangarLaunchMode value at parameter 1. The mode has no initializer, so it starts at the enum's
 * zero value, whichever member that is.
 */
using JALNERO.Core.Data;
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.Attributes;

namespace JALNERO.Core.DFScript.Missions.Commands
{
    [DustFleetEditorDoc("Set the hangar mode of a ship, useful for triggering when you want fighters to be launched by the AI. Not recommended for player ships.")]
    public class SetHangarMode : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The ship(s) you are setting the hangar mode for")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("")]
        public ItemGroupData itemGroup;

        [ExposeInEditor]
        [DustFleetEditorDoc("The docking mode. Use 'default' to restore the ship's natural docking mode, and 'none' to prevent any docking.")]
        [MapsToParameter(1)]
        [EditorFieldName("")]
        public HangarLaunchMode hangarLaunchMode;
    }
}
