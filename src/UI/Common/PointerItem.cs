/*
 * Static helpers for picking what lies under a screen point. find raycasts from a camera and
 * returns the nearest hit, and findPart walks up from a hit object to its ITargettablePart.
 */
namespace JALNERO.UI.Common {
	using JALNERO.Core;
	using JALNERO.Core.Data.Ship;
	using JALNERO.Core.Database;
	using JALNERO.Core.Events;
	using JALNERO.Core.Events.Args;
	using JALNERO.Core.Supervisor;
	using JALNERO.Core.Tactical.Ship;
	using JALNERO.Core.Tactical.Ship.Weapons;
	using DF.Service;
	using JALNERO.UI;
	using System.Linq;
	using UnityEngine;
	
	public class PointerItem {
		static Ray ray;
		static int hits;
		static RaycastHit[] m_Results = new RaycastHit[10];

		static RaycastHit hitInfo;
		static ITargettablePart targettablePart;

		public static void find(Vector3 coordinates, Camera camera, int layerMask, out GameObject hitGameObject, out float distanceOfHit) {
			// A null camera means Camera.main, and a layer mask of -1 means the ships layer.
			if (camera == null) {
				camera = Camera.main;
			}
			if (layerMask == -1) {
				layerMask = GameManager.layers.ships.value;
			}
			ray = camera.ScreenPointToRay(coordinates);
			// The shared 10-slot buffer avoids allocation, but each call overwrites it and at most
			// 10 hits are considered; trigger colliders count. RaycastNonAlloc does not sort, so
			// the nearest hit is picked by distance.
			hits = Physics.RaycastNonAlloc(ray, m_Results, 10000000f, layerMask, QueryTriggerInteraction.Collide);
			if (hits > 0) {
				hitInfo = m_Results.Take(hits).OrderBy(x => x.distance).First();
				hitGameObject = hitInfo.collider.transform.gameObject;
				distanceOfHit = hitInfo.distance;
			} else {
				hitGameObject = null;
				distanceOfHit = 0f;
			}
			
		}

		public static ITargettablePart findPart(GameObject part) {
			if (part != null) {
				targettablePart = part.GetComponentInParent<ITargettablePart>();
				return targettablePart;
			}
			return null;
		}
	}
}
