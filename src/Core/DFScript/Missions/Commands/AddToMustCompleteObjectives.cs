/*
 * Mission command data with one required parameter in slot 0. That parameter is an objective node,
 * which this command adds to the objectives the mission needs completed to be won.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.DFScript.Common;

namespace JALNERO.Core.DFScript.Missions.Commands
{
    [DustFleetEditorDoc("Adds the specified objective to the list of objectives that must be completed for the mission to be won.")]
    public class AddToMustCompleteObjectives : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The objective to add")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Objective")]
        public DFScriptController.ObjectiveData missionObjective;
    }
}
