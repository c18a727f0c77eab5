/*
 * Keeps the Mapsui layers that show an estimation's result points, residual arrows, point names
 * and residual triangles, and renders them to an image buffer for printing.
 * EstimationCompletedEvent stores the result arrays. SetAllCoordinates then wraps each result in a
 * MapCoordinate that a points layer and a names layer share, and GenerateTriangles builds triangle
 * polygons from those MapCoordinates, so it must run second. The toggle and size properties either
 * enable a layer or mark the points layer changed, so the next draw picks up the new flags. The
 * nested SkiaCustomStyleRenderer picks its drawing by layer name and scales ink by PrintMode and
 * MapToPrintScale; ShootSnapshot sets those, renders, then restores print mode and the layer flags
 * it changed.
 */
using GTransCLR;
using GTransGUI.DomainModel;
using GTransGUI.DomainModel.Services;
using MathNet.Numerics.LinearAlgebra;
using Mapsui;
using Mapsui.Layers;
using Mapsui.Providers;
using Mapsui.Rendering;
using Mapsui.Rendering.Skia;
using Mapsui.Rendering.Skia.SkiaStyles;
using Mapsui.Styles;
using Mapsui.Utilities;
using MvvmDialogs.FrameworkDialogs.OpenFile;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

using DialogMapsui = Mapsui;

namespace GTransGUI.ViewModel
{
    public class EstimationMapHandler : MapHandlerBase
    {
        private IGTServiceProvider _serviceProvider;
        private ViewModelBase _parent;
        private EstimationResultControlViewModel _resultControl;

        /// <summary>
        /// Every result from the last estimation; SetAllCoordinates gives each one a MapCoordinate,
        /// and a null array empties the points layer.
        /// </summary>
        private ResultCoordinate[] _allCoordinates;
        private ResultCoordinate[] _usedCoordinates;
        /// <summary>
        /// Triangles whose vertices are ResultCoordinates; they are placed through each vertex's
        /// MapCoordinate, so they depend on SetAllCoordinates having run on the same results.
        /// </summary>
        private ResidualTriangle[] _residualTriangles;
        /// <summary>
        /// Parallel to _allCoordinates by index, so _mapCoordinates[i] wraps _allCoordinates[i];
        /// the points and names layers each wrap this same array in their own provider.
        /// </summary>
        private MapCoordinate[] _mapCoordinates;

        EstimationInfo _info;

        /// <summary>
        /// Null without a map service, which is why GenerateTriangles reaches it through ?.
        /// </summary>
        private VariationTrianglesVisTool _variationTrianglesVisTool;
        private VisualizationTool[] _visualizationTools;
        private VisualizationTool _selectedTool;
        private bool _visToolEnabled;

        private bool _showName;
        private bool _showTriangles;
        private bool _showBroadResiduals;
        private double _arrowSize;

        Vector2<double> _minExtent;
        Vector2<double> _maxExtent;

        /// <summary>
        /// Named "Points" so that SkiaCustomStyleRenderer draws the markers and residual arrows for
        /// its features.
        /// </summary>
        private MemoryLayer _mapCoordinatesLayer;
        /// <summary>
        /// Its name is not one of the names SkiaCustomStyleRenderer handles, so its features draw
        /// through their VectorStyle.
        /// </summary>
        private MemoryLayer _triangleLayer;
        /// <summary>
        /// Named "Names" so SkiaCustomStyleRenderer draws labels for it.
        /// </summary>
        private MemoryLayer _nameLayer;

        // This is set dependinng on whether the service has a map
        // or not... if no map then just the fromSystem (which in our case is the
        // 'to' system.. and is the only 'system' we operate in)
        private bool _usingFromSystem;
        /// <summary>
        /// True only when SetNewCoordinateSystems fell back to the 'to' system and that system gave
        /// a map service; SetAllCoordinates then places points by ToCoordinate instead of
        /// FromCoordinate.
        /// </summary>
        private bool _usingToSystem;

