/*
 * A Mapsui IStyle with only a visibility range, an enabled flag and an opacity, defaulting to
 * every scale, enabled, and 0.7 opacity.
 */
using Mapsui;
using Mapsui.Geometries;
using Mapsui.Rendering;
using Mapsui.Rendering.Skia;
using Mapsui.Styles;
using Color = Mapsui.Styles.Color;

namespace GTransGUI.ViewModel
{
  public class TransformMapCoordinateStyle : IStyle
  {
    public double MinVisible { get; set; }
    public double MaxVisible { get; set; } = double.MaxValue;
    public bool Enabled { get; set; } = true;
    public float Opacity { get; set; } = 0.7f;

  }
}
