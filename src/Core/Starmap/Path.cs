/*
 * Finds and holds routes between path nodes for one faction. createPath grows candidate routes
 * outward from the goal, one link per round, using each node's linked nodes and link costs for
 * that faction. It keeps the routes that contain both ends, takes the cheapest, and reverses it so
 * it runs from start to goal. Fleets then remove nodes from the front as they travel, and getData
 * reduces a route to node identifiers and a faction id for saving.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Data;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Events;

namespace JALNERO.Core.Starmap {

public class Path{

    public List<IPathNode> nodes = new List<IPathNode>();
    /// <summary>
    /// Sum of link costs, set by generatePaths; paths built straight from the constructor keep 0.
    /// </summary>
    public float cost = 0;
    public Faction forFaction;
    
    public Path(List<IPathNode> nodes, Faction forFaction) {
        this.nodes = nodes;
        this.forFaction = forFaction;
    }

    public PathData getData() {
        PathData data = new PathData();
        for (int i = 0; i < nodes.Count; i++) {
            data.pathNodeIdentifiers.Add(nodes[i].GetIdentifier());
        }
        data.factionId = forFaction.factionId;
        return data;
    }

    /// <summary>
    /// Fewest nodes wins, and the earlier path wins on ties; cost is ignored, and an empty list
    /// gives null.
    /// </summary>
    public static Path ShortestPath(List<Path> paths) {
        
        Path bestPath = null;
        for (int i = 0; i < paths.Count; i++) {
            if (bestPath == null) {
                bestPath = paths[i];
            } else {
                if (paths[i].nodes.Count < bestPath.nodes.Count) {
                    bestPath = paths[i];
                }
            }
        }
        return bestPath;
    }
    
    /// <summary>
    /// Returns null when no route is found. With links C-B and B-A, start A and goal C, [C] grows
    /// to [C,B] and then to [C,B,A]. The next round keeps [C,B,A] as valid while generating
    /// nothing, so the loop stops and [A,B,C] is returned. If start equals goal, [goal] is valid at
    /// once and is returned alone.
    /// </summary>
    public static Path createPath(IPathNode start, IPathNode goal, Faction forFaction) {
        
        List<Path> paths = new List<Path>();
        List<IPathNode> alreadyCoveredNodes = new List<IPathNode>();
        
        paths.Add(new Path(new List<IPathNode>{goal}, forFaction));
        List<Path> newPaths;
        int nodesGenerated = 0;

        //Generate new paths until no path can be generated that has an unvisited node in it
        do {
            newPaths = new List<Path>();
            nodesGenerated = 0;

            for (int i = 0; i < paths.Count; i++) {

                // Once a path ending in a node has been processed, generatePaths will not extend
                // any path into that node, so cost only chooses among the routes this expansion
                // keeps.
                if (!alreadyCoveredNodes.Contains(paths[i].nodes.Last())) {
                    alreadyCoveredNodes.Add(paths[i].nodes.Last());
                }
                
                // Complete paths carry over unchanged; incomplete ones with no possible extension
                // are dropped, because they are never added to newPaths.
                if (paths[i].isValid(start, goal)) {
                    newPaths.Add(paths[i]);
                }
                else {
                    //Add potential new paths
                    var np = paths[i].generatePaths(alreadyCoveredNodes);
                    if (np.Count > 0) {
                        newPaths.AddRange(np);
                        nodesGenerated += np.Count;
                    }
                }
            }
            paths = newPaths;
        } while (nodesGenerated > 0);
        
        //Check paths for validity
        Path shortestPath = getBestPath(getValidPaths(start, goal, paths));
        if (shortestPath != null)
            shortestPath.nodes.Reverse();

        return shortestPath;
    }

    /// <summary>
    /// nodes[0] is the current location, so maxMoves+1 nodes stay. For example, 5 nodes with
    /// maxMoves 2 gives RemoveRange(3, 2), leaving 3. A maxMoves of 0 logs a warning but still cuts
    /// the path to its first node.
    /// </summary>
    public void truncate(int maxMoves) {
        if (maxMoves == 0) {
            Debug.LogWarning("Attempt to truncate path to 0");
        }
        if (maxMoves < nodes.Count-1) { //-1 to compensate for the first node being the current location
            nodes.RemoveRange(maxMoves+1,nodes.Count-(maxMoves+1));
        }
    }
    
    /// <summary>
    /// Lowest cost wins, and the earlier path wins on ties; an empty list gives null.
    /// </summary>
    static Path getBestPath(List<Path> paths) {
        
        Path bestPath = null;
        for (int i = 0; i < paths.Count; i++) {
            if (bestPath == null) {
                bestPath = paths[i];
            } else {
                if (paths[i].cost < bestPath.cost) {
                    bestPath = paths[i];
                }
            }
        }
        return bestPath;
    }

    /// <summary>
    /// Makes one new path per usable link of the last node, each with its own copy of the node list
    /// and with cost raised by that link's cost. Links to nodes already in this path, or to covered
    /// nodes, are skipped.
    /// </summary>
    List<Path> generatePaths(List<IPathNode> alreadyCoveredNodes) {

        List<Path> newPaths = new List<Path>();
        IPathNode prevNode = null;
        if (nodes.Count > 1) {
            prevNode = nodes[nodes.Count - 2];
        } 
        
        foreach (KeyValuePair<IPathNode, float> entry in nodes[nodes.Count-1].getLinkedNodesAndCosts(forFaction)) {

            //Ignore the previous node - wouldn't make sense to go to the same node
            if (entry.Key != prevNode &&
                !alreadyCoveredNodes.Contains(entry.Key) &&
                !nodes.Contains(entry.Key)){
                
                var np = new Path(new List<IPathNode>(nodes){entry.Key}, forFaction);
                np.cost = cost + entry.Value;
                newPaths.Add(np);
            }
        }

        return newPaths;
    }
        
    static List<Path> getValidPaths(IPathNode start, IPathNode goal, List<Path> paths) {

        List<Path> validPaths = new List<Path>();
        for (int i = 0; i < paths.Count; i++) {
            if (paths[i].isValid(start, goal)) {
                validPaths.Add(paths[i]);
            }
        }
        return validPaths;
    }

    bool isValid(IPathNode start, IPathNode goal) {
        
        //Valid if it contains both start and goal

        if (this.nodes.Contains(start) && this.nodes.Contains(goal)) {
            return true;
        }
        return false;
    }

    bool hasLoop() {
        
        bool toRet = false;
        for (int i = 0; i < this.nodes.Count; i++) {
            for (int j = 0; j < this.nodes.Count; j++) {
                if (i != j) {
                    if (this.nodes[i] == this.nodes[j]) {
                        toRet = true;
                    }
                }
            }
        }
        return toRet;
    }
}
}