        /// <summary>
        /// Layer toggles are set before any layer exists, so their setters only store the flags;
        /// the layers built later take their Enabled from them. The arrow widget and the vis tools
        /// exist only when a map service is present.
        /// </summary>
        public EstimationMapHandler(IGTServiceProvider serviceProvider, ViewModelBase parent, CoordinateSystem fromSystem, EstimationInfo info, EstimationResultControlViewModel resultControl) : base(serviceProvider, fromSystem)
        {
            _serviceProvider = serviceProvider;
            _resultControl = resultControl;
            _parent = parent;
            _info = info;
            ShowName = true;
            ShowTriangles = true;
            ShowBroadResiduals = true;
            // _printMode already starts false, so this setter does nothing here; DisablePrintMode
            // would need _triangleLineStyle, which is only created on the next line.
            PrintMode = false;
            // A single style instance shared by every triangle feature, so the PrintMode swap of
            // its Outline changes the pen of all triangles at once.
            _triangleLineStyle = new VectorStyle
            {
                Fill = null,
                Outline = new Pen(Color.Red, 2),
                Opacity = 1
            };
            if (_serviceProvider.HasMapService)
            {
                BackgroundMapTransparency = 1.0;
                // Passed on to _info.ArrowScale; the arrow drawing divides it by 100, so 100 is a
                // factor of 1.0.
                ArrowSize = 100;

                _residualArrowWidget = new ResidualArrowWidget(_info, this);

                _variationTrianglesVisTool = new VariationTrianglesVisTool();
                // this is a list of visualizations that is selectable.. with just one
                // a combo box is not needed but preparing the interface if aditional
                // visualizations are needed
                _visualizationTools = new VisualizationTool[] { _variationTrianglesVisTool };
                SelectedVisTool = _visualizationTools.First();
                // _visToolEnabled already starts false, so no change event fires and
                // SelectedVisTool.IsEnabled is not touched here.
                VisToolEnabled = false;
            }
        }

        public System.Drawing.Image GetImage()
        {
            return null;
        }

        /// <summary>
        /// Marks whichever of the three layers already exist as changed; layers not yet built are
        /// skipped.
        /// </summary>
        public override void RefreshMapLayers()
        {
            if (_mapCoordinatesLayer != null)
                _mapCoordinatesLayer.DataHasChanged();
            if (_triangleLayer != null)
                _triangleLayer.DataHasChanged();
            if (_nameLayer != null)
                _nameLayer.DataHasChanged();
        }

        private ResidualArrowWidget _residualArrowWidget;
        public ResidualArrowWidget ResidualArrowWidget
        {
            get
            {
                return _residualArrowWidget;
            }
        }

        private bool _printMode;

        private VectorStyle _triangleLineStyle;
        private float _mapToPrintScale;

        public delegate void SelectResultCoordinatesDelegate(ResultCoordinate[] coordinates);
        private SelectResultCoordinatesDelegate _selectResultCoordinatesDelegate;

        /// <summary>
        /// Holds one receiver only; a second call replaces the first.
        /// </summary>
        public void SetSelectResultCoordinatesDelegate(SelectResultCoordinatesDelegate function)
        {
            _selectResultCoordinatesDelegate = function;
        }

        public void SelectResultCoordinates(ResultCoordinate[] coords)
        {
            // With no receiver registered the selection is dropped.
            if (_selectResultCoordinatesDelegate != null)
                _selectResultCoordinatesDelegate(coords);
        }

        public VisualizationTool[] VisualizationTools
        {
            get
            {
                return _visualizationTools;
            }
        }

        public VisualizationTool SelectedVisTool
        {
            get;
            set;
        }

        public bool VisToolEnabled
        {
            get { return _visToolEnabled; }
            set
            {
                if (_visToolEnabled != value)
                {
                    _visToolEnabled = value;
                    // Needs SelectedVisTool, which is only assigned when a map service is present.
                    SelectedVisTool.IsEnabled = value;
                    OnPropertyChanged("VisToolEnabled");
                }
            }
        }

        public bool ShowName
        {
            get { return _showName; }
            set
            {
                if (_showName != value)
                {
                    _showName = value;
                    if (_nameLayer != null)
                        _nameLayer.Enabled = _showName;
                    OnPropertyChanged("ShowName");
                }
            }
        }

        public bool ShowTriangles
        {
            get { return _showTriangles; }
            set
            {
                if (_showTriangles != value)
                {
                    _showTriangles = value;
                    if (_triangleLayer != null)
                        _triangleLayer.Enabled = _showTriangles;
                    OnPropertyChanged("ShowTriangles");
                }
            }
        }

        /// <summary>
        /// Has no layer of its own: DrawMapCoordinate reads it to choose arrow stroke widths, so
        /// the setter only marks the points layer as changed.
        /// </summary>
        public bool ShowBroadResiduals
        {
            get { return _showBroadResiduals; }
            set
            {
                if (_showBroadResiduals != value)
                {
                    _showBroadResiduals = value;
                    if (_mapCoordinatesLayer != null)
                        _mapCoordinatesLayer.DataHasChanged();
                    OnPropertyChanged("ShowBroadResiduals");
                }
            }
        }



