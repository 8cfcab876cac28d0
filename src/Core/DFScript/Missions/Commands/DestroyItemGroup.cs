/*
 * Mission command data holding an item group and a period, in parameter slots 0 and 1. Only the
 * group is marked required, so a script may leave the period out.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.Data;
using JALNERO.Core.DFScript.Common;

namespace JALNERO.Core.DFScript.Missions.Commands
{
    [DustFleetEditorDoc("Destroys every ship of the specified item group.")]
    public class DestroyItemGroup : BaseCommand
    {
        /// <summary>
        /// Typed as ItemGroupData, the same type DFScriptController keeps in its itemGroups list.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("The item group to destroy")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Group")]
        public ItemGroupData itemGroup;

        /// <summary>
        /// Default 1, the same value the parser falls back to.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("The time in seconds over which the ships are destroyed")]
        [MapsToParameter(1)]
        [EditorFieldName("Destroy period (seconds)")]
        public float destroyPeriod = 1f;
    }
}
