/*
 * Holds the one required hub argument for a starmap selection command; the class is marked as
 * needing the campaign manager and hides the delay field from the editor.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.DFScript.Common;

namespace JALNERO.Core.DFScript.Campaigns.Commands
{
    [DustFleetEditorDoc("Select a hub on the starmap")]
    [CampaignCommandRequiresManager]
    [HideEditorFields("delay")]
    public class SelectHub : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The hub to select.")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Hub")]
        public JALNERO.Core.DFScript.Common.ProxyTypes.StarSystemAny hub;
    }
}