        /// <summary>
        /// Rebuilds one MapCoordinate per result, gives both the points layer and the names layer
        /// fresh providers over them, and then fits the extent to the new array.
        /// </summary>
        private void SetAllCoordinates()
        {
            bool hasMapService = HasMapService;
            // On null the points layer is cleared, if it has been created yet.
            if (_allCoordinates == null)
            {
                if (_mapCoordinatesLayer != null)
                {
                    _mapCoordinatesLayer.DataSource = null;
                    _mapCoordinatesLayer.DataHasChanged();
                }
                return;
            }
            _mapCoordinates = new MapCoordinate[_allCoordinates.Length];
            int i = 0;
            foreach (ResultCoordinate coordinate in _allCoordinates)
            {
                Vector2<double> coord = new Vector2<double>(coordinate.FromCoordinate.X, coordinate.FromCoordinate.Y);
                // Without a map service the raw FromCoordinate is the map position; with one, the
                // chosen coordinate goes through the base ConvertCoordinate into map units.
                if (HasMapService)
                {
                    if (_usingToSystem)
                    {
                        coord = new Vector2<double>(coordinate.ToCoordinate.X, coordinate.ToCoordinate.Y);
                    }
                    ConvertCoordinate(coord, out coord);
                }

                MapCoordinate mapCoordinate = new MapCoordinate(_serviceProvider, this, coord, coordinate);
                _mapCoordinates[i] = mapCoordinate;
                // The back link lets GenerateTriangles place triangle vertices at the same map
                // positions as the points.
                coordinate.MapCoordinate = mapCoordinate;
                i++;
            }

            // Each layer gets its own provider, but both wrap the same MapCoordinate instances, so
            // both layers draw the same features.
            var memoryProvider = new MemoryProvider(_mapCoordinates);
            var memoryProvider2 = new MemoryProvider(_mapCoordinates);

            // Layers are built once and afterwards only get a new data source, so the objects
            // exposed through MapCoordinatesLayer and NameLayer stay the same across estimations.
            if (_mapCoordinatesLayer == null)
            {
                // With no layer style, drawing comes from the styles of the features themselves.
                _mapCoordinatesLayer = new MemoryLayer
                {
                    Name = "Points",
                    DataSource = memoryProvider,
                    Style = null,
                };
            }
            else
            {
                _mapCoordinatesLayer.DataSource = memoryProvider;
            }
            // Marks the points layer as one that map-info queries report on.
            _mapCoordinatesLayer.IsMapInfoLayer = true;

            if (_nameLayer == null)
            {
                _nameLayer = new MemoryLayer
                {
                    Name = "Names",
                    DataSource = memoryProvider2,
                    Style = null,
                    Enabled = _showName,
                };
            }
            else
            {
                _nameLayer.DataSource = memoryProvider2;
            }

            GenerateNewExtent();
        }

        public EstimationResultControlViewModel ResultControl
        {
            get { return _resultControl; }
        }

        public void RedrawCoordinates()
        {
            if (_mapCoordinatesLayer != null)
                _mapCoordinatesLayer.DataHasChanged();
        }

        public void DisplayCoordinatePopup(ResultCoordinate coord, System.Windows.Point position)
        {
            
        }
        public MemoryLayer MapCoordinatesLayer
        {
            get { return _mapCoordinatesLayer; }
        }

        public MemoryLayer TrianglesLayer
        {
            get { return _triangleLayer; }
            set
            {
                if (_triangleLayer != value)
                {
                    _triangleLayer = value;
                    OnPropertyChanged("TrianglesLayer");
                }
            }
        }

        public MemoryLayer NameLayer
        {
            get { return _nameLayer; }
            set
            {
                if (_nameLayer != value)
                {
                    _nameLayer = value;
                    OnPropertyChanged("NameLayer");
                }
            }
        }

        public MapCoordinate[] MapCoordinates
        {
            get { return _mapCoordinates; }
            set
            {
                if (_mapCoordinates != value)
                {
                    _mapCoordinates = value;
                    OnPropertyChanged("MapCoordinates");
                }
            }
        }

        private void AddSimplePoint(Vector2<double> coord)
        {

        }

        private void AddSimplePoint()
        {

        }

