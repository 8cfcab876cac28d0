/*
 * Three static boolean flags, all starting false, that any code can read or change.
 */
namespace JALNERO.Core.Common
{
    public static class DevTools
    {
        public static bool cheatsEnable = false;
        public static bool mapReveal = false;
        public static bool aiLog = false;
    }
}
