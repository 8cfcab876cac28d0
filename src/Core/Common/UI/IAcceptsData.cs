namespace JALNERO.Core.Common.UI
{
    /// <summary>
    /// A UI element that is filled from one data object, e.g. the content of an advanced tooltip.
    /// Implementations check the runtime type of data.
    /// </summary>
    public interface IAcceptsData
    {
        void init(object data);
    }
}