        /// <summary>
        /// Order matters: SetAllCoordinates fills MapCoordinate on each result, and the triangle
        /// vertices need it. The final refresh is skipped when no points layer exists yet.
        /// </summary>
        public void EstimationCompletedEvent(ResultCoordinate[] allCoordinates, ResultCoordinate[] usedCoordinates, ResidualTriangle[] residualTriangles)
        {
            bool hasMapService = HasMapService;
            _allCoordinates = allCoordinates;
            _usedCoordinates = usedCoordinates;
            _residualTriangles = residualTriangles;
            SetAllCoordinates();
            GenerateTriangles();
            // GenerateTriangles already refreshes the triangle layer; this call redraws the
            // points.
            if (_mapCoordinatesLayer != null)
                _mapCoordinatesLayer.DataHasChanged();
        }

        /// <summary>
        /// Detaches the data from each existing layer but keeps the layers and the stored arrays;
        /// the next EstimationCompletedEvent gives the layers new providers.
        /// </summary>
        public void Clear()
        {
            if (this.TrianglesLayer != null)
                this.TrianglesLayer.DataSource = null;
            if (this.NameLayer != null)
                this.NameLayer.DataSource = null;
            if (this.MapCoordinatesLayer != null)
                this.MapCoordinatesLayer.DataSource = null;
        }

        /// <summary>
        /// fromSystem is preferred: if the base then reports a map service, points use
        /// FromCoordinate. Otherwise FromSystem is replaced by toSystem, and if that gives a map
        /// service, points use ToCoordinate. Example: fromSystem without a map and toSystem with
        /// one sets _usingToSystem. With neither, both flags stay false and FromSystem is left as
        /// toSystem.
        /// </summary>
        public void SetNewCoordinateSystems(CoordinateSystem fromSystem, CoordinateSystem toSystem)
        {
            _usingFromSystem = false;
            _usingToSystem = false;
            base.FromSystem = fromSystem;
            if (HasMapService)
                _usingFromSystem = true;
            if (!HasMapService)
            {
                base.FromSystem = toSystem;
                if (HasMapService)
                    _usingToSystem = true;
            }
        }

        /// <summary>
        /// The triangle pen width becomes MapToPrintScale, so that value must be set before
        /// PrintMode turns true; ShootSnapshot does so, and a print height of 1600 gives a pen
        /// width of 2.
        /// </summary>
        private void EnablePrintMode()
        {
            _triangleLineStyle.Outline = new Mapsui.Styles.Pen(Color.Red, _mapToPrintScale);
        }
        /// <summary>
        /// Back to the 2-pixel pen used on screen.
        /// </summary>
        private void DisablePrintMode()
        {
            _triangleLineStyle.Outline = new Mapsui.Styles.Pen(Color.Red, 2);
        }
        public bool PrintMode
        {
            get { return _printMode; }
            set
            {
                if (_printMode != value)
                {
                    _printMode = value;
                    if (_printMode)
                    {
                        EnablePrintMode();
                    }
                    else
                    {
                        DisablePrintMode();
                    }
                    OnPropertyChanged("PrintMode");
                }
            }
        }

        /// <summary>
        /// Read by EnablePrintMode for the triangle pen and, while PrintMode is true, by
        /// SkiaCustomStyleRenderer for every size it draws.
        /// </summary>
        public float MapToPrintScale
        {
            get { return _mapToPrintScale; }
            set
            {
                if (_mapToPrintScale != value)
                {
                    _mapToPrintScale = value;
                    OnPropertyChanged("MapToPrintScale");
                }
            }
        }

