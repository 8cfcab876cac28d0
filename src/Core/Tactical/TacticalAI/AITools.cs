/*
 * Aggregates combat figures for lists of ships by flight mode and wraps ship groups into Squad
 * objects. One figure is summed turret damage per second against each mode a turret will target;
 * the other is summed hull per ship flight mode. init must run first, since both aggregates walk
 * the static flightModes array. The turret method also indexes the shared targetTypes dictionary,
 * which it zeroes on every call and hands back only as a copy.
 */
using JALNERO.Core.Data;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Core.Tactical.Ship.AI;
using JALNERO.Core.Starmap;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JALNERO.Core.Tactical.TacticalAI
{
    public class AITools
    {
        /// <summary>
        /// Every FlightModes value, filled by init; null until then.
        /// </summary>
        public static FlightModes[] flightModes;
        /// <summary>
        /// Scratch totals reused by each turret call, with one key per mode.
        /// </summary>
        public static Dictionary<FlightModes, float> targetTypes;

        public static void init()
        {
            flightModes = (FlightModes[])System.Enum.GetValues(typeof(FlightModes));
            targetTypes = new Dictionary<FlightModes, float>();
            for (int fm = 0; fm < flightModes.Length; fm++)
            {
                targetTypes.Add(flightModes[fm], 0f);
            }
        }
        public static Dictionary<FlightModes, float> getTurretTargetTypesFromShips(List<OperationsControl> ships)
        {
            for (int fm = 0; fm < flightModes.Length; fm++)
            {
                targetTypes[flightModes[fm]] = 0f;
            }

            for (int s = 0; s < ships.Count; s++)
            {
                List<TurretStock> turrets = ships[s].databaseShip.shipStock.getAllAttached<TurretStock>().Values.ToList();
                for (int t = 0; t < turrets.Count; t++)
                {
                    TurretData td = turrets[t].getGameData<TurretData>();
                    WeaponData wd = GameDataGlobal.find<WeaponData>(td.weaponIntName);
                    float shotDuration = td.fireRate;
                    float magSize = td.magazineSize;
                    float reloadDuration = td.reloadTime;
                    // One full cycle is firing the whole magazine plus reloading, with fireRate
                    // read as seconds per shot: magazine 10, fireRate 0.5 and reload 3 give
                    // 10*0.5+3 = 8 s.
                    float cycleDuration = ((magSize * shotDuration) + reloadDuration);
                    // Damage averaged over that cycle: with 20 damage per shot, 10*20/8 = 25.
                    float dpsPerTarget = ((magSize * wd.effectToOther.damage) / cycleDuration);

                    for (int tt = 0; tt < td.willTarget.Count; tt++)
                    {
                        // The full figure goes to every mode the turret will target, so a turret
                        // listing two modes counts in both totals.
                        targetTypes[td.willTarget[tt]] += dpsPerTarget;
                    }
                }
            }

            // Copy, so the returned totals survive the next call's reset.
            return new Dictionary<FlightModes, float>(targetTypes);
        }
        public static Dictionary<FlightModes, float> getShipTypesAndArmour(List<OperationsControl> ships)
        {
            Dictionary<FlightModes, float> hullByFlightMode = new Dictionary<FlightModes, float>();

            for (int i = 0, len = flightModes.Length; i < len; i++)
            {
                hullByFlightMode.Add(flightModes[i], 0f);
            }

            for (int i = 0; i < ships.Count; i++)
            {
                hullByFlightMode[ships[i].shipData.flightMode] += ships[i].shipData.hull;
            }

            return hullByFlightMode;
        }

        public static List<Squad> createSquads(List<List<OperationsControl>> shipsByGroup)
        {
            List<Squad> squads = new List<Squad>();
            int shipsByGroupCount = shipsByGroup.Count;
            for (int i = 0; i < shipsByGroupCount; i++)
            {
                squads.Add(new Squad(shipsByGroup[i]));
            }
            return squads;
        }


    }
}
