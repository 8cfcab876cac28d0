/*
 * Weapon behaviours: fire at will or hold fire.
 */
namespace JALNERO.Core.Tactical.Ship.AI
{
    public enum WeaponBehaviours
    {
        FireAtWill,
        HoldFire
    }
}
