/*
 * Names one objective to drop from the must-complete set, as a DFScriptController.ObjectiveData
 * reference at parameter 0. The field is marked required and is shown as "Objective" in the
 * editor.
 */
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.Attributes;

namespace JALNERO.Core.DFScript.Missions.Commands
{
    [DustFleetEditorDoc("Removes the specified objective from the list of objectives that must be completed.")]
    public class RemoveFromMustCompleteObjectives : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The objective to remove")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Objective")]
        public DFScriptController.ObjectiveData missionObjective;
    }
}
