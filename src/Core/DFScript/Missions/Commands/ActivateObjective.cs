/*
 * Mission command data naming the one objective to activate. Its single required parameter, in
 * slot 0, holds an objective node from the script.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.DFScript.Common;

namespace JALNERO.Core.DFScript.Missions.Commands
{
    [DustFleetEditorDoc("Activates the specified objective.")]
    public class ActivateObjective : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The objective to activate")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Objective")]
        public DFScriptController.ObjectiveData missionObjective;
    }
}
