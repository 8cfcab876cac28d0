/*
 * Draws a jagged, lightning-like line once, in Start, from startPos to endPos. It creates child
 * objects for the two endpoints and a LineRenderer, then places about `points` vertices per unit
 * of distance. Each middle vertex steps toward the end and gets a random offset that is largest at
 * the midpoint and zero at the ends, scaled by jaggedness. Vector3 is aliased to System.Numerics
 * here, so every Unity vector is written fully qualified.
 */
using UnityEngine;
using Vector3 = System.Numerics.Vector3;

namespace JALNERO.FX
{
    public class Lightening : MonoBehaviour
    {
        public float startWidth = 0.25f;
        public float endWidth = -0.15f;
        public float points = 10f;
        public float jaggedness = 0.1f;


        LineRenderer line;
        public UnityEngine.Vector3 startPos;
        public UnityEngine.Vector3 endPos;
        public GameObject start;
        public GameObject end;

        // Use this for initialization
        void Start() {
            start = new GameObject();
            start.transform.SetParent(this.transform);
            start.transform.position = startPos;
            end = new GameObject();
            end.transform.SetParent(this.transform);
            end.transform.position = endPos;
            // Pointing start at end aligns start's local z axis with the line, so offsets in local
            // x and y are sideways to it.
            start.transform.LookAt(this.end.transform);
            GameObject lineChild = new GameObject();
            lineChild.transform.SetParent(this.transform);

            lineChild.transform.position = UnityEngine.Vector3.zero;
            line = lineChild.AddComponent<LineRenderer>();

            float distance = UnityEngine.Vector3.Distance(startPos, endPos);

            // For example, a distance of 3 at 10 points per unit gives 30 vertices.
            int totalPoints = (int) System.Math.Ceiling(distance * points);

			line.positionCount = totalPoints;

            line.startWidth = startWidth;
            line.endWidth = endWidth;

            UnityEngine.Vector3 halfway = UnityEngine.Vector3.MoveTowards(startPos, endPos, distance / 2);
            Debug.Log(halfway);

            var lastPos = startPos;
			for (var i = 0; i < totalPoints; i = i + 1)
			{
				// The first and last vertices sit exactly on the endpoints; only the ones between
				// are jittered.
				if (i == 0)
				{
					line.SetPosition(i, startPos);
				}
				else if (i == totalPoints - 1)
				{
					line.SetPosition(i, endPos);
				}
				else
				{
					// Steps from the previous, already jittered vertex by one even segment length
					// toward the end.
					var newPos = UnityEngine.Vector3.MoveTowards(lastPos, endPos, UnityEngine.Vector3.Distance(endPos, startPos) / totalPoints);
					Debug.Log((((distance / 2 - UnityEngine.Vector3.Distance(newPos, halfway)) * jaggedness)));

					// The range is (distance/2 - distance from halfway) × jaggedness. For a
					// distance of 3 and jaggedness 0.1 that is 0.15 at the midpoint and near 0 at
					// the ends. The ideal point is the straight-line position i/totalPoints along.
					lastPos = jitter(newPos, ((distance / 2) - UnityEngine.Vector3.Distance(newPos, halfway)) * jaggedness, UnityEngine.Vector3.MoveTowards(startPos, endPos, (distance) * (i / (float)totalPoints)));
					line.SetPosition(i, lastPos);
				}
				
			}
		}

        private UnityEngine.Vector3 jitter(UnityEngine.Vector3 position, float range, UnityEngine.Vector3 idealPosition)
        {
            // Pulls the point halfway back toward its straight-line position, which limits how far
            // the line drifts.
            UnityEngine.Vector3 jitterTarget = UnityEngine.Vector3.MoveTowards(position, idealPosition, UnityEngine.Vector3.Distance(position, idealPosition) / 2);

			// Converts to start's local space so the random x and y offsets run perpendicular to
			// the line.
			position = start.transform.InverseTransformPoint(jitterTarget);


            position = new UnityEngine.Vector3(position.x + UnityEngine.Random.Range(-range, range), position.y + UnityEngine.Random.Range(-range, range), position.z);

			return start.transform.TransformPoint(position);
		}
    }
}
