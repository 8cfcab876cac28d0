/*
 * Mirrors the must-complete removal command with the same single required ObjectiveData field in
 * slot 0, but targets the list of objectives that must not be failed.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.DFScript.Common;

namespace JALNERO.Core.DFScript.Campaigns.Commands
{
    [DustFleetEditorDoc("Removes the named objective from the list of objectives that must not be failed.")]
    public class RemoveFromMustNotFailObjectives : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The objective to remove")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Objective")]
        public DFScriptController.ObjectiveData campaignObjective;
    }
}
