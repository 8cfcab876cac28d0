/*
 * Holds game-wide constants and shared references. These are the victory condition types with
 * their display names, descriptions and random selection, the layer masks for ships, missiles and
 * pathfinding, and a set of static fields on GameManager.
 */
using System;
using UnityEngine;

namespace JALNERO.Core
{
    public class VictoryConditionInfo
    {
        /// <summary>
        /// Created on first use by getRandomVictoryCondition and shared by every later call.
        /// </summary>
        private static System.Random random;

        public enum VictoryCondition
        {
            StationCapture = 0,
            Assault = 1,
            ZoneControl = 2
        }

        public enum VictoryState
        {
            Victory = 0,
            Defeat = 1,
            Undecided = 2
        }

        /// <summary>
        /// When safe is set it returns Assault without touching the generator. Otherwise it picks
        /// evenly among all enum values; with three values, Next(3) yields 0 to 2.
        /// </summary>
        public static VictoryCondition getRandomVictoryCondition(bool safe = false)
        {
            if (safe)
            {
                return VictoryCondition.Assault;
            }
            Array values = Enum.GetValues(typeof(VictoryCondition));

            if (random == null)
            {
                random = new System.Random();
            }

            return (VictoryCondition)values.GetValue(random.Next(values.Length));
        }

        /// <summary>
        /// Any value outside the three defined members, such as a cast integer 5, gets Unknown.
        /// getDescription does the same.
        /// </summary>
        public static string getName(VictoryCondition vc)
        {
            switch (vc)
            {
                case VictoryCondition.StationCapture:
                    return "Station Capture";
                case VictoryCondition.Assault:
                    return "Assault";
                case VictoryCondition.ZoneControl:
                    return "Zone Control";
                default:
                    return "Unknown";
            }
        }

        public static string getDescription(VictoryCondition vc)
        {
            switch (vc)
            {
                case VictoryCondition.StationCapture:
                    return "Capture the station to secure the hub. The station must be held for a total of 60 seconds.";
                case VictoryCondition.Assault:
                    return "Destroy all hostile ships. The enemy will send reinforcements from any connected hubs with stations they control.";
                case VictoryCondition.ZoneControl:
                    return "Capture and hold the relays to gradually reduce the enemy's claim to the hub.";
                default:
                    return "Unknown";
            }
        }
    }

    public class GameLayers
    {
        public LayerMask ships;
        public LayerMask missiles;
        public LayerMask pathfindingColliders;
        public LayerMask pathfindingDestinationColliders;
        public LayerMask flowBoxCollider;

        /// <summary>
        /// Each mask is built from a layer name defined in the project's layer settings.
        /// </summary>
        public GameLayers()
        {
            ships = LayerMask.GetMask("Default");
            missiles = LayerMask.GetMask("Missile");
            pathfindingColliders = LayerMask.GetMask("PathfindingCollider");
            pathfindingDestinationColliders = LayerMask.GetMask("PathfindingDestinationCollider");
            flowBoxCollider = LayerMask.GetMask("FlowBoxCollider");
        }
    }

    /// <summary>
    /// Static holder. layers is built when the class is first used, while the other fields start
    /// null and are not set here.
    /// </summary>
    public class GameManager
    {
        public static GameLayers layers = new GameLayers();
        public static GameObject mainCamera;
        public static JALNERO.UI.Tactical.ShipUI.ShipUIManager shipUIManager;
        public static GameObject gameUIPanel;
    }
}
