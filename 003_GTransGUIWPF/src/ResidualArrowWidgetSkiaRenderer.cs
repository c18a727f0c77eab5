/*
 * Skia widget renderer that draws a ResidualArrowWidget through EstimationMapHandler's residual
 * arrow drawing, using the widget's EstimationInfo; any other widget type is skipped.
 */
using GTransGUI.ViewModel;
using Mapsui;
using Mapsui.Rendering.Skia.SkiaWidgets;
using Mapsui.Widgets;
using SkiaSharp;

namespace GTransGUI.WPF
{
    public class ResidualArrowWidgetSkiaRenderer : ISkiaWidgetRenderer
    {
        public void Draw(SKCanvas canvas, IReadOnlyViewport viewport, IWidget widget, float layerOpacity)
        {
            var residualWidget = widget as ResidualArrowWidget;
            if (residualWidget == null) { return; }

            EstimationMapHandler.DrawResdiualArrowWidget(canvas, viewport, residualWidget.EstimationInfo, 1f);
        }
    }
}
