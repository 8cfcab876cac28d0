using UnityEngine;

namespace JALNERO.Core
{
    /// <summary>
    /// Shared UI colours: health and energy bar scales, module type tints, stat change tints and
    /// the colours of the tactical order lines and ship buttons.
    /// </summary>
    public static class Colors
    {
        // Tactical order lines and indicators.
        public static Color attack = new Color(0.9f, 0.2f, 0.15f, 1f);
        public static Color move = new Color(0.25f, 0.85f, 0.35f, 1f);
        public static Color moveIndicator = new Color(0.6f, 1f, 0.65f, 0.6f);
        public static Color commandOutline = new Color(0f, 0f, 0f, 0.5f);
        public static Color pulse = new Color(1f, 1f, 1f, 0.9f);
        public static Color verticalPiePlateIndicator = new Color(0.7f, 0.7f, 0.7f, 0.5f);

        // Ship list buttons.
        public static Color shipButton = new Color(1f, 1f, 1f, 1f);
        public static Color shipButtonOn = new Color(0.55f, 0.85f, 1f, 1f);

        private static Color barFull = new Color(0.2f, 0.85f, 0.25f, 1f);
        private static Color barHalf = new Color(0.95f, 0.8f, 0.15f, 1f);
        private static Color barEmpty = new Color(0.9f, 0.15f, 0.1f, 1f);
        private static Color energyEmpty = new Color(0.1f, 0.2f, 0.5f, 1f);
        private static Color energyFull = new Color(0.3f, 0.8f, 1f, 1f);

        private static Color decrease = new Color(0.95f, 0.3f, 0.25f, 1f);
        private static Color increase = new Color(0.35f, 0.9f, 0.4f, 1f);
        private static Color unchanged = new Color(1f, 1f, 1f, 1f);

        /// <summary>
        /// Colour of a bar filled to the given fraction. Hull bars run red (empty) through yellow
        /// (half) to green (full); energy bars run dark blue to cyan. Values outside 0..1 are
        /// clamped.
        /// </summary>
        public static Color getBarColor(float fraction, Bars bar)
        {
            float f = Mathf.Clamp01(fraction);
            switch (bar)
            {
                case Bars.Energy:
                    return Color.Lerp(energyEmpty, energyFull, f);
                case Bars.Hull:
                default:
                    if (f >= 0.5f)
                    {
                        return Color.Lerp(barHalf, barFull, (f - 0.5f) * 2f);
                    }
                    return Color.Lerp(barEmpty, barHalf, f * 2f);
            }
        }

        public static Color getModuleColour(PortModuleTypes type)
        {
            switch (type)
            {
                case PortModuleTypes.Combat:
                    return new Color(0.9f, 0.3f, 0.25f, 1f);
                case PortModuleTypes.Support:
                    return new Color(0.3f, 0.85f, 0.4f, 1f);
                case PortModuleTypes.Industrial:
                    return new Color(0.95f, 0.65f, 0.2f, 1f);
                case PortModuleTypes.Shipyard:
                    return new Color(0.3f, 0.6f, 1f, 1f);
                case PortModuleTypes.Technology:
                    return new Color(0.7f, 0.4f, 0.95f, 1f);
                case PortModuleTypes.None:
                default:
                    return new Color(0.6f, 0.6f, 0.6f, 1f);
            }
        }

        /// <summary>
        /// Tint of a stat value that falls with the change being previewed.
        /// </summary>
        public static Color getDecreaseColor()
        {
            return decrease;
        }

        /// <summary>
        /// Tint of a stat value that rises with the change being previewed.
        /// </summary>
        public static Color getIncreaseColor()
        {
            return increase;
        }

        public static Color getUnchangedColor()
        {
            return unchanged;
        }
    }
}
