using JALNERO.Core;

namespace JALNERO.Constants
{
    /// <summary>
    /// Named weight-class limits. WeightClass runs heaviest first (Station = 0), so a heavier class
    /// has the smaller value.
    /// </summary>
    public static class WeightClasses
    {
        /// <summary>Mother ships (carriers) and heavier.</summary>
        public const WeightClass MOTHER_WEIGHT = WeightClass.Carrier;

        /// <summary>The smallest capital ship class.</summary>
        public const WeightClass SmallCapital = WeightClass.Frigate;
    }
}
