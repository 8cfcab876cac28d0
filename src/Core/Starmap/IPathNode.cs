/*
 * Starmap path node that returns its linked nodes with costs for a given faction, plus an
 * identifier.
 */
using System.Collections.Generic;
using JALNERO.Core.Data;

namespace JALNERO.Core.Starmap
{
    public interface IPathNode
    {
        Dictionary<IPathNode, float> getLinkedNodesAndCosts(Faction forFaction);

        string GetIdentifier();
    }
}
