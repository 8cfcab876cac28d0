/*
 * Targets one tutorial element, either a tagged element by name or a starmap hub, and sets whether
 * it is highlighted, with an optional trigger that clears the highlight. targetType in slot 0
 * decides which of the next two fields the editor shows.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.DFScript.Campaigns.Conditions;
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.DFScript.Common.ProxyTypes;

namespace JALNERO.Core.DFScript.Campaigns.Commands
{
    [DustFleetEditorDoc("Sets element to highlight/not highlight")]
    [HideEditorFields("delay")]
    [CampaignCommandRequiresManager]
    public class TutorialSetElementHighlight : BaseCommand
    {
        [ExposeInEditor]
        [MapsToParameter(0)]
        [EditorFieldName("Target item type")]
        public TutorialElementType targetType;
        
        
        /// <summary>
        /// Shown only when targetType is TutorialElementTag, yet still marked required.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("The element name")]
        [MapsToParameter(1)]
        [ValidationIsRequiredField]
        [EditorFieldName("Element name")]
        [EditorShowIf(nameof(targetType), TutorialElementType.TutorialElementTag)]
        public string elementName;

        /// <summary>
        /// Shown only for TutorialElementType.Hub, and not marked required.
        /// </summary>
        [ExposeInEditor]
        [MapsToParameter(2)]
        [EditorFieldName("The starmap hub to highlight")]
        [EditorShowIf(nameof(targetType), TutorialElementType.Hub)]
        public StarSystemAny starSystem;
        
        [ExposeInEditor]
        [DustFleetEditorDoc("It's highlighted state")]
        [MapsToParameter(3)]
        [ValidationIsRequiredField]
        [EditorFieldName("Highlighted")]
        public bool highlighted;
        
        /// <summary>
        /// Slot 4 is offered in the editor only when highlighted is true.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("A trigger that the highlight relates to. Highlight will clear if trigger is completed or failed")]
        [MapsToParameter(4)]
        [EditorShowIf(nameof(highlighted), true)]
        public DFScriptController.TriggerData clearOnTrigger;
    }
}
