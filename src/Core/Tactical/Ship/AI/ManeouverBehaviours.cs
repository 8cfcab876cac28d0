/*
 * Manoeuvre behaviours for ship AI, with Unset as the last member.
 */
namespace JALNERO.Core.Tactical.Ship.AI
{
    public enum ManeouverBehaviours
    {
        Maneouver,
        HoldStation,
        HoldStationAndRotate,
        Unset
    }
}
