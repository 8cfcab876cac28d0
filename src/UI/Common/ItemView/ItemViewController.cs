/*
 * Shows a 3D item preview inside a UI RawImage and lets the user spin it by dragging. Once per
 * frame, Update resizes the preview camera's render texture to match the image rectangle and hides
 * the image while ItemViewService holds no item. Update also applies decaying rotation momentum,
 * which OnBeginDrag and OnDrag build up from horizontal pointer motion. The camera comes from
 * ItemViewService, and this controller only positions it.
 */
namespace JALNERO.UI.Common.ItemView {
	using JALNERO.Core;
	using JALNERO.Core.Data.Ship;
	using JALNERO.Core.Supervisor;
	using DF.Service;
	using UnityEngine;
	using UnityEngine.UI;
	using UnityEngine.EventSystems;
	using System;

	public class ItemViewController : MonoBehaviour, IDragHandler, IBeginDragHandler {
		public RawImage renderedCamImage;
		public RectTransform camImageRect;
		public float rotationMomentum = 0;
		public float distance;
		public Vector3 lookAt;
		public CameraMode cameraMode;
		public Vector2 lastDragPosition;
		public int dragInProgress = 0;
		private float rotationMomentumDecayRate = 0.9f;
		public float rotationValue = 135f;
		public Canvas canvas;
		public RectTransform canvasRect;

		private void Awake() {
			Canvas[] canvasList = gameObject.GetComponentsInParent<Canvas>();
			// GetComponentsInParent lists canvases from this object upward, so the last entry is
			// the outermost canvas, whose scale is used below.
			Canvas rootCanvas = canvasList[canvasList.Length - 1];
			canvasRect = rootCanvas.GetComponent<RectTransform>();
		}
		public Vector3 getCoordinatesFromScreen(Vector3 mouseCoords) {
			Vector3 localMouseCoords = Vector2.zero;
			RectTransformUtility.ScreenPointToWorldPointInRectangle(camImageRect, mouseCoords, null, out localMouseCoords);
			// Dividing by the root canvas scale turns world units back into canvas units: with a
			// canvas scale of 0.5, a world x of 100 becomes 200. The input z passes through
			// unchanged.
			localMouseCoords *= 1/canvasRect.localScale.x;
			return new Vector3(localMouseCoords.x, localMouseCoords.y, mouseCoords.z);
		}



		void Update() {
			if (dragInProgress > 0) {
				dragInProgress -= 1;
			}
			ItemViewService service = ItemViewService.GetInstance();
			Camera camera = service.getCamera();
			GameObject guiItemObject = service.getItem();
			// Sizes are rounded up, so a 300.4 by 200 rect needs a 301 by 200 texture. The old
			// texture is released only after the camera and the image both point at the new one.
			if (camera.targetTexture.width != (int)Math.Ceiling(camImageRect.rect.width) ||
				camera.targetTexture.height != (int)Math.Ceiling(camImageRect.rect.height)) {
				RenderTexture oldTexture = camera.targetTexture;
				camera.targetTexture = new RenderTexture((int)Math.Ceiling(camImageRect.rect.width), (int)Math.Ceiling(camImageRect.rect.height), 24);
				renderedCamImage.texture = camera.targetTexture;

				oldTexture.Release();
			}
			if (guiItemObject == null) {
				camImageRect.gameObject.SetActive(false);
			} else {
				camImageRect.gameObject.SetActive(true);
			}
			rotationValue += rotationMomentum;
			// Momentum decays per frame, not per second. A momentum of 1 falls below the 0.01
			// cutoff after 44 frames and is then snapped to zero.
			rotationMomentum *= rotationMomentumDecayRate;
			if (Mathf.Abs(rotationMomentum) < 0.01f) {
				rotationMomentum = 0;
			}
			if (cameraMode == CameraMode.FIXED_ANGLE) {

				// The order matters: start at lookAt, yaw by rotationValue, pitch 20 degrees, then
				// back off along the camera's own forward axis. This leaves the camera aimed at
				// lookAt from distance away.
				camera.transform.position = lookAt;
				camera.transform.eulerAngles = Vector3.zero;
				camera.transform.Rotate(new Vector3(0f, rotationValue, 0f));
				camera.transform.Rotate(new Vector3(20f, 0f, 0));
				camera.transform.Translate(new Vector3(0f, 0f, -distance));
			}
		}

		public void OnBeginDrag(PointerEventData data) {
			lastDragPosition = data.position;
		}

		public void OnDrag(PointerEventData data) {
			Vector2 dragVec2 = data.position - lastDragPosition;
			lastDragPosition = data.position;
			// Only horizontal motion counts: a 40 pixel drag adds 1 degree per frame of momentum.
			rotationMomentum += dragVec2.x * 0.025f;
			dragInProgress = 5;
		}
	}
}
