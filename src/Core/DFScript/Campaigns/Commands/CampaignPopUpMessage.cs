using JALNERO.Core.Attributes;
using JALNERO.Core.DFScript.Common;
using UnityEngine;

namespace JALNERO.Core.DFScript.Campaigns.Commands
{
    /// <summary>
    /// Read by PopUpMessageController straight from the stored parameters. Continue shows a
    /// button labelled with the localised action name; EndCampaign shows the quit button, or the
    /// quit-with-credits button when showCredits is set. Banner and audio may be left out (an
    /// empty value means none); title and bodyText default to "". Shown by the manager's modals,
    /// so it waits for the manager like TutorialMessage.
    /// </summary>
    [DustFleetEditorDoc("Shows the player a pop-up message.")]
    [HideEditorFields("delay")]
    [CampaignCommandRequiresManager]
    public class CampaignPopUpMessage : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("What the pop-up's button does")]
        [MapsToParameter(0)]
        [EditorFieldName("Action")]
        public CampaignPopUpMessageActionType messageActionType;

        [ExposeInEditor]
        [DustFleetEditorDoc("The title of the pop-up (leave empty for none)")]
        [MapsToParameter(1)]
        [EditorFieldName("Title")]
        [LocalizedTextField]
        public string title = "";

        [ExposeInEditor]
        [DustFleetEditorDoc("The content of the pop-up")]
        [MapsToParameter(2)]
        [ValidationIsRequiredField]
        [EditorFieldName("")]
        [EditorFieldOptions(new EditorFieldOptions.EditorFieldOption[] { EditorFieldOptions.EditorFieldOption.MultilineInput })]
        [LocalizedTextField]
        public string bodyText = "";

        [ExposeInEditor]
        [DustFleetEditorDoc("The banner image to show")]
        [MapsToParameter(3)]
        [EditorFieldName("Banner")]
        public Sprite messageBanner;

        [ExposeInEditor]
        [DustFleetEditorDoc("The audio file to play with the pop-up")]
        [MapsToParameter(4)]
        [EditorFieldName("")]
        public AudioClip messageAudioFile;

        [ExposeInEditor]
        [DustFleetEditorDoc("Roll the credits when the campaign ends")]
        [MapsToParameter(5)]
        [EditorShowIf(nameof(messageActionType), CampaignPopUpMessageActionType.EndCampaign)]
        public bool showCredits;

        [ExposeInEditor]
        [DustFleetEditorDoc("Display a button to load a saved game")]
        [MapsToParameter(6)]
        public bool showLoadButton;
    }
}
