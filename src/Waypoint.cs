/*
 * Serializable navigation target holding a position, a rotation and approach settings. The
 * position can be pinned to a moving object as a local offset, and the rotation can follow another
 * object, so getPosition and getRotation return live values. The two speed methods extrapolate
 * along movementRateVector to predict where the target will be.
 */
using UnityEngine;

[System.Serializable]
public class Waypoint
{

    public float speedLimit = 1f;
    public bool isObstacle = false;
    public float speedLimitDistance = 100f;
    public float approachDistance = 100f;
    public bool dock = false;
    public float approachAngle = 360f;
    public float outsideApproachAngleSpeedLimit = 1f;
    public GameObject toAvoid = null;
    public float minimumSpeed = 0f;
    public bool disableAvoidance = false;
    [SerializeField]
    private Vector3 position = Vector3.zero;
    public Vector3 movementRateVector = Vector3.zero;
    public bool matchRotation = false;
    public float matchRotationDistance = 2000;
    [SerializeField]
    private Quaternion rotation = Quaternion.identity;

    private Vector3 offsetStickAmount = Vector3.zero;
    private GameObject offsetStickTo = null;
    private GameObject copyRotationFrom = null;
    public bool snapPosition = false;
    public bool snapRotation = false;


    /// <summary>
    /// Assumes the traveller needs distance divided by speed seconds to arrive. Distance 1000,
    /// speed 100 and a rate of (5,0,0) shift the point 50 units along X before the distance is
    /// measured again.
    /// </summary>
    public float distanceWithSpeedFactor(Vector3 otherPosition, float speed)
    {
        float originalDistance = Vector3.Distance(otherPosition, getPosition());
        Vector3 predictedPosition = getPosition() + (this.movementRateVector * (originalDistance / speed));

        return Vector3.Distance(otherPosition, predictedPosition);

    }

    public Vector3 positionFactoringSpeed(float distance, float speed)
    {
        // Zero or negative distance or speed returns the current position without extrapolation,
        // which avoids dividing by zero.
        if(distance>0f && speed>0f)
        {
            return getPosition() + (this.movementRateVector * (distance / speed));
        }
        else
        {
            return getPosition();
        }
    }

    /// <summary>
    /// Captures the stored position in the target's local space, so call setPosition first. While
    /// stuck, getPosition ignores later changes to the stored field.
    /// </summary>
    public void setOffsetStickTo(GameObject target)
    {
        offsetStickAmount = target.transform.InverseTransformPoint(position);
        offsetStickTo = target;
    }

    public void setPosition(Vector3 position)
    {
        // This only logs; the NaN value is still stored.
        if (float.IsNaN(position.x))
        {
            Debug.Log("NaN alert!");
        }

        this.position = position;
    }

    public Vector3 getPosition()
    {
        if(offsetStickTo != null)
        {
            return offsetStickTo.transform.TransformPoint(offsetStickAmount);
        }
        else
        {
            return position;
        }
    }

    public void setCopyRotationFrom(GameObject go)
    {
        copyRotationFrom = go;
    }

    public void setRotation(Quaternion rotation)
    {
        this.rotation = rotation;
    }

    public Quaternion getRotation()
    {
        // While a rotation source is set, the stored rotation is ignored.
        if (copyRotationFrom != null)
        {
            return copyRotationFrom.transform.rotation;
        }
        else
        {
            return rotation;
        }
    }

}