        /// <summary>
        /// Without MapCoordinates it returns and leaves the triangle layer as it is; a null
        /// triangle array instead empties that layer.
        /// </summary>
        public void GenerateTriangles()
        {
            if (_mapCoordinates == null) return;
            if (_residualTriangles == null)
            {
                if (TrianglesLayer != null)
                    TrianglesLayer.DataSource = null;
                return;
            }

            List<IFeature> trianglesToDisplay = new List<IFeature>();
            {
                foreach (ResidualTriangle triangle in _residualTriangles)
                {
                    // Each vertex is placed from its result's MapCoordinate, passing the
                    // MapCoordinate's Y as the point's first argument and its X as the second.
                    DialogMapsui.Geometries.Point v1Point = new DialogMapsui.Geometries.Point(triangle.Vertex1.MapCoordinate.Y, triangle.Vertex1.MapCoordinate.X);
                    DialogMapsui.Geometries.Point v2Point = new DialogMapsui.Geometries.Point(triangle.Vertex2.MapCoordinate.Y, triangle.Vertex2.MapCoordinate.X);
                    DialogMapsui.Geometries.Point v3Point = new DialogMapsui.Geometries.Point(triangle.Vertex3.MapCoordinate.Y, triangle.Vertex3.MapCoordinate.X);
                    var points = new List<DialogMapsui.Geometries.Point>() { v1Point, v2Point, v3Point };
                    DialogMapsui.Geometries.Polygon pol = new DialogMapsui.Geometries.Polygon(new DialogMapsui.Geometries.LinearRing(points));
                    trianglesToDisplay.Add(new Mapsui.Providers.Feature
                    {
                        Geometry = pol,
                        Styles = { _triangleLineStyle }
                    });
                }

                var memoryProvider = new MemoryProvider(trianglesToDisplay);
                
                if (TrianglesLayer == null)
                {
                    // Going through the property raises a TrianglesLayer change notification when
                    // the layer is first created.
                    TrianglesLayer = new MemoryLayer
                    {
                        Name = "Points with labels",
                        DataSource = memoryProvider,
                        Style = null,
                        Enabled = _showTriangles,
                    };
                }
                else
                {
                    TrianglesLayer.DataSource = memoryProvider;
                }
                TrianglesLayer.DataHasChanged();
                // The vis tool gets triangles derived from the same residual triangles; the tool
                // is absent without a map service.
                var visTriangles = VariationTriangle.CreateVariationTriangles(_residualTriangles);
                _variationTrianglesVisTool?.SetVariationTriangles(visTriangles);
            }
        }

        private void GenerateNewExtent()
        {
            bool hasMapService = HasMapService;
            // Fits the base extent to the current MapCoordinates.
            SetExtent(MapCoordinates);
        }

        private void AddSimpleTriangle(MapCoordinate c1, MapCoordinate c2, MapCoordinate c3)
        {
            
        }
        /// <summary>
        /// Copied into _info.ArrowScale. Arrow drawing divides ArrowScale by 100, so 200 gives a
        /// factor of 2. The points layer is marked changed so the arrows redraw.
        /// </summary>
        public double ArrowSize
        {
            get { return _arrowSize; }
            set
            {
                if (_arrowSize != value)
                {
                    _arrowSize = value;
                    _info.ArrowScale = _arrowSize;
                    if (_mapCoordinatesLayer != null)
                        _mapCoordinatesLayer.DataHasChanged();
                    OnPropertyChanged("ArrowSize");
                }
            }
        }

        /// <summary>
        /// Renders the base Extent. The flags choose whether names and triangles are included;
        /// points and the scale widget are always included.
        /// </summary>
        public byte[] PrintToImage(int width, int height, bool includeNames, bool includeTriangles)
        {
            var extent = Extent;
            return ShootSnapshot(extent, width, height, includeNames, includeTriangles);
        }

