/*
 * Sets the passive target acquisition range for a list of item groups. targetAcqusitionRange at
 * parameter 1 selects a preset range, and customValue at parameter 2 is shown in the editor only
 * when that selection is Custom.
 */
using System.Collections.Generic;
using JALNERO.Core.Data;
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.Attributes;

namespace JALNERO.Core.DFScript.Missions.Commands
{
    [DustFleetEditorDoc("Set the target acqusition range of a ship, useful holding AIs back from engaging too early. By default, ships are set to 'unlimited'.")]
    public class SetPassiveTargetAcquisitionRange : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The ship(s) you are setting the acquisition range for")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("")]
        public List<ItemGroupData> itemGroups;

        [ExposeInEditor]
        [DustFleetEditorDoc("The acquisition range.")]
        [MapsToParameter(1)]
        [EditorFieldName("")]
        public PassiveTargetAcquisitionRange targetAcqusitionRange;

        /// <summary>
        /// Starts at 0. Its EditorShowIf names targetAcqusitionRange by that exact spelling, so the
        /// string must change if the field is renamed.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("The custom range.")]
        [MapsToParameter(2)]
        [EditorFieldName("")]
        [EditorShowIf("targetAcqusitionRange", PassiveTargetAcquisitionRange.Custom)]
        public float customValue;
    }
}
