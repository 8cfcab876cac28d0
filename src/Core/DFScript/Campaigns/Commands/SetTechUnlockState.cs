/*
 * Carries a faction, a tech reference and an unlocked flag, in slots 0 to 2, for a command that
 * locks or unlocks that tech for the faction.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.Data;
using JALNERO.Core.DFScript.Common;

namespace JALNERO.Core.DFScript.Campaigns.Commands
{
    [DustFleetEditorDoc("Set a tech's unlocked state for a faction. If it's a ship, and it's an AI faction, it will be available to the AI to build if unlocked.")]
    [HideEditorFields("delay")]
    public class SetTechUnlockState : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("Faction you want to set the tech's unlock status for.")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Faction")]
        public Faction faction;

        [ExposeInEditor]
        [DustFleetEditorDoc("The tech you want to lock or unlock.")]
        [MapsToParameter(1)]
        [ValidationIsRequiredField]
        [EditorFieldName("Tech")]
        public GameDataTechUnlockReference tech;

        /// <summary>
        /// Slot 2 is marked required, unlike the bool flags of the location commands. Per the class
        /// doc, unlocking a ship for an AI faction also lets the AI build it.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("Set unlocked to make it available to the user.")]
        [MapsToParameter(2)]
        [ValidationIsRequiredField]
        [EditorFieldName("Unlocked")]
        public bool unlocked;
    }
}
