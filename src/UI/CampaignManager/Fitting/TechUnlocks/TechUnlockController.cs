/*
 * Rebuilds a tech unlock list each time the object is enabled: it destroys the items made last
 * time, asks the match's tech state for all tech entries, clones the hidden template once per
 * entry, and parents each clone under the ship, turret or module container by its data type. Items
 * call updateData when hovered, which forwards the data to the techUnlockData detail panel.
 */
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.GameState;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical.Ship;
using JALNERO.UI.Common.BarStats;
using System.Collections.Generic;
using UnityEngine;

namespace JALNERO.UI.CampaignManager.Fitting.TechUnlocks
{
    public class TechUnlockController : MonoBehaviour
    {
        public List<TechUnlockItem> techUnlockItems;
        public TechUnlockItem templateItem;

        public GameObject shipList;
        public GameObject turretList;
        public GameObject moduleList;
        public TechUnlockData techUnlockData;

        private void Awake()
        {
            // Reset in Awake, which Unity runs before the first OnEnable, so the first clear loop
            // finds nothing to destroy.
            techUnlockItems = new List<TechUnlockItem>();

            // The template is kept hidden so it never shows as an entry of its own.
            templateItem.gameObject.SetActive(false);
        }

        private void OnEnable()
        {
            //initial calculate
            //clear old list
            for (int r = 0; r < techUnlockItems.Count; r++)
            {
                // Destroying the previous items keeps repeated enables from stacking duplicate
                // entries.
                Destroy(techUnlockItems[r].gameObject);
            }
            techUnlockItems.Clear();


            List<GameDataGlobal> gdResults = Service<SupervisorService>.GetInstance().match.state.tech.getAllTech();

            TechUnlockItem newListItem;
            for (int g = 0; g < gdResults.Count; g++)
            {
                newListItem = UIController.createFromTemplate<TechUnlockItem>(templateItem.gameObject, true);
                newListItem.init(gdResults[g]);
                techUnlockItems.Add(newListItem);

                // Entries of any other data type are not reparented.
                if (gdResults[g] is TurretData)
                {
                    newListItem.transform.transform.SetParent(turretList.transform);
                }
                else if (gdResults[g] is ShipData)
                {
                    newListItem.transform.transform.SetParent(shipList.transform);
                }
                else if (gdResults[g] is ModuleData)
                {
                    newListItem.transform.transform.SetParent(moduleList.transform);
                }
            }
        }

        public void updateData(GameData gameData)
        {
            techUnlockData.initStats(gameData);
        }
    }
}
