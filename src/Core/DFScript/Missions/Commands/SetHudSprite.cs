/*
 * Toggles HUD icon visibility for a list of item groups at parameter 0. The visibility flag at
 * parameter 1 starts as true, so a new command shows the icons unless it is cleared.
 */
using System.Collections.Generic;
using JALNERO.Core.Data;
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.Attributes;

namespace JALNERO.Core.DFScript.Missions.Commands
{
    [DustFleetEditorDoc("Set the visibility of a ship's HUD icon.")]
    public class SetHudSprite : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The ship(s) you are setting the HUD icon for")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Item groups")]
        public List<ItemGroupData> itemGroups;

        [ExposeInEditor]
        [DustFleetEditorDoc("Whether the HUD icon is visible or not.")]
        [MapsToParameter(1)]
        [EditorFieldName("Visibility")]
        public bool visibility = true;
    }
}
