/*
 * Campaign command data naming the one trigger to deactivate. Its single required parameter, in
 * slot 0, holds a trigger node from the script.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.DFScript.Common;

namespace JALNERO.Core.DFScript.Campaigns.Commands
{
    [DustFleetEditorDoc("Deactivates the named trigger.")]
    public class DeactivateTrigger : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The trigger to deactivate")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Trigger")]
        public DFScriptController.TriggerData campaignTrigger;
    }
}
