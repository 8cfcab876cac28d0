using JALNERO.Core.Attributes;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.DFScript.Common;
using UnityEngine;

namespace JALNERO.Core.DFScript.Campaigns.Commands
{
    /// <summary>
    /// Also the display object CampaignMessageForUI fills from the stored parameters. A sender
    /// name of the form "special:fleetcommand" shows the fleet command title and icon. Shown by
    /// the manager's message box, so it waits for the manager like TutorialMessage.
    /// </summary>
    [DustFleetEditorDoc("Shows the player a message.")]
    [HideEditorFields("delay")]
    [CampaignCommandRequiresManager]
    public class CampaignMessage : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("Who the message comes from (special:fleetcommand for fleet command)")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Sender")]
        [LocalizedTextField]
        public string senderName = "";

        [ExposeInEditor]
        [DustFleetEditorDoc("Where the portrait comes from")]
        [MapsToParameter(1)]
        [EditorFieldName("Portrait")]
        public CampaignMessagePortraitSource portraitSource;

        [ExposeInEditor]
        [DustFleetEditorDoc("The portrait to show")]
        [MapsToParameter(2)]
        [EditorShowIf(nameof(portraitSource), CampaignMessagePortraitSource.SelectPortrait)]
        [EditorFieldName("")]
        public Sprite messagePortrait;

        [ExposeInEditor]
        [DustFleetEditorDoc("The content of the message")]
        [MapsToParameter(3)]
        [ValidationIsRequiredField]
        [EditorFieldName("")]
        [EditorFieldOptions(new EditorFieldOptions.EditorFieldOption[] { EditorFieldOptions.EditorFieldOption.MultilineInput })]
        [LocalizedTextField]
        public string messageText;

        [ExposeInEditor]
        [DustFleetEditorDoc("The audio file to play with the message")]
        [MapsToParameter(4)]
        [EditorFieldName("")]
        public AudioClip messageAudioFile;

        /// <summary>
        /// A message tied to a trigger is dropped once that trigger completes, fails, or is
        /// deactivated after being active.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("A trigger that the message relates to. The message will not be shown if the trigger is completed or failed, or deactivated after being active.")]
        [MapsToParameter(5)]
        public DFScriptController.TriggerData relatesToTrigger;

        [ExposeInEditor]
        [DustFleetEditorDoc("Display a button on the message")]
        [MapsToParameter(6)]
        public bool showButton;

        [ExposeInEditor]
        [DustFleetEditorDoc("Text for the message button")]
        [MapsToParameter(7)]
        [EditorShowIf(nameof(showButton), true)]
        [LocalizedTextField]
        public string buttonText;

        [ExposeInEditor]
        [DustFleetEditorDoc("Automatically close the message when the button is pressed")]
        [MapsToParameter(8)]
        [EditorShowIf(nameof(showButton), true)]
        public bool closeOnButtonPress;
    }
}
