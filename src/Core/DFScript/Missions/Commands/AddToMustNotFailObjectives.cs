/*
 * Mission command data with one required parameter in slot 0. That parameter is an objective node,
 * which this command adds to the objectives whose failure loses the mission.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.DFScript.Common;

namespace JALNERO.Core.DFScript.Missions.Commands
{
    [DustFleetEditorDoc("Adds the specified objective to the list of objectives that must not be failed, or the mission is lost.")]
    public class AddToMustNotFailObjectives : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The objective to add")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Objective")]
        public DFScriptController.ObjectiveData missionObjective;
    }
}
