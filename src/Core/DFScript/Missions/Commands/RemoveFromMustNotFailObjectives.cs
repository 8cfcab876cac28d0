/*
 * Has the same shape as RemoveFromMustCompleteObjectives, a single required ObjectiveData at
 * parameter 0, but aims at the must-not-fail set.
 */
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.Attributes;

namespace JALNERO.Core.DFScript.Missions.Commands
{
    [DustFleetEditorDoc("Removes the named objective from the list of objectives that must not be failed.")]
    public class RemoveFromMustNotFailObjectives : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The objective to remove")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Objective")]
        public DFScriptController.ObjectiveData missionObjective;
    }
}
