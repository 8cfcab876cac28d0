/*
 * Names a tutorial element in slot 0 and a required visibility flag in slot 1 for a command that
 * shows or hides that element; the class needs the campaign manager and hides the delay field.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.DFScript.Common;

namespace JALNERO.Core.DFScript.Campaigns.Commands
{
    [DustFleetEditorDoc("Sets element to visible/invisible")]
    [HideEditorFields("delay")]
    [CampaignCommandRequiresManager]
    public class TutorialSetElementVisibility : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The element name")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Element name")]
        public string elementName;
        
        [ExposeInEditor]
        [DustFleetEditorDoc("It's visibility")]
        [MapsToParameter(1)]
        [ValidationIsRequiredField]
        [EditorFieldName("Visibility")]
        public bool visibility;
    }
}
