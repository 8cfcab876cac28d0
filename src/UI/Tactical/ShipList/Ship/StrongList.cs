/*
 * Lists the weight classes a ship's turrets are strong against. It averages each turret's
 * per-class modifiers over all turrets and makes a row from the template for each class that
 * getModifierList returns at strongThreshold; if none are returned, the whole list is hidden. Both
 * public init overloads first clear the old rows, then collect TurretData, either from the stock's
 * attached turrets or from the loadout preset's turrets, and pass it to the shared private init.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JALNERO.Core.Data;
using JALNERO.Core;
using JALNERO.Core.Database;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.GameState.Loadouts;
using UnityEngine.UI;
using JALNERO.Core.GameState.Stock;
using TMPro;

namespace JALNERO.UI.Tactical.ShipList.Ship
{
    public class StrongList : MonoBehaviour
    {
        public GameObject template;
        public List<GameObject> listedObjects;

        private void OnEnable()
        {
            // The template only serves as the source for cloned rows, so it is kept hidden.
            template.gameObject.SetActive(false);
        }

        private void initCommon()
        {
            // Rows from an earlier init are destroyed and forgotten, so calling init again
            // rebuilds the list instead of stacking duplicate rows.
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

        public void init(ShipStock shipStock)
        {
            initCommon();
            
            //First, sum up each category of strength that the turrets rely on
            List<TurretData> turrets = shipStock.getAllAttached<TurretStock>().Values.Select(x => x.getGameData<TurretData>()).ToList();

            init(turrets);
        }

        public void init(LoadoutData loadoutData)
        {
            initCommon();

            //First, sum up each category of strength that the turrets rely on
            List<TurretData> turrets = loadoutData.shipPresetData.turrets.Select(x => x.getTurretData()).ToList();

            init(turrets);
        }

        /// <summary>
        /// The cutoff handed to getModifierList when the averaged results are picked; the
        /// per-turret lists are fetched with 0.
        /// </summary>
        private float strongThreshold = 1.24f;

        private void init(List<TurretData> turrets)
        {
            IconService ics = Service<IconService>.GetInstance();

            //Collect list of modifier lists
            Dictionary<TurretData, Dictionary<WeightClass, float>> modifierList = new Dictionary<TurretData, Dictionary<WeightClass, float>>();
            // Keyed by distinct TurretData, so a turret type fitted several times is looked up
            // once and weighted by its count below.
            for (int t = 0; t < turrets.Count; t++)
            {
                if (!modifierList.ContainsKey(turrets[t]))
                {
                    modifierList.Add(turrets[t], turrets[t].modifier.getModifierList(0));
                }
            }
            //Sum up modifier lists
            Modifier baseModifierList = new Modifier();
            // Every weight class starts at 0, so classes no turret mentions still average to 0.
            foreach (WeightClass wClass in Enum.GetValues(typeof(WeightClass)))
            {
                baseModifierList.setModifier(wClass, 0);
            }
            foreach (KeyValuePair<TurretData, Dictionary<WeightClass, float>> modList in modifierList)
            {
                // Each turret type counts once per fitting. Example: turrets [A, A, B] with class
                // values A 1.5 and B 0.9 sum to 3.9, which the loop below divides by 3 to get 1.3.
                int runs = turrets.Count((x) => x == modList.Key);
                foreach (KeyValuePair<WeightClass, float> mod in modList.Value)
                {
                    float current = baseModifierList.getModifier(mod.Key);
                    baseModifierList.setModifier(mod.Key, current + (mod.Value * runs));
                }
            }
            foreach (WeightClass wClass in Enum.GetValues(typeof(WeightClass)))
            {
                float current = baseModifierList.getModifier(wClass);
                // With no turrets, the division is skipped and every class stays 0.
                if (turrets.Count > 0)
                {
                    current /= turrets.Count;
                }
                baseModifierList.setModifier(wClass, current);
            }

            //Get results
            Dictionary<WeightClass, float> results = baseModifierList.getModifierList(strongThreshold);

            //Init list
            if (results.Count > 0)
            {
                this.gameObject.SetActive(true);
                foreach(KeyValuePair<WeightClass, float> s in results)
                {
                    WeightClassData wc = WeightClassData.getFromEnum(s.Key);
                    // Each row is cloned from the template and given the class icon and its
                    // localized display name.
                    AttributeListItem newRow = UIController.createFromTemplate(template).GetComponent<AttributeListItem>();
                    newRow.icon.sprite = ics.getWeightClassIcon(s.Key);
                    newRow.label.text = Localize.GetText(wc.getTranslationKey("displayName"), wc.displayName);
                    listedObjects.Add(newRow.gameObject);
                }
            }
            else
            {
                this.gameObject.SetActive(false);
            }
        }
    }
}
