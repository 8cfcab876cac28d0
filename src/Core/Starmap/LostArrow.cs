/*
 * Shows an arrow on the star map UI pointing toward the average position of the local player's
 * hubs whenever none of them is in view. Awake builds the hub list and center and subscribes to
 * turn completion, which rebuilds both each turn. OnScroll reads them to show, hide and rotate the
 * arrow, and OnDestroy removes the subscription.
 */
using System.Collections.Generic;
using System.Linq;
using JALNERO.Core.Events.Args;
using JALNERO.Core.Supervisor;
using JALNERO.UI.CampaignManager.Starmap;
using JALNERO.UI.CampaignManager.Starmap.Hubs;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utility;

namespace JALNERO.Core.Starmap
{
    public class LostArrow : MonoBehaviour
    {
        private Vector2 playerCenter = Vector2.zero;

        private List<Hub> playerHubs = new List<Hub>();
        public RectTransform playerArrow;

        private bool hubsOnScreen = true;
        public StarmapUI starmapUI;
        private Ticker updateTick;
        private List<StarSystem> playerSystems;

        public void Awake()
        {
            // Must exist before OnScroll below calls tick() on it; the visibility scan only reruns
            // when tick() returns true, otherwise the last hubsOnScreen result is reused.
            updateTick = new Ticker(0.5f);
            UpdatePlayerHubsList();
            FindPlayerCenter();
            OnScroll();
            Service<SupervisorService>.GetInstance().events.TurnProcessingComplete += turnIncrementHandler;
        }

        public void OnDestroy()
        {
            Service<SupervisorService>.GetInstance().events.TurnProcessingComplete -= turnIncrementHandler;
        }

        private void turnIncrementHandler(object sender, GameEventArgs e)
        {
            UpdatePlayerHubsList();
            FindPlayerCenter();
        }

        public void OnScroll()
        {
            if (updateTick.tick())
            {
                // Becomes true once any hub is in view, and later hubs are then no longer queried;
                // with no hubs it stays false and the arrow is shown.
                hubsOnScreen = false;
                for (var i = 0; i < playerHubs.Count; i++)
                    if (!hubsOnScreen)
                        hubsOnScreen = starmapUI.IsInView(playerHubs[i]);
            }

            if (hubsOnScreen)
            {
                if (playerArrow.gameObject.activeSelf) playerArrow.gameObject.SetActive(false);
            }
            else
            {
                if (!playerArrow.gameObject.activeSelf) playerArrow.gameObject.SetActive(true);

                var center = starmapUI.GetLocalCenterOfView();
                var dir = playerCenter - center;
                // Vector2.Angle gives 0 to 180 with no side, so directions to the right are
                // mirrored to 360 minus the angle; e.g. dir (1, 0) gives 90, which becomes 270 and
                // turns the arrow's up axis to point right.
                var angle = Vector2.Angle(new Vector2(0, 1), dir);
                if (dir.x > 0)
                    angle = 360 - angle;
                playerArrow.transform.eulerAngles = new Vector3(0, 0, angle);
            }
        }

        public void FindPlayerCenter()
        {
            // With no hubs the previous center is kept, which is Vector2.zero before any hub was
            // found.
            if (playerHubs.Count > 0)
                playerCenter = VectorAverage.get(playerHubs
                    .Select(x => x.transform.localPosition).ToList());
        }

        public void UpdatePlayerHubsList()
        {
            playerSystems = starmapUI.starMapObject.starSystems.Where(x => x.GetOwners()
                .Contains(starmapUI.starMapObject.state.factionStates.localPlayerFaction)).ToList();
            playerHubs.Clear();
            // FindPlayerCenter reads this list, so it must run after this method, as both Awake
            // and the turn handler do.
            for (var i = 0; i < playerSystems.Count; i++) playerHubs.Add(starmapUI.findHub(playerSystems[i]));
        }
    }
}
