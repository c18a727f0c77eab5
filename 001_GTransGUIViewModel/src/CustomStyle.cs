/*
 * A Mapsui style with no drawing data of its own that sets visibility from 0 to double.MaxValue,
 * enabled, and 0.7 opacity.
 */
using Mapsui.Styles;

namespace GTransGUI.ViewModel
{
    public class CustomStyle : IStyle
    {
        public double MinVisible { get; set; }

        public double MaxVisible { get; set; } = double.MaxValue;

        public bool Enabled { get; set; } = true;

        public float Opacity { get; set; } = 0.7f;
    }
}
