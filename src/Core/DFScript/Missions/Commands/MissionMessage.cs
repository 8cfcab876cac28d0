/*
 * Mission command data for a player message, with fourteen parameters in slots 0 to 13. Several
 * fields appear in the editor only when a controlling field has a given value. For example, the
 * sender fields depend on sourceType and the button fields depend on showButton.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.Data;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.DFScript.Common;
using UnityEngine;

namespace JALNERO.Core.DFScript.Missions.Commands
{
    /// <summary>
    /// Also the display object MissionMessageForUI fills from the stored parameters. The sender is
    /// an item group or a source filter ("find:&lt;faction id&gt;:&lt;weight class&gt;",
    /// "special:fleetcommand"); the portrait comes from the sender, the faction or a chosen sprite.
    /// </summary>
    [DustFleetEditorDoc("Shows the player a message.")]
    public class MissionMessage : BaseCommand
    {
        /// <summary>
        /// Slot 0. Decides whether the editor shows itemGroup (slot 1) or sourceFilter (slot 2);
        /// the field not shown keeps its default.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("Where the message comes from: an item group, or a ship found by the source filter")]
        [MapsToParameter(0)]
        [EditorFieldName("Source")]
        public MissionMessageSource sourceType;

        /// <summary>
        /// Shown only for an ItemGroup source. It is not marked required, so editor validation lets
        /// it stay empty.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("The item group the message comes from")]
        [MapsToParameter(1)]
        [EditorShowIf("sourceType", MissionMessageSource.ItemGroup)]
        [EditorFieldName("Sender")]
        public ItemGroupData itemGroup;

        /// <summary>
        /// Split on ':' when the source is FindShip, so it defaults to "" rather than null.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("The source filter: find:<faction id>:<weight class> for the first matching ship, or special:fleetcommand")]
        [MapsToParameter(2)]
        [EditorShowIf("sourceType", MissionMessageSource.FindShip)]
        [EditorFieldName("Source filter")]
        public string sourceFilter = "";

        /// <summary>
        /// Slot 3. When false, the editor hides customName.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("Show a custom sender name instead of the source's name")]
        [MapsToParameter(3)]
        [EditorFieldName("Use custom name")]
        public bool useCustomName;

        /// <summary>
        /// Localised text in slot 4. Unlike sourceFilter it has no initial value, so it is null
        /// when never set.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("The sender name to show")]
        [MapsToParameter(4)]
        [EditorShowIf("useCustomName", true)]
        [LocalizedTextField]
        [EditorFieldName("Custom name")]
        public string customName;

        /// <summary>
        /// Slot 5. The editor shows messagePortrait (slot 6) only for SelectPortrait.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("Where the portrait comes from")]
        [MapsToParameter(5)]
        [EditorFieldName("Portrait")]
        public MissionMessagePortraitSource portraitSource;

        [ExposeInEditor]
        [DustFleetEditorDoc("The portrait to show")]
        [MapsToParameter(6)]
        [EditorShowIf("portraitSource", MissionMessagePortraitSource.SelectPortrait)]
        [EditorFieldName("")]
        public Sprite messagePortrait;

        /// <summary>
        /// Slot 7, and the only field here marked required, so a message with no text fails editor
        /// validation.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("The content of the message")]
        [MapsToParameter(7)]
        [ValidationIsRequiredField]
        [EditorFieldName("")]
        [LocalizedTextField]
        [EditorFieldOptions(new EditorFieldOptions.EditorFieldOption[] { EditorFieldOptions.EditorFieldOption.MultilineInput })]
        public string messageText;

        /// <summary>
        /// Slot 8. It is optional and has an empty editor label, like the portrait and the body
        /// text.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("The audio file to play with the message")]
        [MapsToParameter(8)]
        [EditorFieldName("")]
        public AudioClip messageAudioFile;

        /// <summary>
        /// Slot 9. It is optional and typed as a trigger node, not an objective.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("A trigger that the message relates to. The message will not be shown if the trigger is completed or failed, or deactivated after being active.")]
        [MapsToParameter(9)]
        public DFScriptController.TriggerData relatesToTrigger;

        /// <summary>
        /// Slot 10. It controls whether the editor shows buttonText and closeOnButtonPress in slots
        /// 11 and 12.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("Display a button on the message")]
        [MapsToParameter(10)]
        public bool showButton;

        /// <summary>
        /// Localised like the body text, but without the multiline input option.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("Text for the message button")]
        [MapsToParameter(11)]
        [EditorShowIf("showButton", true)]
        [LocalizedTextField]
        public string buttonText;

        /// <summary>
        /// Slot 12. The editor hides it unless showButton is set.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("Automatically close the message when the button is pressed")]
        [MapsToParameter(12)]
        [EditorShowIf("showButton", true)]
        public bool closeOnButtonPress;

        /// <summary>
        /// Slot 13. It is a plain string and, unlike the other texts, is not marked for
        /// localisation.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("A control hint to show with the message")]
        [MapsToParameter(13)]
        [EditorFieldName("Control hint")]
        public string controlHint;
    }
}
