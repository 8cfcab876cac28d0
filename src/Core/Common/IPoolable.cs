/*
 * Contract with two calls, poolActivate and poolDestroy, for objects kept in a pool.
 */
namespace JALNERO.Core.Common
{
    public interface IPoolable
    {
        void poolActivate();

        void poolDestroy();
    }
}
