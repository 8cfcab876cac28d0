using UnityEngine;

namespace JALNERO.Core.Tactical.Ship
{
    /// <summary>
    /// Contract to turn highlighting on in one colour, or pulsing between two colours at a rate, to
    /// turn it off, and to query it.
    /// </summary>
    public interface IHighlightable
    {
        void highlightOn(Color c);

        void highlightOnPulse(Color c, Color c2, float rate);

        void highlightOff();

        bool isHighlighted();
    }
}
