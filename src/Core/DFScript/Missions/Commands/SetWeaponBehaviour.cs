/*
 * Assigns a WeaponBehaviours value, from the tactical ship AI namespace, to a list of item groups.
 * The list at parameter 0 is required; the behaviour at parameter 1 has no initializer, so it
 * starts at the enum's zero value.
 */
using System.Collections.Generic;
using JALNERO.Core.Data;
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.Tactical.Ship.AI;
using JALNERO.Core.Attributes;

namespace JALNERO.Core.DFScript.Missions.Commands
{
    [DustFleetEditorDoc("Set the movement override of a ship, useful for derelict ships where you want to keep them resting at different angles.")]
    public class SetWeaponBehaviour : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The ship(s) you are setting the behaviour for")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("")]
        public List<ItemGroupData> itemGroups;

        [ExposeInEditor]
        [DustFleetEditorDoc("The weapon behaviour.")]
        [MapsToParameter(1)]
        [EditorFieldName("")]
        public WeaponBehaviours weaponBehaviour;
    }
}
