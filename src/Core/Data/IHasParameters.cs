/*
 * Contract for objects that return their own ParameterData.
 */
namespace JALNERO.Core.Data
{
    public interface IHasParameters
    {
        ParameterData getParameterData();
    }
}
