/*
 * Carries a single required argument, an objective in slot 0, for a campaign command that takes
 * that objective off the must-complete list; the class has no logic of its own.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.DFScript.Common;

namespace JALNERO.Core.DFScript.Campaigns.Commands
{
    [DustFleetEditorDoc("Removes the specified objective from the list of objectives that must be completed.")]
    public class RemoveFromMustCompleteObjectives : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The objective to remove")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Objective")]
        public DFScriptController.ObjectiveData campaignObjective;
    }
}
