/*
 * Records, per faction and per turret type, which targets are already claimed, so a turret can
 * check whether another turret of the same faction and type holds a target. init builds an empty
 * list for every turret prefab name in TurretData.list under each active faction; register and
 * deRegister add and remove targets, and both then strip null entries. Before init and after
 * deinit, every target reads as available and changes are ignored.
 */
using System;
using System.Collections.Generic;
using JALNERO.Core;
using JALNERO.Core.Data;
using JALNERO.Core.GameState;
using JALNERO.Core.Tactical.Ship;
using UnityEngine;

namespace JALNERO.UI.Tactical {
  public class ExclusiveTargetService : Service<ExclusiveTargetService> {
    
    /// <summary>
    /// Keyed by faction, then by turret prefab name, to the targets claimed under that pair.
    /// </summary>
    private Dictionary<Faction, Dictionary<string, List<OperationsControl>>> lockedTargets;

    private bool isReady = false;

    public void init(State state) {
      lockedTargets = new Dictionary<Faction, Dictionary<string, List<OperationsControl>>>();
      for (int i = 0; i < state.factionStates.factionDataCollection.factions.Count; i++) {
        if (state.factionStates.factionDataCollection.factions[i].active == true) {
          lockedTargets.Add(state.factionStates.factionDataCollection.factions[i], new Dictionary<string, List<OperationsControl>>());
          foreach (var entry in TurretData.list) {
            lockedTargets[state.factionStates.factionDataCollection.factions[i]].Add(entry.Value.prefabName, new List<OperationsControl>());
          }
        }
      }
      isReady = true;
    }

    public void deinit() {
      isReady = false;
      lockedTargets.Clear();
    }
    
    public bool isAvailable(IShipWeaponController turret, OperationsControl target) {
      if (isReady) {
        Faction f = turret.getOps().iff.faction;
        string tag = turret.getTurretData().prefabName;
        // Assumes the turret's faction was active at init and its prefab name is in
        // TurretData.list; any other pair throws KeyNotFoundException from the indexer.
        if (lockedTargets[f][tag].Contains(target)) {
          return false;
        }
      }
      return true;
    }

    public void register(IShipWeaponController turret, OperationsControl target) {
      if (isReady) {
        Faction f = turret.getOps().iff.faction;
        string tag = turret.getTurretData().prefabName;
        // A target is stored at most once per list, so one deRegister from any turret of that
        // faction and type frees it for all of them.
        if (!lockedTargets[f][tag].Contains(target)) {
          lockedTargets[f][tag].Add(target);
        }
        cleanUp();      // Just to be safe, this won't slow the game down much
      }
    }

    public void deRegister(IShipWeaponController turret, OperationsControl target) {
      if (isReady) {
        Faction f = turret.getOps().iff.faction;
        string tag = turret.getTurretData().prefabName;
        if (lockedTargets[f][tag].Contains(target)) {
          lockedTargets[f][tag].Remove(target);
        }
        cleanUp();      // Just to be safe, this won't slow the game down much
      }
    }

    /// <summary>
    /// Walks every faction and turret type, dropping null entries from each list.
    /// </summary>
    private void cleanUp() {
      foreach (KeyValuePair<Faction, Dictionary<string, List<OperationsControl>>> faction in lockedTargets) {
        foreach (KeyValuePair<string, List<OperationsControl>> target in faction.Value) {
          target.Value.RemoveAll(item => item == null);
        }
      }
    }
    
  }
}