        private byte[] ShootSnapshot(Mapsui.Geometries.BoundingBox boundingBox, int width, int height, bool includeNames, bool includeTriangles)
        {
            // The viewport is centred on the box, with a resolution chosen so the whole box fits
            // in width by height pixels.
            Viewport viewport = new Viewport
            {
                Center = boundingBox.Centroid,
                Width = width,
                Height = height,
                Resolution = ZoomHelper.DetermineResolution(boundingBox.Width, boundingBox.Height, width, height)
            };
            bool disableBackgroundLayer = false;
            bool disableTriangleLayer = false;
            bool disableNameLayer = false;
            // The background map is switched off for the snapshot and switched back on afterwards
            // only if it was on before.
            if (BackgroundMapLayer != null && BackgroundMapLayer.Enabled)
            {
                BackgroundMapLayer.Enabled = false;
                disableBackgroundLayer = true;
            }
            // scale is height / 800, so a height of 1600 gives 2 and doubles pens, point sizes and
            // text in print mode.
            float oldheight = 800.0f;
            float newheight = height;
            float scale = newheight / oldheight;
            // Must be set before PrintMode, because enabling print mode reads it for the triangle
            // pen.
            MapToPrintScale = scale;
            PrintMode = true;
            byte gray = 150;
            var greyOut = Color.FromArgb(255, gray, gray, gray);

            // this is an invisible layer over which we draw the print widgets
            var oc1 = _mapCoordinates[0];
            var memoryProviderWidgetLayer = new MemoryProvider(new List<MapCoordinate>() { oc1 });
            var _widgetLayer = new MemoryLayer
            {
                Name = "Widgets",
                DataSource = memoryProviderWidgetLayer,
                Style = null,
            };

            // Clears the selection on every result so that no point prints in the selected colour;
            // the selection is not restored afterwards.
            foreach (var mc in _mapCoordinates)
                mc.ResultCoordinate.IsSelected = false;

            var renderer = new MapRenderer();
            var layers = new List<ILayer>();
            // The list order is the paint order: triangles first, then names, then points, with
            // the widget on top.
            if (includeTriangles && TrianglesLayer != null)
            {
                // Hidden layers are switched on for the print, and the disable flags record which
                // ones to switch off again.
                if (!TrianglesLayer.Enabled)
                {
                    TrianglesLayer.Enabled = true;
                    disableTriangleLayer = true;
                }
                layers.Add(TrianglesLayer);
            }
            // Uses NameLayer without a null check, so it needs SetAllCoordinates to have built
            // that layer.
            if (includeNames)
            {
                if (!NameLayer.Enabled)
                {
                    NameLayer.Enabled = true;
                    disableNameLayer = true;
                }
                layers.Add(NameLayer);
            }
            layers.Add(MapCoordinatesLayer);
            layers.Add(_widgetLayer);

            // Registered on this renderer only, so features styled with CustomStyle draw through
            // SkiaCustomStyleRenderer in the snapshot.
            renderer.StyleRenderers.Add(typeof(CustomStyle), new SkiaCustomStyleRenderer());
            // A fixed buffer of 32 bytes per pixel. A MemoryStream over an array cannot grow, and
            // the whole array is returned, so the encoded image sits at the start, with zero bytes
            // after it when it is shorter.
            byte[] data = new byte[4 * width * height * 8];
            using (MemoryStream memoryStream = new MemoryStream(data))
            {
                // Renders on the grey background at pixel density 1, then turns print mode off and
                // puts back the layer flags before returning.
                renderer.RenderToBitmapStream(viewport, layers, greyOut, 1f).WriteTo(memoryStream);
                PrintMode = false;
                if (disableBackgroundLayer)
                {
                    BackgroundMapLayer.Enabled = true;
                }
                if (disableTriangleLayer)
                {
                    TrianglesLayer.Enabled = false;
                }
                if (disableNameLayer)
                {
                    NameLayer.Enabled = false;
                }
                return data;
            }
        }

        /// <summary>
        /// Handles only MapCoordinate features in the layers named Points, Names and Widgets; for
        /// anything else it returns false.
        /// </summary>
        public class SkiaCustomStyleRenderer : ISkiaStyleRenderer
        {
            public bool Draw(SKCanvas canvas, IReadOnlyViewport viewport, ILayer layer, IFeature feature, IStyle style, ISymbolCache symbolCache)
            {
                bool correctLayer = false;
                if (layer.Name == "Points")
                    correctLayer = true;
                else if (layer.Name == "Names")
                    correctLayer = true;
                else if (layer.Name == "Widgets")
                    correctLayer = true;
                if (correctLayer == false) return false;

                if (!(feature is MapCoordinate mc))
                    return false;

                // On screen no sizes are scaled; while printing, every size is multiplied by
                // MapToPrintScale.
                float scaleDPI = 1;
                if (mc.MapHandler.PrintMode)
                    scaleDPI = mc.MapHandler.MapToPrintScale;
                
                if (layer.Name == "Points")
                    return DrawMapCoordinate(canvas, viewport, layer, mc, scaleDPI);
                if (layer.Name == "Names")
                    return DrawName(canvas, viewport, layer, mc, scaleDPI);
                if (layer.Name == "Widgets")
                    return DrawResdiualArrowWidget(canvas, viewport, mc.ResultCoordinate.EstimationInfo, scaleDPI);

                return false;
            }

