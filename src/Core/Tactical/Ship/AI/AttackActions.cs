/*
 * Attack actions for ship AI: none or attack.
 */
namespace JALNERO.Core.Tactical.Ship.AI
{
    public enum AttackActions
    {
        None,
        Attack
    }
}
