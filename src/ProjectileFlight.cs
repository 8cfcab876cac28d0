/*
 * Moves a projectile forward along its local Z each frame, at its weapon's flight speed plus
 * additionalMovementRate. Before each move it asks a WeaponCollisionCheck on the same object to
 * sweep ahead for hits.
 */
using JALNERO.Core.Data;
using UnityEngine;

public class ProjectileFlight : MonoBehaviour
{
    [HideInInspector]
    public float movementSpeed;
    [HideInInspector]
    public WeaponCollisionCheck weaponCollisionCheck = null;

    public float lastDistanceMoved = 0f;
    public float additionalMovementRate = 0f;
    public WeaponData weaponData;

    // Start is called before the first frame update
    void Start()
    {
        if (weaponData != null)
        {
            JALNERO.Core.Data.Ship.FlightCharacteristics flightChar = weaponData.flightCharacteristics;
            weaponCollisionCheck = this.gameObject.GetComponent<WeaponCollisionCheck>();
            movementSpeed = flightChar.movementSpeed;
        }
    }

    // Update is called once per frame
    void Update()
    {
        lastDistanceMoved = Time.deltaTime * ( movementSpeed + additionalMovementRate);
        if (weaponCollisionCheck)
        {
            // The sweep covers 10% more than the step about to be taken; a 50-unit step checks 55
            // units.
            weaponCollisionCheck.check(lastDistanceMoved * 1.1f);
        }

        this.transform.Translate(0f, 0f, lastDistanceMoved);
    }
}
