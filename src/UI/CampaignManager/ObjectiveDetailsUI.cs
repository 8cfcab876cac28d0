/*
 * Lists a campaign's active objectives as items cloned from a hidden template, under the campaign
 * title. init sets the title, subscribes once to campaign condition changes and adds an item for
 * each active objective. Any condition change destroys every item and calls init again with the
 * stored campaign, so the list is rebuilt from scratch. ObjectiveDetailsItemUI holds one objective
 * and copies its text into its TextPrinter.
 */
using JALNERO.Core.Database.Localization;
using JALNERO.Core.DFScript.Campaigns;
using JALNERO.Core.Events.Args;
using JALNERO.Core.Starmap;
using JALNERO.Core.Supervisor;
using JALNERO.UI.Animation;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace JALNERO.UI.CampaignManager
{
    public class ObjectiveDetailsItemUI:MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        public ObjectiveDetailsUI objectiveDetailsUI;
        public ICampaignObjective campaignObjectiveData;

        public TextPrinter description;
        public StarSystem target;

        private void Awake()
        {
        }

        public void init(ICampaignObjective campaignObjectiveData)
        {
            this.campaignObjectiveData = campaignObjectiveData;
        }

        /// <summary>
        /// Within this file this runs once, right after init, when the item is created.
        /// </summary>
        public void updateDetails()
        {
            description.text = campaignObjectiveData.getText();
        }

        public void OnPointerEnter(PointerEventData data)
        {
        }

        public void OnPointerExit(PointerEventData data)
        {
        }

        public void OnPointerClick(PointerEventData data)
        {
        }
    }

    public class ObjectiveDetailsUI:MonoBehaviour
    {
        Dictionary<ICampaignObjective, ObjectiveDetailsItemUI> objectiveIndicators = new Dictionary<ICampaignObjective, ObjectiveDetailsItemUI>();
        Campaign campaign;

        public TextPrinter campaignTitle;

        public ObjectiveDetailsItemUI odTemplate;

        bool listenersStarted;

        private void Awake()
        {
            // Hiding the template keeps it out of the visible list; only its clones are shown.
            odTemplate.gameObject.SetActive(false);
        }

        private void startListening()
        {
            // The flag keeps repeated init calls, including the one in every rebuild, from
            // subscribing the handler more than once.
            if(!listenersStarted)
            {
                Service<SupervisorService>.GetInstance().events.CampaignConditionStateChange += stateChangeHandler;
                listenersStarted = true;

                Debug.Log("Objectives UI listening...");
            }
        }

        private void OnDestroy()
        {
            if(listenersStarted)
            {
                Service<SupervisorService>.GetInstance().events.CampaignConditionStateChange -= stateChangeHandler;
            }
        }

        public void stateChangeHandler(object sender, CampaignConditionArgs args)
        {
            Debug.Log("Objectives UI state change detected...");

            removeAllObjectives();
        }

        public void addObjective(ICampaignObjective objective)
        {
            GameObject newItemGO = UIController.createFromTemplate<GameObject>(odTemplate.gameObject);

            ObjectiveDetailsItemUI newItem = newItemGO.GetComponent<ObjectiveDetailsItemUI>();

            // Dictionary.Add throws if the objective is already listed, so init expects an empty
            // dictionary. removeAllObjectives clears it before rebuilding.
            objectiveIndicators.Add(objective, newItem);

            newItem.init(objective);
            newItem.updateDetails();
        }

        public void removeAllObjectives()
        {
            foreach (KeyValuePair<ICampaignObjective, ObjectiveDetailsItemUI> kv in objectiveIndicators)
            {
                Destroy(kv.Value.gameObject);
            }
            objectiveIndicators.Clear();

            // Rebuilding from the stored campaign picks up objectives that have just become active
            // or inactive. If campaign is null, the title becomes "No campaign" and no items are
            // added.
            init(campaign);
        }

        public void init(Campaign campaign)
        {
            startListening();

            this.campaign = campaign;
            if (this.campaign != null)
            {
                campaignTitle.text = Localize.GetText(campaign.campaignData.getTranslationKey("displayName"), campaign.campaignData.displayName);
                foreach (KeyValuePair<string, ICampaignObjective> kv in this.campaign.objectives)
                {
                         // Only objectives whose isActive is true at this moment get an item.
                         if(kv.Value.isActive())
                         {
                            addObjective(kv.Value);
                         }
                }
            }
            else
            {
                campaignTitle.text = "No campaign";
            }
        }
    }
}
