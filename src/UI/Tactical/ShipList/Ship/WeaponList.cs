/*
 * Lists a ship's turrets with one row per turret type, adding " xN" when there is more than one.
 * Rows for destroyed turrets are added when a destroyedTemplate is assigned. The ShipStock
 * overload compares the turrets still attached with the ports in the loadout preset to find
 * destroyed ones. The LoadoutData overload counts only the preset, so it never produces destroyed
 * rows. Both overloads first clear the previous rows and then pass their counts to buildList.
 * buildList clones a template for each row through addItem, and listedObjects keeps the clones for
 * the next clear.
 */
using System.Collections.Generic;
using JALNERO.Core;
using JALNERO.Core.Data;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Tactical.UI;
using JALNERO.Core.Database.Localization;
using JALNERO.UI;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.Tactical.ShipList.Ship
{
    public class WeaponList : MonoBehaviour
    {
        public GameObject template;
        public GameObject destroyedTemplate;
        public List<GameObject> listedObjects;
        private Dictionary<int, TurretStock> ms;
        private Dictionary<TurretData, int> turretTypeCount;
        private Dictionary<TurretData, int> destroyedTurretTypeCount;
        private LoadoutData myLoadout;

        private void OnEnable()
        {
            // Both templates are hidden so that only their clones show in the list.
            template.gameObject.SetActive(false);
            if (destroyedTemplate != null)
            {
                destroyedTemplate.gameObject.SetActive(false);
            }
        }

        public void init(ShipStock shipStock)
        {
            clearList();
            ms = shipStock.getAllAttached<TurretStock>();
            turretTypeCount = new Dictionary<TurretData, int>();
            destroyedTurretTypeCount = new Dictionary<TurretData, int>();

            // Attached turrets are keyed by port and counted per TurretData. Two turrets of type A
            // and one of type B give A:2 and B:1.
            foreach (KeyValuePair<int, TurretStock> pair in ms) 
            {
                if (!turretTypeCount.ContainsKey(pair.Value.getGameData<TurretData>()))
                {
                    turretTypeCount.Add(pair.Value.getGameData<TurretData>(), 1);
                }
                else
                {
                    turretTypeCount[pair.Value.getGameData<TurretData>()]++;
                }
            }

            myLoadout = shipStock.GetLoadout();
            for (int i = 0; i < myLoadout.shipPresetData.turrets.Count; ++i)
            {
                // A preset port with no attached turret counts as destroyed and is tallied under
                // the preset's turret data.
                if (!ms.ContainsKey(myLoadout.shipPresetData.turrets[i].port))
                {
                    if (!destroyedTurretTypeCount.ContainsKey(myLoadout.shipPresetData.turrets[i].getTurretData()))
                    {
                        destroyedTurretTypeCount.Add(myLoadout.shipPresetData.turrets[i].getTurretData(), 1);
                    }
                    else
                    {
                        destroyedTurretTypeCount[myLoadout.shipPresetData.turrets[i].getTurretData()]++;
                    }
                }
            }

            buildList(turretTypeCount, destroyedTurretTypeCount);
        }

        public void init(LoadoutData loadoutData)
        {
            clearList();
            turretTypeCount = new Dictionary<TurretData, int>();
            destroyedTurretTypeCount = new Dictionary<TurretData, int>();
            for (int i = 0; i < loadoutData.shipPresetData.turrets.Count; ++i)
            {
                if (!turretTypeCount.ContainsKey(loadoutData.shipPresetData.turrets[i].getTurretData()))
                {
                    turretTypeCount.Add(loadoutData.shipPresetData.turrets[i].getTurretData(), 1);
                }
                else
                {
                    turretTypeCount[loadoutData.shipPresetData.turrets[i].getTurretData()]++;
                }
            }

            buildList(turretTypeCount, destroyedTurretTypeCount);
        }

        public void clearList()
        {

            // listedObjects is created here when it is null, so clearList also works before any
            // list has been built.
            if (listedObjects == null)
            {
                listedObjects = new List<GameObject>();
            }

            for (int i = 0; i < listedObjects.Count; i++)
            {
                Destroy(listedObjects[i]);
            }
            listedObjects.Clear();
        }

        public void buildList(Dictionary<TurretData, int> turretTypeCount, Dictionary<TurretData, int> destroyedTurretTypeCount)
        {            
            // The whole list is hidden when it has neither intact nor destroyed turrets.
            if (turretTypeCount.Count > 0 || destroyedTurretTypeCount.Count > 0)
            {
                gameObject.SetActive(true);
                foreach (KeyValuePair<TurretData, int> pair in turretTypeCount)
                {
                    addItem(template, pair.Key, pair.Value);
                }
            }
            else
            {
                gameObject.SetActive(false);
            }

            if (destroyedTemplate != null)
            {
                foreach (KeyValuePair<TurretData, int> pair in destroyedTurretTypeCount)
                {
                    addItem(destroyedTemplate, pair.Key, pair.Value);
                }
            }
        }

        private void addItem(GameObject template, TurretData td, int amount)
        {
            AttributeListItem ali = UIController.createFromTemplate(template, true, true).GetComponent<AttributeListItem>();

            // The icon comes from the weapon data named by the turret's weaponIntName, not from
            // the turret data itself.
            ali.icon.sprite = GameDataGlobal.find<WeaponData>(td.weaponIntName).largeIcon;
            // A count of 1 shows the name alone, and a count of 3 shows "Name x3".
            if (amount == 1)
            {
                ali.label.text = Localize.GetText(td.getTranslationKey("displayName"), td.displayName);
            }
            else
            {
                ali.label.text = Localize.GetText(td.getTranslationKey("displayName"), td.displayName) + " x" + amount;
            }

            listedObjects.Add(ali.gameObject);
        }
    }
}
