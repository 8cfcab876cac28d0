/*
 * Names a tutorial element and a mouse button, in slots 0 and 1, for a command that generates a
 * click on that element; the class needs the campaign manager.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.DFScript.Common;
using UnityEngine.EventSystems;

namespace JALNERO.Core.DFScript.Campaigns.Commands
{
    [DustFleetEditorDoc("Generate a click on a tutorial element")]
    [HideEditorFields("delay")]
    [CampaignCommandRequiresManager]
    public class TutorialElementForceClick : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The tutorial element to generate the click on")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Element name")]
        public string elementName;
        
        /// <summary>
        /// Slot 1 uses Unity's PointerEventData.InputButton, so the choices are Left, Right and
        /// Middle.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("Which mouse button to use")]
        [MapsToParameter(1)]
        [ValidationIsRequiredField]
        [EditorFieldName("Mouse button")]
        public PointerEventData.InputButton mouseButton;
        
    }
}
