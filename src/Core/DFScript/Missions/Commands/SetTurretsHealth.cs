/*
 * Sets an item group's turret health as a fraction: the required group at parameter 0 and a
 * required value at parameter 1, documented as 0.0 to 1.0. It has the same shape as SetHealth,
 * which does this for hull.
 */
using JALNERO.Core.Data;
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.Attributes;

namespace JALNERO.Core.DFScript.Missions.Commands
{
    [DustFleetEditorDoc("Set the health level of an item group.")]
    public class SetTurretsHealth : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The item group that will be affected")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Group")]
        public ItemGroupData itemGroup;

        [ExposeInEditor]
        [DustFleetEditorDoc("The health of the ship's turrets, range 0.0 - 1.0")]
        [MapsToParameter(1)]
        [ValidationIsRequiredField]
        [EditorFieldName("Turret health (0.0 - 1.0)")]
        public float fraction;
    }
}
