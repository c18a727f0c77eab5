/*
 * Skia style renderer for TransformMapCoordinate point features on the transform map, registered
 * for TransformMapCoordinateStyle. The layer name selects what is drawn at the point: a
 * group-colored dot with a black ring, the cell id below the point, or the group name above it.
 * Symbol and text sizes come from the user settings reached through the cell's group and are
 * clamped before use.
 */
using GTransGUI.ViewModel;
using Mapsui;
using Mapsui.Layers;
using Mapsui.Providers;
using Mapsui.Rendering;
using Mapsui.Rendering.Skia.SkiaStyles;
using Mapsui.Styles;
using Mapsui.Geometries;
using SkiaSharp;
using System;

namespace GTransGUI.WPF
{
    public class TransformMapCoordinateStyleRenderer : ISkiaStyleRenderer
    {
        public bool Draw(SKCanvas canvas, IReadOnlyViewport viewport, ILayer layer, IFeature feature, IStyle style, ISymbolCache symbolCache)
        {
            var point = feature.Geometry as Point;
            // False is returned for any feature that is not a point-geometry
            // TransformMapCoordinate; true is returned for everything else, even when the layer
            // name matches no branch and nothing is drawn.
            if (point == null) { return false; }
            var tMapC = feature as TransformMapCoordinate;
            if (tMapC == null) { return false; }


            // Turns the configured symbol size, a diameter, into a radius.
            float sizeFactor = 1.0f / 2.0f;

            var center = viewport.WorldToScreen(point);

            var cell = tMapC.Cell;

            int symbolSize = cell.Group.ServiceProvider.Settings.UserSettings.MapCoordinateSize;
            // Symbol size is clamped to 2 to 25, so a setting of 40 draws as 25 and 0 draws as 2.
            if (symbolSize <= 2) symbolSize = 2;
            if (symbolSize >= 25) symbolSize = 25;

            int textSize = cell.Group.ServiceProvider.Settings.UserSettings.MapTextSize;
            // Text size is clamped to 6 to 26 in the same way.
            if (textSize <= 6) textSize = 6;
            if (textSize >= 26) textSize = 26;

            if (layer.Name == "Coordinates")
            {
                var drawColor = cell.Group.GroupColor;
                SKColor groupColor = new SKColor(drawColor.R, drawColor.G, drawColor.B);
                var paint = new SKPaint() { Color = groupColor, IsAntialias = true };
                var paint2 = new SKPaint() { Color = SKColors.Black, IsAntialias = true };
                // Moving the origin to the point lets the shapes and text below be drawn at
                // coordinates relative to it.
                canvas.Translate((float)center.X, (float)center.Y);

                canvas.DrawCircle(0, 0, symbolSize * sizeFactor, paint2);
                // Inner circle radius is one pixel smaller than the outer one, leaving a 1-pixel
                // black ring; size 10 gives radii 5 and 4.
                canvas.DrawCircle(0, 0, (symbolSize - 2) * sizeFactor, paint);

            }
            else if (layer.Name == "Ids")
            {
                const int offset = 0;

                var myText = cell.Id;
                if (!String.IsNullOrEmpty(myText))
                {
                    var text = myText;

                    canvas.Translate((float)center.X, (float)center.Y);
                    var blurFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, 2);
                    var paint = new SKPaint() { Color = SKColors.Black, FakeBoldText = true, TextSize = (float)textSize, MaskFilter = blurFilter, IsAntialias = true };

                    var rect = new SKRect();
                    paint.MeasureText(text, ref rect);

                    // Drawing at minus the measured MidX centers the text horizontally on the
                    // point, and a y of the text height puts the label below it; the blurred black
                    // pass drawn first forms a dark halo under the sharp white text.
                    canvas.DrawText(text, -rect.MidX, offset + rect.Height, paint);


                    paint.MaskFilter = null;
                    paint.Color = SKColors.White;
                    canvas.DrawText(text, -rect.MidX, offset + rect.Height, paint);
                }

            }
            else if (layer.Name == "Groups")
            {
                const int offset = 5;

                var text = cell.Group.GroupName;

                canvas.Translate((float)center.X, (float)center.Y);
                var blurFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, 2);
                var paint = new SKPaint() { Color = SKColors.Black, FakeBoldText = true, TextSize = (float)textSize, MaskFilter = blurFilter, IsAntialias = true };

                var rect = new SKRect();
                paint.MeasureText(text, ref rect);
                // Here the y is 5 minus the text height, so the group name sits above the point,
                // again over a blurred black halo, then drawn in the group color.
                canvas.DrawText(text, -rect.MidX, offset - rect.Height, paint);

                paint.MaskFilter = null;
                paint.Color = new SKColor(cell.Group.GroupColor.R, cell.Group.GroupColor.G, cell.Group.GroupColor.B);
                canvas.DrawText(text, -rect.MidX, offset - rect.Height, paint);
            }
            return true;
        }
    }
}
