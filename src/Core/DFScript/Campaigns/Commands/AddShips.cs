using JALNERO.Core.Attributes;
using JALNERO.Core.Data;
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.DFScript.Common.ProxyTypes;

namespace JALNERO.Core.DFScript.Campaigns.Commands
{
    /// <summary>
    /// Every item of the group adds its count of ships, all in normal space at the location.
    /// </summary>
    [DustFleetEditorDoc("Adds the ships of an item group to a faction at a location.")]
    public class AddShips : BaseCommand
    {
        /// <summary>
        /// Parameters 0 to 2 are faction, location and item group. All three are required, so the
        /// command never lacks one.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("The faction that will own the ships")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Faction")]
        public Faction faction;

        /// <summary>
        /// Marked as a location field, so the editor treats it as a place on the starmap.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("Where to add the ships")]
        [MapsToParameter(1)]
        [ValidationIsRequiredField]
        [EditorFieldName("Location")]
        [IsLocationField]
        public StarSystemAny location;

        [ExposeInEditor]
        [DustFleetEditorDoc("The item group holding the ships to add")]
        [MapsToParameter(2)]
        [ValidationIsRequiredField]
        [EditorFieldName("Item group")]
        public ItemGroupData itemGroup;
    }
}
