/*
 * Contract for controlling one ship weapon. It checks whether a potential target is available,
 * hittable, or allowed, optionally for a specific part. It exposes its game object, owner, turret
 * and weapon data, gunner, and upgrade level. A target is set as a game object or an
 * OperationsControl, each with a target point, and can be read back or cleared.
 */
using JALNERO.Core.Data;
using UnityEngine;

namespace JALNERO.Core.Tactical.Ship
{
    public interface IShipWeaponController
    {
        bool isAvailableToTarget(OperationsControl potentialTarget);

        bool targetHittable(GameObject potentialTargetPoint);

        bool targetAllowed(OperationsControl potentialTarget, ITargettablePart targettedPart = null);

        bool isUsingOrderTarget();

        GameObject getGameObject();

        OperationsControl getOps();

        TurretData getTurretData();

        WeaponData getWeaponData();

        void setTarget(GameObject gameObject, GameObject targetPoint);
        
        void setTarget(OperationsControl ops, GameObject targetPoint);

        GameObject getTarget();

        GameObject getTargetPoint();

        OperationsControl getTargetOps();

        int getUpgradeLevel();

        float getReloadTime();

        float getFireRate();
        
        Vector3 getWeaponTargetPosition();

        bool isOn();

        Gunner getGunner();

        void setOn(bool setOn);
        
        void clearTarget();
    }
}
