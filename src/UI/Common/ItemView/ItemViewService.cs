/*
 * Holds the shared preview camera and the one item it shows. getCamera finds and configures the
 * camera on first use, and setItem swaps in a new item prepared for display. enable and disable
 * toggle the camera, and disable also destroys the item.
 */
namespace JALNERO.UI.Common.ItemView {
	using JALNERO.Core;
	using DF.Service;
	using UnityEngine;

	class ItemViewService : Service<ItemViewService> {

		Camera guiItemCamera;
		GameObject guiItemObject;
		public float distance = 0f;
		public Vector3 lookAt = Vector3.zero;
		public Camera getCamera() {
			// Configured once: the camera renders only the MenuItem layer and stays inactive until
			// enable is called.
			if (guiItemCamera == null) {
				guiItemCamera = GameObject.Find("GUI Camera").GetComponent<Camera>();
				guiItemCamera.cullingMask = 1 << LayerMask.NameToLayer("MenuItem");
				guiItemCamera.transform.position = new Vector3(0, 0, -40);
				guiItemCamera.clearFlags = CameraClearFlags.SolidColor;
				guiItemCamera.depth = 1f;
				guiItemCamera.gameObject.SetActive(false);
			}
			return guiItemCamera;
		}

		public GameObject getItem() {
			return guiItemObject;
		}

		public void setItem(GameObject go) {
			clearItem();
			guiItemObject = go;
			if (go != null) {
				

				guiItemObject.layer = LayerMask.NameToLayer("MenuItem");
				// Every child, including inactive ones, moves to MenuItem so the preview camera's
				// culling mask picks up the whole model. Rigidbodies and audio sources are removed
				// so the preview copy is neither simulated nor audible.
				Transform[] transforms = guiItemObject.GetComponentsInChildren<Transform>(true);
				foreach (Transform t in transforms) {
					t.gameObject.layer = LayerMask.NameToLayer("MenuItem");
				}
				Rigidbody[] rigidbodies = guiItemObject.GetComponentsInChildren<Rigidbody>(true);
				foreach (Rigidbody r in rigidbodies) {
					GameObject.Destroy(r);
				}
				AudioSource[] audioSources = guiItemObject.GetComponentsInChildren<AudioSource>(true);
				foreach (AudioSource a in audioSources) {
					GameObject.Destroy(a);
				}
			}
		}

		public void enable() {
			// Does nothing until getCamera has run once.
			if (guiItemCamera != null) {
				guiItemCamera.gameObject.SetActive(true);
			}
		}

		public void disable() {
			if (guiItemCamera != null) {
				guiItemCamera.gameObject.SetActive(false);
				clearItem();
			}
		}

		public void clearItem() {
			// Unity's Destroy is deferred to the end of the frame, so the old object still exists
			// during the rest of this frame.
			if (guiItemObject != null) {
				GameObject.Destroy(guiItemObject);
			}
		}
	}
}
