/*
 * Keeps a command point count for each campaign faction, starting at the campaign's start amount,
 * and fires a change event whenever a count changes. Init must run first, since it supplies the
 * state for the counts and the ticker. The ticker is built lazily and rebuilt after resetTicker,
 * and addPointsFromTick adds one point per faction on each tick.
 */
using System.Collections.Generic;
using JALNERO.Core.Data;
using JALNERO.Core.GameState;

namespace JALNERO.Core.Tactical
{
    public class CommandPointService : Service<CommandPointService>
    {
        Ticker pointsTicker;
        State state;

        Dictionary<Faction, int> points = new Dictionary<Faction, int>();

        public void init(State state)
        {
            this.state = state;
            resetTicker();
            points = new Dictionary<Faction, int>();
            for (int i = 0; i < state.campaignPackage.factionData.factions.Count; i++)
            {
                points.Add(state.campaignPackage.factionData.factions[i], state.campaignPackage.campaignData.commandPointStartAmount);
            }
        }

        public Ticker getTicker()
        {
            if (pointsTicker == null)
            {
                pointsTicker = new Ticker(state.campaignPackage.campaignData.commandPointTickRate);
            }
            return pointsTicker;
        }
        public void resetTicker()
        {
            pointsTicker = null;
        }

        public void addPointsFromTick()
        {
            // Keys are copied first because assigning through the dictionary while enumerating its
            // Keys collection can throw.
            Faction[] playerTags = System.Linq.Enumerable.ToArray(points.Keys);
            for (int i = 0; i < playerTags.Length; i++)
            {
                // A faction at or above the maximum gets no point and no event.
                if (points[playerTags[i]] < state.campaignPackage.campaignData.commandPointMaximum)
                {
                    points[playerTags[i]] = points[playerTags[i]] + 1;
                    Supervisor.SupervisorService.GetInstance().events.FireCommandPointsChange(playerTags[i]);
                }
            }
        }

        /// <summary>
        /// Ignores commandPointMaximum and accepts negative amounts; a faction not added by init
        /// throws KeyNotFoundException, as in getPoints.
        /// </summary>
        public void addPoints(Faction f, int addedPoints)
        {
            points[f] += addedPoints;
            Supervisor.SupervisorService.GetInstance().events.FireCommandPointsChange(f);
        }
        
        public int getPoints(Faction f)
        {
            return points[f];
        }
    }
}
