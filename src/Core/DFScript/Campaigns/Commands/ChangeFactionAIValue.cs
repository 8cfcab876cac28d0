/*
 * Carries the faction and three pairs of chance value and relative flag that a script stores for
 * this command. They sit in parameter slots 0 to 6.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.Data;
using JALNERO.Core.DFScript.Common;

namespace JALNERO.Core.DFScript.Campaigns.Commands
{
    /// <summary>
    /// Each chance is set to its value, or changed by it when its Relative flag is set. All three
    /// chances are always applied, so a chance left at 0 and not relative is set to 0.
    /// </summary>
    [DustFleetEditorDoc("Changes how an AI faction behaves on the starmap.")]
    public class ChangeFactionAIValue : BaseCommand
    {
        /// <summary>
        /// Required field in slot 0. All six other slots apply to this one faction.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("The AI faction to change")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Faction")]
        public Faction faction;

        /// <summary>
        /// Slot 1, read together with slot 2. If the current chance is 0.5 and this value is 0.2,
        /// the result is 0.2 when not relative and 0.7 when relative.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("The chance that the AI moves its fleets each turn")]
        [MapsToParameter(1)]
        [EditorFieldName("Movement chance")]
        public float aiMovementChance;

        /// <summary>
        /// Slot 2. When false, the value in slot 1 replaces the current movement chance.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("Add the movement chance to the current value instead of replacing it")]
        [MapsToParameter(2)]
        [EditorFieldName("Movement chance is relative")]
        public bool aiMovementChanceRelative;

        /// <summary>
        /// Slot 3, paired with the flag in slot 4 the same way movement is paired with slot 2.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("The chance that the AI builds a station each turn")]
        [MapsToParameter(3)]
        [EditorFieldName("Station build chance")]
        public float aiStationBuildChance;

        [ExposeInEditor]
        [DustFleetEditorDoc("Add the station build chance to the current value instead of replacing it")]
        [MapsToParameter(4)]
        [EditorFieldName("Station build chance is relative")]
        public bool aiStationBuildChanceRelative;

        /// <summary>
        /// Slot 5, paired with the flag in slot 6 like the other two chances.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("The chance that the AI builds ships each turn")]
        [MapsToParameter(5)]
        [EditorFieldName("Ship build chance")]
        public float aiShipBuildChance;

        [ExposeInEditor]
        [DustFleetEditorDoc("Add the ship build chance to the current value instead of replacing it")]
        [MapsToParameter(6)]
        [EditorFieldName("Ship build chance is relative")]
        public bool aiShipBuildChanceRelative;
    }
}
