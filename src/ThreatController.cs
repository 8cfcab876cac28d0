/*
 * Shows the campaign threat level as a row of dits cloned from a hidden template. Each time the
 * Ticker fires, one dit is added or removed until the count matches the clamped level. The graph
 * width is recomputed from dit width, spacing and padding whenever maxThreat changes. Start hides
 * the whole meter unless the campaign enables a visible threat meter.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ThreatController : MonoBehaviour
{
    public RectTransform threatDit;
    public int maxThreat = 10;
    public int currentThreat = 1;
    private int oldMaxThreat = -1;

    public RectTransform threatContainer;
    public HorizontalLayoutGroup threatGraphHorizontalLayout;
    public LayoutElement threatGraphLayoutElement;

    public List<GameObject> threatDits;

    private Ticker ditUpdate;

    private JALNERO.Core.GameState.State state;

    // Start is called before the first frame update
    void Start()
    {
        threatDits = new List<GameObject>();
        ditUpdate = new Ticker(.25f); 
        
        // The template stays hidden; visible dits are clones made from it by createFromTemplate.
        threatDit.gameObject.SetActive(false);

        state = JALNERO.Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().match.state;

        this.gameObject.SetActive(state.campaignPackage.campaignData.threatMeter && !state.campaignPackage.campaignData.threatMeterHidden);
    }

    // Update is called once per frame
    void Update()
    {
        currentThreat = state.campaign.threatLevel;

        if (ditUpdate.tick(true))
        {
            if (maxThreat != oldMaxThreat)
            {
                oldMaxThreat = maxThreat;
                // For example, dit width 10, maxThreat 10, spacing 2 and padding of 4 on each side
                // give 100 + 18 + 8 = 126.
                threatGraphLayoutElement.preferredWidth = 
                    (threatDit.sizeDelta.x * maxThreat) + 
                    (threatGraphHorizontalLayout.spacing * (maxThreat - 1)) + 
                    threatGraphHorizontalLayout.padding.left + 
                    threatGraphHorizontalLayout.padding.right;
            }

            // Clamped to the range 1 to maxThreat, so at least one dit shows even at threat zero.
            if (currentThreat < 1f)
            {
                currentThreat = 1;
            }
            else if (currentThreat > maxThreat)
            {
                currentThreat = maxThreat;
            }

            // Only one dit changes per tick, so a large jump in threat fills in over several
            // ticks.
            if (threatDits.Count < currentThreat)
            {
                addDit();
            }
            else if (threatDits.Count > currentThreat)
            {
                removeDit();
            }

        }
    }

    void addDit()
    {
        threatDits.Add(JALNERO.UI.UIController.createFromTemplate(threatDit.gameObject));
    }

    void removeDit()
    {
        Destroy(threatDits[threatDits.Count - 1]);
        threatDits.RemoveAt(threatDits.Count - 1);
    }
}
