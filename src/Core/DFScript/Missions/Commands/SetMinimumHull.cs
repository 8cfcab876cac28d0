/*
 * Sets floors for an item group's hull and turret hull. The group is at parameter 0, and the two
 * floors are at parameters 1 and 2, each documented as a 0.0 to 1.0 fraction.
 */
using JALNERO.Core.Data;
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.Attributes;

namespace JALNERO.Core.DFScript.Missions.Commands
{
    [DustFleetEditorDoc("Set the minimum hull of a ship - useful for letting ships get damaged but not destroyed.")]
    public class SetMinimumHull : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The ship(s) you are setting the minimum hull for")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("")]
        public ItemGroupData itemGroup;

        [ExposeInEditor]
        [DustFleetEditorDoc("Value from 0.0 to 1.0.")]
        [MapsToParameter(1)]
        [EditorFieldName("")]
        public float minimumHull;

        [ExposeInEditor]
        [DustFleetEditorDoc("Value from 0.0 to 1.0.")]
        [MapsToParameter(2)]
        [EditorFieldName("")]
        public float minimumTurretHull;

        /// <summary>
        /// Exposed and mapped to parameter 3 but has no editor doc or display name; it defaults to
        /// false.
        /// </summary>
        [ExposeInEditor]
        [MapsToParameter(3)]
        public bool selectionMustMatchGroupByDefinition;
    }
}
