/*
 * Sets how ships in an item group accept docking. dockingMode at parameter 1 decides which other
 * fields the editor shows: itemDockGroup only for SpecificGroup, shipData only for SpecificType,
 * dockingTime and addDockedShipTo for every mode except Default, and allowKeep only for Default.
 * The seven fields map in declaration order to parameters 0 through 6.
 */
using JALNERO.Core.Data;
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Attributes;

namespace JALNERO.Core.DFScript.Missions.Commands
{
    [DustFleetEditorDoc("Set the docking mode of a ship, useful for mission-specific interactions, such as docking with a ship to advance the narrative.")]
    public class SetDockingMode : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The ship(s) you are setting the docking mode for")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("")]
        public ItemGroupData itemGroup;

        /// <summary>
        /// The EditorShowIf attributes below name this field by the string "dockingMode", so they
        /// must keep matching it.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("The docking mode. Use 'default' to restore the ship's natural docking mode, and 'none' to prevent any docking.")]
        [MapsToParameter(1)]
        [EditorFieldName("")]
        public CommandDockingModes dockingMode;

        /// <summary>
        /// Marked required but shown only for SpecificGroup; with any other mode the editor hides
        /// it.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("The ship group you want to allow to dock with this")]
        [MapsToParameter(2)]
        [ValidationIsRequiredField]
        [EditorFieldName("")]
        [EditorShowIf("dockingMode", CommandDockingModes.SpecificGroup)]
        public ItemGroupData itemDockGroup;

        [ExposeInEditor]
        [DustFleetEditorDoc("The ship type you want to allow to dock with this")]
        [MapsToParameter(3)]
        [ValidationIsRequiredField]
        [EditorFieldName("")]
        [EditorShowIf("dockingMode", CommandDockingModes.SpecificType)]
        public ShipData shipData;

        /// <summary>
        /// Uses the three-argument form of EditorShowIf with "!=", so it appears for each mode
        /// other than Default, for example SpecificGroup or SpecificType.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("How long docking should last")]
        [MapsToParameter(4)]
        [ValidationIsRequiredField]
        [EditorFieldName("")]
        [EditorShowIf("dockingMode", "!=", CommandDockingModes.Default)]
        public float dockingTime;

        [ExposeInEditor]
        [DustFleetEditorDoc("If a ship docks, select an item group to add it to")]
        [MapsToParameter(5)]
        [EditorFieldName("")]
        [EditorShowIf("dockingMode", "!=", CommandDockingModes.Default)]
        public ItemGroupData addDockedShipTo;

        /// <summary>
        /// Shown only when dockingMode is Default, the opposite condition to dockingTime and
        /// addDockedShipTo. It starts as true.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("When capturing, set to true to allow the ship to be kept after the mission (on by default).")]
        [MapsToParameter(6)]
        [EditorFieldName("")]
        [EditorShowIf("dockingMode", CommandDockingModes.Default)]
        public bool allowKeep = true;
    }
}
