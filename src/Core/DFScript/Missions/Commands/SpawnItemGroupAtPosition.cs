/*
 * Declares the parameters of the command that spawns an item group at a position, for the script
 * editor and CommandInfo's reflection. Each field's MapsToParameter index fixes its slot in stored
 * parameter data, independent of declaration order. EditorShowIf attributes hide fields that do
 * not apply to the chosen positioning or rotation settings. Field initializers become the defaults
 * that fillUnspecifiedFields writes into missing slots.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

using JALNERO.Core.Attributes;
using JALNERO.Core.Data;
using JALNERO.Core.DFScript.Common;

namespace JALNERO.Core.DFScript.Missions.Commands {
    [DustFleetEditorDoc("Spawns the named item group at a specific position.")]
    [EditorFunction("Select", "selectSpawn")]
    public class SpawnItemGroupAtPosition : BaseCommand {
        [ExposeInEditor]
        [DustFleetEditorDoc("The item group to spawn")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("")]
        public ItemGroupData itemGroup;

        [ExposeInEditor]
        [DustFleetEditorDoc("Position to spawn at")]
        [MapsToParameter(1)]
        [EditorFieldName("")]
        public Vector3 position;

        [ExposeInEditor]
        [DustFleetEditorDoc("Rotation to spawn at")]
        [MapsToParameter(2)]
        public Vector3 rotation;

        [ExposeInEditor]
        [DustFleetEditorDoc("Faction owner")]
        [MapsToParameter(3)]
        [ValidationIsRequiredField]
        [EditorFieldName("")]
        public Faction faction;

        /// <summary>
        /// Index 6 follows startingHull at 5, which is declared further down.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("How this group should be organised during placement")]
        [MapsToParameter(6)]
        public CommandPositionTypes positioning;

        /// <summary>
        /// The editor shows this only for the four listed positioning values; noise below omits
        /// RandomRadius.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("For circle or random positioning, how big it should be.")]
        [MapsToParameter(7)]
        [EditorShowIf("positioning", new[]{ "Circle", "VerticalCircle", "RandomRadius", "Line" })]
        public float radius;

        [ExposeInEditor]
        [DustFleetEditorDoc("For circle or random positioning, how big it should be.")]
        [MapsToParameter(8)]
        [EditorShowIf("positioning", new[]{ "Circle", "VerticalCircle", "Line" })]
        public float noise;

        [ExposeInEditor]
        [DustFleetEditorDoc("Rotate the ships randomly. Good for asteroids.")]
        [MapsToParameter(9)]
        public bool randomiseRotation;
        /// <summary>
        /// Carries three EditorShowIf conditions covering random positioning, randomised rotation
        /// and nonzero noise.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("Random seed for position (if needed) and rotation (if needed)")]
        [MapsToParameter(10)]
        [EditorShowIf("positioning", new[]{ "Random", "RandomRadius" })]
        [EditorShowIf("randomiseRotation", true)]
        [EditorShowIf("noise", "!=", 0f)]
        public int randomSeed;

        /// <summary>
        /// Initialised to true, so fillUnspecifiedFields fills a missing slot with "True".
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("Check this box to allow ships to be given new orders by their player or AI player, overriding standing orders")]
        [MapsToParameter(4)]
        public bool allowNewOrders = true;

        /// <summary>
        /// The 1.0f default is written as "1" into an empty slot.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("How much hull the ships start with (0.0 - 1.0)")]
        [MapsToParameter(5)]
        [ValidationIsRequiredField]
        public float startingHull = 1.0f;

        /// <summary>
        /// The empty-string default is non-null, so it is still written into a missing slot.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("The name of the animation track that this item will use")]
        [MapsToParameter(11)]
        public string animationTrackName = "";

        [ExposeInEditor]
        [DustFleetEditorDoc("These ships are only created for the mission, and are deleted afterwords. Recommended as true.")]
        [MapsToParameter(12)]
        public bool temporaryForMission = true;
    }
}
