/*
 * Sets or clears a text label on either item groups or a preset wormhole. labelTarget at parameter
 * 0 picks the kind of target, and EditorShowIf shows only itemGroupsToLabel or wormholeToLabel to
 * match it. labelText at parameter 3 is a localized text field and is always shown.
 */
using System.Collections.Generic;
using JALNERO.Core.Data;
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.Starmap;
using JALNERO.Core.Attributes;

namespace JALNERO.Core.DFScript.Missions.Commands
{
    [DustFleetEditorDoc("Set a label to sho on each ship in an item group or a wormhole.")]
    public class SetLabel : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("What type of item you are labelling.")]
        [MapsToParameter(0)]
        [EditorFieldName("")]
        public LabelTargetType labelTarget;

        [ExposeInEditor]
        [DustFleetEditorDoc("The ship(s) you are labelling.")]
        [MapsToParameter(1)]
        [ValidationIsRequiredField]
        [EditorFieldName("")]
        [EditorShowIf("labelTarget", LabelTargetType.ItemGroup)]
        public List<ItemGroupData> itemGroupsToLabel;

        [ExposeInEditor]
        [DustFleetEditorDoc("The specific wormhole reference to label")]
        [MapsToParameter(2)]
        [ValidationIsRequiredField]
        [EditorShowIf("labelTarget", LabelTargetType.PresetSystemWormhole)]
        public StarSystem wormholeToLabel;

        /// <summary>
        /// Per its doc, leaving this blank removes the label instead of setting one.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("The text of the label. Leave blank to remove a label.")]
        [MapsToParameter(3)]
        [LocalizedTextField]
        public string labelText = "";
    }
}