            /// <summary>
            /// Moves the canvas to the point and draws a black disc with a coloured disc inside.
            /// For used results it also draws a residual arrow, rotated by the result's angle.
            /// </summary>
            private bool DrawMapCoordinate(SKCanvas canvas, IReadOnlyViewport viewport, ILayer layer, MapCoordinate mc, float scaleDPI)
            {
                if (!(mc.Geometry is DialogMapsui.Geometries.Point point))
                    return false;

                DialogMapsui.Geometries.Point screenPosition = viewport.WorldToScreen(point);

                // Circles use half the scale as radius factor: on screen, a size of 10 gives a
                // black radius of 5 and a fill radius of 4, leaving a 1-pixel ring.
                float inkScale = scaleDPI / 2;

                int size = mc.ServiceProvider.Settings.UserSettings.MapCoordinateSize;
                // The user setting is clamped to 2..25.
                if (size <= 2)
                    size = 2;
                if (size >= 25)
                    size = 25;
                // Later tests override earlier ones: grey by default, blue if used, red on a
                // warning, and yellow if selected, whatever else holds.
                SKColor fillColor = new SKColor(230, 230, 230, 255);
                if (mc.ResultCoordinate.Used)
                    fillColor = new SKColor(153, 194, 255, 255);
                if ((mc.ResultCoordinate.Result != null) && mc.ResultCoordinate.Result.HasWarning)
                    fillColor = new SKColor(217, 129, 129, 255);
                if (mc.ResultCoordinate.IsSelected)
                    fillColor = new SKColor(255, 255, 0, 255);

                SKPaint coordPaint1 = new SKPaint
                {
                    Color = fillColor,
                    IsAntialias = true
                };
                SKPaint coordPaint2 = new SKPaint
                {
                    Color = SKColors.Black,
                    IsAntialias = true
                };

                canvas.Translate((float)screenPosition.X, (float)screenPosition.Y);
                canvas.DrawCircle(0, 0, size * inkScale, coordPaint2);
                canvas.DrawCircle(0, 0, (size - 2) * inkScale, coordPaint1);

                // Used results must carry a Result, since Length and Angle are read here without a
                // null check.
                if (mc.ResultCoordinate.Used)
                {
                    float strokeWidth1 = 7;
                    float strokeWidth2 = 2;
                    if (!mc.MapHandler.ShowBroadResiduals)
                    {
                        strokeWidth1 = (float)3.5;
                        strokeWidth2 = 1;
                    }
                    // The arrow length in pixels is ArrowScale/100 × 50 × Length/MaxLength. With
                    // ArrowScale 100, MaxLength 0.02 and Length 0.01 this gives 25, or 50 when
                    // printing at scale 2. The longest residual always reaches 50 ×
                    // ArrowScale/100.
                    float arrowScale = (float)mc.ResultCoordinate.EstimationInfo.ArrowScale / 100.0f;
                    float inBaseLength = 50;
                    float maxLength = (float)mc.ResultCoordinate.EstimationInfo.MaxLength;
                    float actualLength = (float)mc.ResultCoordinate.Result.Length;
                    float plotLength = arrowScale * inBaseLength * actualLength / maxLength;
                    // Angle is in degrees. Skia turns positive angles clockwise on a y-down
                    // canvas, so the sign is negated to make positive angles turn counterclockwise
                    // on screen.
                    canvas.RotateDegrees((float)-1 * (float)mc.ResultCoordinate.Result.Angle);
                    SKPaint coordPaint3 = new SKPaint
                    {
                        Style = SKPaintStyle.Stroke,
                        IsAntialias = true,
                        Color = SKColors.Black,
                        StrokeCap = SKStrokeCap.Round,
                        StrokeWidth = strokeWidth1 * scaleDPI
                    };
                    // A wide black line overdrawn by a narrower white one leaves a black edge: the
                    // broad widths 7 and 5 leave 1 pixel per side, the narrow 3.5 and 2.5 leave
                    // 0.5, both times scaleDPI.
                    canvas.DrawLine(0, 0, plotLength * scaleDPI, 0, coordPaint3);

                    coordPaint3.Color = SKColors.White;
                    coordPaint3.StrokeWidth = (strokeWidth1 - strokeWidth2) * scaleDPI;
                    canvas.DrawLine(0, 0, plotLength * scaleDPI, 0, coordPaint3);
                }
                return true;
            }

            private bool DrawName(SKCanvas canvas, IReadOnlyViewport viewport, ILayer layer, MapCoordinate mc, float scaleDPI)
            {
                if (!(mc.Geometry is DialogMapsui.Geometries.Point point))
                    return false;


                // The user text size is clamped to 6..26, then multiplied by scaleDPI.
                int textsize = mc.ServiceProvider.Settings.UserSettings.MapTextSize;
                if (textsize <= 6) textsize = 6;
                if (textsize >= 26) textsize = 26;


            DialogMapsui.Geometries.Point screenPosition = viewport.WorldToScreen(point);
                canvas.Translate((float)screenPosition.X, (float)screenPosition.Y);
                string key = mc.ResultCoordinate.Name;
                // Null or empty names draw nothing but still count as handled.
                if (!string.IsNullOrEmpty(key))
                {
                    //Text halo
                    SKMaskFilter blur = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, 2 * scaleDPI);
                    // The same text is drawn twice: first black, bold and blurred as a halo, then
                    // white without blur over it.
                    SKPaint whiteText = new SKPaint
                    {
                        Color = SKColors.Black,
                        FakeBoldText = true,
                        TextSize = textsize * scaleDPI,
                        MaskFilter = blur,
                        IsAntialias = false
                    };
                    SKRect bounds = new SKRect();
                    whiteText.MeasureText(key, ref bounds);
                    // x = -MidX centres the text horizontally on the point; y = bounds.Height puts
                    // the baseline one text height below it, so the label sits under the point.
                    canvas.DrawText(key, -bounds.MidX, bounds.Height, whiteText);
                    whiteText.MaskFilter = null;
                    whiteText.Color = SKColors.White;
                    canvas.DrawText(key, -bounds.MidX, bounds.Height, whiteText);
                }

