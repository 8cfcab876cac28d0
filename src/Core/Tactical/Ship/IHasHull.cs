/*
 * Contract for objects that expose their Hull object.
 */
namespace JALNERO.Core.Tactical.Ship
{
    public interface IHasHull
    {
        Hull getHullObject();
    }
}
