/*
 * Keeps a list of hull buttons in step with a data source and reports which hull was picked.
 * updateList pulls the current ships, makes a button from the template for each new non-station
 * ship, and queues ships that have gone in toRemove; the next Update destroys those buttons and
 * drops them from listedShips and selectables. Picking a hull stores it, refreshes every button's
 * highlight, sends the shipHullSelected message to loadoutEditorController when one is set, and
 * then hides this list.
 */
using System.Collections.Generic;
using UnityEngine;
using JALNERO.Core;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Events.Args;
using JALNERO.UI.Common;
using JALNERO.UI.Interfaces;
using JALNERO.Core.GameState.Stock;

namespace JALNERO.UI.CampaignManager.Components.ShipHullList {
  
  /// <summary>
  /// Gives dataSource a concrete MonoBehaviour type that Unity can assign in the inspector, which a
  /// field typed only by the interface cannot be.
  /// </summary>
  public abstract class ShipHullListDataSourceBase : MonoBehaviour, IShipHullListDataSource {

    public abstract List<ShipData> getData();

  }
  
  public class ShipHullListController : MonoBehaviour, IShipSelectController {
    
    public Dictionary<ShipData, ShipButtonLarge> listedShips = new Dictionary<ShipData, ShipButtonLarge>();
    
    public GameObject shipListItemTemplate;

    public ShipHullListDataSourceBase dataSource;

    /// <summary>
    /// Ships that updateList found missing, waiting for Update to remove their buttons; collecting
    /// them here avoids changing listedShips while it is being enumerated.
    /// </summary>
    private List<ShipData> toRemove = new List<ShipData>();

    private ShipData selected;

    public GameObject loadoutEditorController;

    public List<ISelectable> selectables = new List<ISelectable>();

    private void Awake() {
      // The template is only cloned from, so it stays hidden itself.
      shipListItemTemplate.SetActive(false);
    }
        
    private void Update() {
          
      // Remove ships that are no longer here
      for (int i = 0; i < toRemove.Count; i++) {
        ShipButtonLarge button = listedShips[toRemove[i]];
        UIController.removeButton(listedShips[toRemove[i]].gameObject);
        selectables.Remove(button);
        listedShips.Remove(toRemove[i]);
      }
      toRemove.Clear();
      
    }

    public void updateList(object sender, GameEventArgs e) {

      List<ShipData> loadedShips = dataSource.getData();
      
      // Add new ships:
      for (int i = 0; i < loadedShips.Count; i++) {
        // Ships that already have a button are skipped, and stations never get one.
        if (!listedShips.ContainsKey(loadedShips[i]) && (loadedShips[i].isStation == false)) {
          ShipButtonLarge shipButtonLarge = UIController.createFromTemplate(shipListItemTemplate).GetComponent<ShipButtonLarge>();
          selectables.Add(shipButtonLarge);
          shipButtonLarge.init(loadedShips[i], this);
          listedShips.Add(loadedShips[i], shipButtonLarge);
        }
      }
      
      // Look for items to remove:
      foreach (KeyValuePair<ShipData, ShipButtonLarge> entry in listedShips) {
        // The toRemove check stops a ship from being queued twice when updateList runs more than
        // once before Update; a second entry would make the listedShips lookup in Update throw
        // KeyNotFoundException after the first removal.
        if (!loadedShips.Contains(entry.Key) && (toRemove.Contains(entry.Key) == false)) {
          toRemove.Add(entry.Key);
        }
      }

      // Handle an incoming selected item (if it exists)
      ShipData incomingSelection = getSelectedShipData();
      bool foundSelectedShip = false;
      foreach (KeyValuePair<ShipData, ShipButtonLarge> entry in listedShips) {
        if (entry.Key == incomingSelection) {
          selectShip(incomingSelection);
          foundSelectedShip = true;
        }
      }
    }

    public void updateSelectedStates(object sender, GameEventArgs e) {
      for (int i = 0; i < selectables.Count; i++) {
        selectables[i].updateHighlightState();
      }
    }


    /// <summary>
    /// Collects the distinct weight classes in order of first appearance, e.g. Light, Heavy, Light
    /// gives Light, Heavy.
    /// </summary>
    public List<WeightClass> getWeightClasses(List<BuildData> bdList) {
      List<WeightClass> output = new List<WeightClass>();
      for (int i = 0; i < bdList.Count; i++) {
        if (!output.Contains(bdList[i].weightClass)) {
          output.Add(bdList[i].weightClass);
        }
      }
      return output;
    }

    /// <summary>
    /// A null ship is accepted; it is stored, logged as null and forwarded as null.
    /// </summary>
    public void selectShip(ShipData shipData) {
      selected = shipData;
      updateSelectedStates(null, null);
      if (loadoutEditorController != null) {
        if (shipData != null) {
          Debug.Log("Message: shipHullSelected: " + shipData.displayName);
        } else {
          Debug.Log("Message: shipHullSelected: null");
        }
        loadoutEditorController.SendMessage("shipHullSelected", shipData);
      }
      gameObject.SetActive(false);
    }
    
    public ShipData getSelectedShipData() {
      return selected;
    }

    public void selectShip(LoadoutData loadoutData) {
      throw new System.NotSupportedException();
    }

    public void selectShip(ShipStock shipStock) {
      throw new System.NotSupportedException();
    }

    /// <summary>
    /// The list holds hulls only, so no ship or design is ever selected here.
    /// </summary>
    public ShipStock getSelectedShip() {
      return null;
    }

    public LoadoutData getSelectedDesign() {
      return null;
    }


  }
}
