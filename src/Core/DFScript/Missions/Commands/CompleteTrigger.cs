/*
 * Mission command data naming the one trigger to mark complete. Its single required parameter, in
 * slot 0, holds a trigger node from the script.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.DFScript.Common;

namespace JALNERO.Core.DFScript.Missions.Commands
{
    [DustFleetEditorDoc("Marks the specified trigger as complete.")]
    public class CompleteTrigger : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The trigger to complete")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Trigger")]
        public DFScriptController.TriggerData missionTrigger;
    }
}
