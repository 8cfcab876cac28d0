using JALNERO.Core.Attributes;
using JALNERO.Core.Data;
using JALNERO.Core.DFScript.Common;

namespace JALNERO.Core.DFScript.Campaigns.Commands
{
    /// <summary>
    /// The amount is added to the faction's current value; a negative amount takes it away.
    /// </summary>
    [DustFleetEditorDoc("Adds protomatter to a faction.")]
    public class AddFactionProtomatter : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The faction to give it to")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Faction")]
        public Faction faction;

        [ExposeInEditor]
        [DustFleetEditorDoc("The protomatter to add (negative to remove)")]
        [MapsToParameter(1)]
        [ValidationIsRequiredField]
        [EditorFieldName("Amount")]
        public int amount;
    }
}
