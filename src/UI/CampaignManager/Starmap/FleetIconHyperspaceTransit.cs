/*
 * Places a fleet icon on the line between two hubs during a hyperspace jump and turns it to face
 * the destination. init colours the icon by faction and finds the start hub from the fleet's
 * previous location and the end hub from its current one. init must run before the first Update,
 * which reads the fleet and both hubs every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using JALNERO.Core.Starmap;
using JALNERO.UI.CampaignManager.Starmap.Hubs;

namespace JALNERO.UI.CampaignManager.Starmap
{
    public class FleetIconHyperspaceTransit : MonoBehaviour
    {
        public Image icon;
        private StarFleet starFleet;
        private Hub from;
        private Hub to;
        public StarmapUI starmap;

        Vector2 scale;

        // Update is called once per frame
        void Update()
        {
            float distanceBetweenTwoHubs = Vector2.Distance(from.starSystem.coords, to.starSystem.coords);
            float percDone = starFleet.distanceToNextNode / distanceBetweenTwoHubs;
            
            // Lerp runs from the end hub back toward the start, so 4 of 10 units left gives 0.4
            // and places the icon 60% along the route.
            transform.position = Vector3.Lerp(to.transform.position, from.transform.position, percDone);
            // Vector2.Angle is unsigned (0 to 180) from straight up; when heading right it becomes
            // 360 minus that, so the z rotation turns clockwise instead.
            float angle = Vector2.Angle(new Vector2(0, 1), to.transform.position - from.transform.position);
            if (to.starSystem.coords.x > from.starSystem.coords.x)
            {
                angle = 360-angle;
            }
            transform.eulerAngles = new Vector3(0, 0, angle);
        }

        public void init(StarFleet starFleet)
        {
            this.starFleet = starFleet;

            icon.color = starFleet.faction.mapColor;

            from = starmap.findHub(starFleet.previousLocation);
            to = starmap.findHub(starFleet.location);

			CanvasScaler canvasScaler = gameObject.GetComponentInParent<CanvasScaler>();

			if (canvasScaler != null)
			{
				this.scale = canvasScaler.transform.localScale;
			}
			else
			{
				this.scale = new Vector2(1, 1);
			}
		}
    }
}
