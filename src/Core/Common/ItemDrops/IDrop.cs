/*
 * Contract exposing one method that returns the IAward this drop carries.
 */
using JALNERO.Core.Common.DropAwards;

namespace JALNERO.Core.Common.ItemDrops
{
    public interface IDrop
    {
        IAward getAward();
    }
}
