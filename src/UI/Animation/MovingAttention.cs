/*
 * Flies a UI element toward a target element over lifeSpan seconds, moving its pivot and position
 * and resizing it to the target's sizeDelta. It then destroys itself and fires a Confirm highlight
 * effect on the target. SetDestination captures the target's values and starting distances; Update
 * advances toward them each frame.
 */
using JALNERO.Core.Events.Args;
using JALNERO.Core.Supervisor;
using UnityEngine;

namespace JALNERO.UI.Animation
{
	public class MovingAttention : MonoBehaviour
	{
		private GameObject targetGO;
		private Vector3 targetPivot;
		private Vector3 targetPosition;
		private Vector2 targetSizeDelta;

		private Vector2 startDelta;

		private float deltaChangeRate;
		private float createdAt;
		public float lifeSpan = 1f;

		private float distance;
		private float pivotDistance;

		private RectTransform rt;

		public void Awake()
		{
			createdAt = Time.time;
			rt = GetComponent<RectTransform>();
		}

		public void SetDestination(GameObject targetGO, float lifeSpan = 1f)
		{
			var rectTransform = targetGO.GetComponent<RectTransform>();
			this.targetGO = targetGO;
			targetPivot = rectTransform.pivot;
			targetPosition = rectTransform.position;
			targetSizeDelta = rectTransform.sizeDelta;

			targetSizeDelta = rectTransform.sizeDelta;
			startDelta = rt.sizeDelta;

			distance = Vector3.Distance(rt.position, targetPosition);
			pivotDistance = Vector3.Distance(targetPivot, rt.pivot);
			this.lifeSpan = lifeSpan;
		}

		public void Update()
		{
			// Speed is the captured distance divided by lifeSpan, so pivot and position arrive
			// together at lifeSpan. For example, a 400-unit distance with lifeSpan 2 moves 200
			// units per second.
			rt.pivot = Vector3.MoveTowards(rt.pivot, targetPivot, (Time.deltaTime * pivotDistance) / lifeSpan);
			rt.position = Vector3.MoveTowards(rt.position, targetPosition, (Time.deltaTime * distance) / lifeSpan);
			// Size uses the time elapsed since Awake, not since SetDestination. Mathf.Lerp clamps
			// the fraction to 1, so the size holds at the target once time runs out.
			rt.sizeDelta = new Vector2(Mathf.Lerp(startDelta.x, targetSizeDelta.x, (Time.time - createdAt) / lifeSpan), Mathf.Lerp(startDelta.y, targetSizeDelta.y, (Time.time - createdAt) / lifeSpan));
			if (Time.time > createdAt + lifeSpan)
			{
				// Destroy only takes effect after this frame's Update, so the highlight event
				// below still fires.
				Destroy(gameObject);
				if (targetGO != null)
				{
					Service<SupervisorService>.GetInstance().events.FireUIEffect(targetGO, GameEventArgsHighlightElement.HighlightType.Confirm);
				}
			}
		}
	}
}