                return true;
            }
        }

            /// <summary>
            /// Draws a vertical bar as long as an arrow for a residual equal to MaxLength, a
            /// double-headed arrow beside it, and the MaxLength label in metres with three
            /// decimals, all offset by 10 × scaleDPI.
            /// </summary>
            public static bool DrawResdiualArrowWidget(SKCanvas canvas, IReadOnlyViewport viewport, EstimationInfo info, float scaleDPI)
        {
            SKPaint fillSymbolPaint = new SKPaint
            {
                Color = SKColors.Beige,
                IsAntialias = true,
            };

            SKPaint markerPaint = new SKPaint { Color = SKColors.Black, IsAntialias = true };

            // Uses the same formula as DrawMapCoordinate with Length equal to MaxLength, so
            // ArrowScale 100 gives a 50-pixel bar on screen.
            float scale = (float)info.ArrowScale / 100.0f;
            float baseLength = 50;
            float scaledLength = scale * baseLength;

            float inkScale = scaleDPI / 2;


            // A black stroke of width 6 under a white one of width 5 gives a white bar with a thin
            // black edge.
            SKPaint whiteHaloPaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                IsAntialias = true,
                Color = SKColors.Black,
                StrokeCap = SKStrokeCap.Round,
                StrokeWidth = 6 * scaleDPI
            };
            canvas.Translate(10.0f * scaleDPI, 10.0f * scaleDPI);
            canvas.DrawLine(0, 0, 0, scaledLength * scaleDPI, whiteHaloPaint);
            whiteHaloPaint.Color = SKColors.White;
            whiteHaloPaint.StrokeWidth = 5 * scaleDPI;
            canvas.DrawLine(0, 0, 0, scaledLength * scaleDPI, whiteHaloPaint);

            canvas.Translate(10 * scaleDPI, 0);
            float d = 3 * scaleDPI;
            // Two passes give the arrow a halo: first white at width 1, then black at width 0.5
            // over it.
            for (int i = 0; i < 2; i++)
            {
                whiteHaloPaint.StrokeWidth = 1 * scaleDPI;
                // Two short diagonals at each end form heads pointing up at the top and down at
                // the bottom.
                canvas.DrawLine(0, 0, -d, d, whiteHaloPaint);
                canvas.DrawLine(0, 0, d, d, whiteHaloPaint);
                canvas.DrawLine(0, 0, 0, scaledLength * scaleDPI, whiteHaloPaint);
                canvas.DrawLine(0, scaledLength * scaleDPI, -d, scaledLength * scaleDPI - d, whiteHaloPaint);
                canvas.DrawLine(0, scaledLength * scaleDPI, d, scaledLength * scaleDPI - d, whiteHaloPaint);
                whiteHaloPaint.Color = SKColors.Black;
                whiteHaloPaint.StrokeWidth = 0.5f * scaleDPI;
            }

            float maxScreenY = 0;
            // "F3" gives three decimals in the current culture, so 0.0123 becomes "0.012m".
            String s = info.MaxLength.ToString("F3") + "m";
            var blur = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, 2 * scaleDPI);
            var whiteText = new SKPaint
            {
                Color = SKColors.Black,
                FakeBoldText = true,
                TextSize = 12 * scaleDPI,
                MaskFilter = blur,
                IsAntialias = true
            };

            SKRect bounds = new SKRect();
            whiteText.MeasureText(s, ref bounds);
            // y is half the bar length minus bounds.MidY, which centres the text vertically on the
            // middle of the bar; x = 5 puts it to the right of the arrow line.
            canvas.DrawText(s, 5.0f, maxScreenY + scaledLength * scaleDPI / 2 - bounds.MidY, whiteText);
            whiteText.MaskFilter = null;
            whiteText.Color = SKColors.White;
            canvas.DrawText(s, 5, maxScreenY + scaledLength * scaleDPI / 2 - bounds.MidY, whiteText);

            return true;
        }
    }
}
