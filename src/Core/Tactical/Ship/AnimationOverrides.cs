using UnityEngine;

namespace JALNERO.Core.Tactical.Ship
{
    /// <summary>
    /// Settings that apply while a ship runs under animation (cutscenes, scripted scenes): what the
    /// turrets do, whether they fire, whether the animation moves the ship and whether the engines
    /// show. OperationsControl reads them while animationOverridesActive is set.
    /// </summary>
    public class AnimationOverrides : MonoBehaviour
    {
        public enum TurretAnimationMode
        {
            ManualRotation,
            UseFollower,
            KeyFramed,
            Hold
        }

        public enum TurretFireMode
        {
            HoldFire,
            ForceFire
        }

        public TurretAnimationMode turretAnimation = TurretAnimationMode.ManualRotation;
        public TurretFireMode turretsFire = TurretFireMode.HoldFire;
        public bool animationOverrideMovement = false;
        public bool engines = false;
    }
}
