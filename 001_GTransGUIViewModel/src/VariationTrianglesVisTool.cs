namespace GTransGUI.ViewModel
{
    using Mapsui.Geometries;
    using Mapsui.Layers;
    using Mapsui.Providers;
    using Mapsui.Rendering;
    using Mapsui.Rendering.Skia;
    using Mapsui.Rendering.Skia.SkiaStyles;
    using Mapsui.Styles;
    using SkiaSharp;
    using System;
    using System.Collections.Generic;

    public class VariationTrianglesVisTool : VisualizationTool
    {
        VariationTriangleStyleRenderer _renderer;
        private VariationTriangle[] _variationTriangles;
        private MemoryLayer _layer;

        /// <summary>
        /// Creates a new instance of <see cref="VariationTrianglesVisTool"/>.
        /// </summary>
        public VariationTrianglesVisTool()
        {
            Name = "VariationTriangles";
            DisplayName = Properties.ResourceKeys.VariationTriangles;
            // Starts with no data and disabled; SetVariationTriangles fills it and IsEnabled
            // switches it on.
            _layer = new MemoryLayer { Name = "VariationLayer", DataSource = null, Style = null, Enabled = false };
            IsEnabled = false;
            _renderer = new VariationTriangleStyleRenderer();
        }

        /// <summary>
        /// Gets a special <see cref="ISkiaStyleRenderer"/> that can load <see cref="VariationTriangleStyle"/>.
        /// </summary>
        public override ISkiaStyleRenderer Renderer => _renderer;


        /// <summary>
        /// Gets the type <see cref="VariationTriangleStyle"/> for the style that is used 
        /// when adding features with geometry to a map.
        /// </summary>
        public override Type StyleType => typeof(VariationTriangleStyle);


        /// <summary>
        /// Gets the <see cref="ILayer"/> for the memory layer.
        /// </summary>
        public override ILayer Layer => _layer;


        /// <summary>
        /// Takes a <see cref="VariationTriangle"/> array that contains all variation triangles
        /// for the current user input. Then it creates the features for it and registers them in the <see cref="MemoryLayer"/>.
        /// </summary>
        /// <param name="variationTriangles"></param>
        public void SetVariationTriangles(VariationTriangle[] variationTriangles)
        {
            // Create feature for each variation triangle
            this._variationTriangles = variationTriangles;
            List<IFeature> features = new List<IFeature>();
            // A null array throws here. An empty array clears the layer.
            foreach (var variationTriangle in variationTriangles)
            {
                //Features combine geometry and geographic data and style
                features.Add(new Feature
                {
                    Geometry = variationTriangle.Polygon,
                    Styles = { variationTriangle.Style }
                });
            }
            ;
            // Add geometry/geographic data to layer and refresh.
            MemoryProvider memoryProvider = new MemoryProvider(features);
            // Replaces the previous provider completely, so earlier triangles vanish rather than
            // accumulate.
            _layer.DataSource = memoryProvider;
            // Without this notice the map keeps drawing the cached features.
            _layer.DataHasChanged();
        }

        /// <summary>
        /// <see cref="VariationTrianglesVisTool"/> specific renderer class
        /// to be able to color each coordinate differently, while drawing/coloring the entire
        /// polygon instead of using one color for all coordinates.
        /// </summary>
        public class VariationTriangleStyleRenderer : ISkiaStyleRenderer
        {
            /// <summary>
            /// Draws triangle on the passed canvas with the defined viewport and style.
            /// </summary>
            /// <param name="canvas">The canvas for the device context.</param>
            /// <param name="viewport">The current view for the map.</param>
            /// <param name="layer">The memory layer, which is passed in from existing renderer.</param>
            /// <param name="feature">The current feature, which never changes.</param>
            /// <param name="style">The style, which is used for the rendering.</param>
            /// <param name="symbolCache">A cache of the current symbols, which is necessary for some renderers.</param>
            /// <returns>False, if the input can not be rendered or the layer is disabled; otherwise true.</returns>
            public bool Draw(SKCanvas canvas, IReadOnlyViewport viewport, ILayer layer, IFeature feature, IStyle style, ISymbolCache symbolCache)
            {
                //Check for correct geometry and style. Stop rendering on wrong input.
                if (!(feature.Geometry is Polygon) || style is not VariationTriangleStyle variationStyle)
                {
                    // Returning false lets other renderers or the default drawing handle features
                    // that are not variation triangles.
                    return false;
                }

                //Check if layer is enabled. If not enabled (should be by default), do not render anything.
                if (!layer.Enabled)
                {
                    return false;
                }

                VariationTriangle residualEvaluationTriangle = variationStyle.VariationTriangle;
                VariationCoordinate resultCoordinate1 = residualEvaluationTriangle.Vertex1;
                VariationCoordinate resultCoordinate2 = residualEvaluationTriangle.Vertex2;
                VariationCoordinate resultCoordinate3 = residualEvaluationTriangle.Vertex3;

                // Get the points of the result coordinates from passed viewport and transform it to screen points.
                Mapsui.Geometries.Point point1 = viewport.WorldToScreen(new Mapsui.Geometries.Point(resultCoordinate1.Y, resultCoordinate1.X));
                Mapsui.Geometries.Point point2 = viewport.WorldToScreen(new Mapsui.Geometries.Point(resultCoordinate2.Y, resultCoordinate2.X));
                Mapsui.Geometries.Point point3 = viewport.WorldToScreen(new Mapsui.Geometries.Point(resultCoordinate3.Y, resultCoordinate3.X));

                // To draw the vertices on SKCanvas they have to be in SKPoint format instead of Point
                SKPoint[] vertices = new SKPoint[] { new SKPoint((float)point1.X, (float)point1.Y),
                                                        new SKPoint((float)point2.X, (float)point2.Y),
                                                        new SKPoint((float)point3.X, (float)point3.Y) };

                // Specified color for each vertex coordinate to create color blend for the polygon inside the vertices
                SKColor[] colors = new SKColor[] { resultCoordinate1.Color, resultCoordinate2.Color, resultCoordinate3.Color };


                // The color blend election also defines the blend mode. The setting (9) is good for all kind of different
                // coordinate color colors, that need to be blend.
                SKPaint skPaint = new SKPaint
                {
                    IsAntialias = true,
                    BlendMode = SKBlendMode.SrcATop,
                };

                canvas.DrawVertices(SKVertexMode.Triangles, vertices, colors, skPaint);

                return true;
            }

        }
    }
}
