/*
 * Describes spawning an item group: which group, how it arrives, which faction owns it, and its
 * starting state. spawnMethod at parameter 1 decides whether sourceWormhole at parameter 2 is
 * shown, which happens only for PresetSystemWormhole. The last three fields have initializers, so
 * a new command spawns orderable ships at full hull that exist only for the mission.
 */
using JALNERO.Core.Data;
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.Starmap;
using JALNERO.Core.Attributes;

namespace JALNERO.Core.DFScript.Missions.Commands
{
    [DustFleetEditorDoc("Spawns the named item group at the specified wormhole.")]
    public class SpawnItemGroup : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The item group to spawn")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("")]
        public ItemGroupData itemGroup;

        [ExposeInEditor]
        [DustFleetEditorDoc("The wormhole type")]
        [MapsToParameter(1)]
        [EditorFieldName("")]
        public CommandSpawnMethod spawnMethod;

        /// <summary>
        /// Marked required, but the editor shows it only when spawnMethod is PresetSystemWormhole.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("The specific wormhole reference (requires a starmap to be specified for this mission)")]
        [MapsToParameter(2)]
        [EditorShowIf("spawnMethod", CommandSpawnMethod.PresetSystemWormhole)]
        [ValidationIsRequiredField]
        public StarSystem sourceWormhole;

        [ExposeInEditor]
        [DustFleetEditorDoc("Faction owner")]
        [MapsToParameter(3)]
        [ValidationIsRequiredField]
        [EditorFieldName("")]
        public Faction faction;

        [ExposeInEditor]
        [DustFleetEditorDoc("Check this box to allow ships to be given new orders by their player or AI player, overriding standing orders")]
        [MapsToParameter(4)]
        public bool allowNewOrders = true;

        /// <summary>
        /// A fraction of full hull: 1 means undamaged, and 0.25 means a quarter of the hull.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("How much hull the ships start with (0.0 - 1.0)")]
        [MapsToParameter(5)]
        public float startingHull = 1f;

        /// <summary>
        /// True by default, which the doc recommends; set it to false only for ships that should
        /// remain after the mission.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("These ships are only created for the mission, and are deleted afterwords. Recommended as true.")]
        [MapsToParameter(6)]
        public bool temporaryForMission = true;
    }
}
