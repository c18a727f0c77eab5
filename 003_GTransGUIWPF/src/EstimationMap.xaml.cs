/*
 * Hosts a Mapsui map control that shows estimation results and lets the user pick a result
 * coordinate by clicking near its point. On Loaded it takes the map handler from the
 * EstimationMapViewModel data context, registers the Skia renderers once, builds the widgets and
 * layers and navigates to the handler's extent. While loaded it listens to the handler and
 * rebuilds the layers whenever the selected background map changes. A left click selects the
 * nearest coordinate within 10 pixels; a right click does the same and also opens a detail popup
 * at that point.
 */
using GTransGUI.ViewModel;
using Mapsui;
using Mapsui.Rendering;
using Mapsui.Rendering.Skia;
using Mapsui.Rendering.Skia.SkiaStyles;
using Mapsui.Styles;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Keyboard = System.Windows.Input.Keyboard;
using System.Windows;
using Mapsui.UI.Wpf;

namespace GTransGUI.WPF
{
    /// <summary>
    /// Interaction logic for EstimationMap.xaml
    /// </summary>
    public partial class EstimationMap : UserControl
    {
        /// <summary>
        /// Set on Loaded from the view model; the other handlers read it, so they assume Loaded has
        /// already run.
        /// </summary>
        EstimationMapHandler _mapHandler;
        /// <summary>
        /// Keeps renderer registration to the first Loaded, since Loaded can fire again after an
        /// Unloaded on the same control.
        /// </summary>
        bool _setupRenderers = false;
        /// <summary>
        /// Channel value used for red, green and blue alike, so the map background is a neutral mid
        /// gray where no layer draws.
        /// </summary>
        const int _gray = 150;

        public EstimationMap()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Maps each style or widget type to the Skia renderer that draws it: custom styles, the
        /// residual arrow widget, and one renderer per visualization tool keyed by that tool's
        /// StyleType.
        /// </summary>
        void SetupRenderers()
        {
            MyMapControl.Renderer.StyleRenderers.Add(typeof(CustomStyle), new EstimationMapHandler.SkiaCustomStyleRenderer());
            MyMapControl.Renderer.WidgetRenders.Add(typeof(ResidualArrowWidget), new ResidualArrowWidgetSkiaRenderer());
            foreach (var visTool in _mapHandler.VisualizationTools)
            {
                var styleType = visTool.StyleType;
                var renderer = visTool.Renderer;
                MyMapControl.Renderer.StyleRenderers.Add(styleType, renderer);
            }
            _setupRenderers = true;
        }

        private void MapHandler_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MapHandlerBase.SelectedBackgroundMap))
            {
                SetupLayers();
            }
        }


        private void EstimationMapView_Loaded(object sender, RoutedEventArgs e)
        {
            var viewModel = (EstimationMapViewModel)DataContext;
            _mapHandler = viewModel.MapHandler;

            // Renderers must be in place before layers or widgets that use their styles get drawn,
            // so this runs before SetupWidgets and SetupLayers.
            if (!_setupRenderers)
                SetupRenderers();

            MyMapControl.Map.BackColor = Mapsui.Styles.Color.FromArgb(255, _gray, _gray, _gray);

            var hasMapService = _mapHandler.HasMapService;

            // Unload removes this subscription again.
            _mapHandler.PropertyChanged += MapHandler_PropertyChanged;

            SetupWidgets();

            SetupLayers();
            MyMapControl.Navigator.NavigateTo(_mapHandler.Extent);
        }

        private void EstimationMapView_Unloaded(object sender, RoutedEventArgs e)
        {
            _mapHandler.PropertyChanged -= MapHandler_PropertyChanged;

        }
        private void SetupWidgets()
        {
            // Clearing first means repeated Loaded events never leave a duplicate residual arrow
            // widget on the map.
            MyMapControl.Map.Widgets.Clear();
            if (_mapHandler.ResidualArrowWidget != null)
            {
                MyMapControl.Map.Widgets.Add(_mapHandler.ResidualArrowWidget);
            }
        }

        /// <summary>
        /// Rebuilds the layer list from scratch in drawing order, bottom to top: background map
        /// when a map service exists, then the selected visualization tool's layer, triangles,
        /// names, and map coordinates on top; any null layer is skipped.
        /// </summary>
        private void SetupLayers()
        {
            var viewModel = (EstimationMapViewModel)DataContext;
            var handler = viewModel.MapHandler;
            MyMapControl.Map.Layers.Clear();

            var hasMapService = _mapHandler.HasMapService;
            if (hasMapService && handler.BackgroundMapLayer != null)
            {
                MyMapControl.Map.Layers.Add(handler.BackgroundMapLayer);
            }

            if (handler.SelectedVisTool != null)
                MyMapControl.Map.Layers.Add(handler.SelectedVisTool.Layer);

            if (handler.TrianglesLayer != null)
                MyMapControl.Map.Layers.Add(handler.TrianglesLayer);

            if (handler.NameLayer != null)
                MyMapControl.Map.Layers.Add(handler.NameLayer);

            if (handler.MapCoordinatesLayer != null)
            {
                MyMapControl.Map.Layers.Add(handler.MapCoordinatesLayer);
            }
        }

        /// <summary>
        /// Finds the coordinate nearest to the click in world units, then accepts it only if its
        /// screen position lies within 10 pixels, since the squared pixel distance must stay below
        /// 100. Example: 6 px right and 7 px down gives 36 + 49 = 85 and is accepted; 8 and 7 give
        /// 113 and are ignored.
        /// </summary>
        private void MyMapControl_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var viewModel = (EstimationMapViewModel)DataContext;
            var handler = viewModel.MapHandler;
            Point pixelPoint = e.GetPosition(MyMapControl);

            if (handler.MapCoordinates != null && handler.MapCoordinates.Length > 0)
            {
                MapCoordinate closestCoordinate = null;
                var closestSqrDist = double.MaxValue;
                var worldP = MyMapControl.Viewport.ScreenToWorld(pixelPoint.X, pixelPoint.Y);
                foreach (var coord in handler.MapCoordinates)
                {
                    var currSqrDist = SqrdDistance(worldP, coord);
                    if (currSqrDist < closestSqrDist)
                    {
                        closestCoordinate = coord;
                        closestSqrDist = currSqrDist;
                    }
                }
                if (closestCoordinate != null)
                {
                    var point = MyMapControl.Viewport.WorldToScreen(closestCoordinate.Y, closestCoordinate.X);
                    if (((point.X - pixelPoint.X) * (point.X - pixelPoint.X) + (point.Y - pixelPoint.Y) * (point.Y - pixelPoint.Y)) < 100)
                    {
                        // Only exactly Ctrl or exactly Shift marks the coordinate as selected
                        // without calling SelectResultCoordinates; with both pressed, or with
                        // none, the click falls to the else branch.
                        if (System.Windows.Input.Keyboard.Modifiers == ModifierKeys.Control || System.Windows.Input.Keyboard.Modifiers == ModifierKeys.Shift)
                        {

                            closestCoordinate.ResultCoordinate.IsSelected = true;
                        }
                        else
                        {

                            ResultCoordinate[] coordinates = new ResultCoordinate[] { closestCoordinate.ResultCoordinate };
                            handler.SelectResultCoordinates(coordinates);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Squared distance is enough for the comparison and avoids a square root; the coordinate's
        /// X pairs with the world Y and its Y with the world X, the same order passed to
        /// WorldToScreen above.
        /// </summary>
        private double SqrdDistance(Mapsui.Geometries.Point p, MapCoordinate m)
        {
            return (p.Y - m.X) * (p.Y - m.X) + (p.X - m.Y) * (p.X - m.Y);
        }

        /// <summary>
        /// Uses the same 10-pixel nearest-coordinate test as the left click, selects only that
        /// coordinate and then opens a MapCoordinatePopup for it.
        /// </summary>
        private void MyMapControl_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            const int offset = 0;
            var viewModel = (EstimationMapViewModel)DataContext;
            var handler = viewModel.MapHandler;
            Point pixelPoint = e.GetPosition(MyMapControl);

            if (handler.MapCoordinates != null && handler.MapCoordinates.Length > 0)
            {
                MapCoordinate closestCoordinate = null;
                var closestSqrDist = double.MaxValue;
                var worldP = MyMapControl.Viewport.ScreenToWorld(pixelPoint.X, pixelPoint.Y);
                foreach (var coord in handler.MapCoordinates)
                {
                    var currSqrDist = SqrdDistance(worldP, coord);
                    if (currSqrDist < closestSqrDist)
                    {
                        closestCoordinate = coord;
                        closestSqrDist = currSqrDist;
                    }
                }
                if (closestCoordinate != null)
                {
                    var point = MyMapControl.Viewport.WorldToScreen(closestCoordinate.Y, closestCoordinate.X);
                    if (((point.X - pixelPoint.X) * (point.X - pixelPoint.X) + (point.Y - pixelPoint.Y) * (point.Y - pixelPoint.Y)) < 100)
                    {
                        ResultCoordinate[] coordinates = new ResultCoordinate[] { closestCoordinate.ResultCoordinate };
                        handler.SelectResultCoordinates(coordinates);

                        var popup = new Popup();

                        MapCoordinatePopupViewModel mcPVM = new MapCoordinatePopupViewModel(closestCoordinate.ResultCoordinate, handler.ResultControl);
                        MapCoordinatePopup mcP = new MapCoordinatePopup();
                        mcP.DataContext = mcPVM;
                        popup.Child = mcP;

                        popup.AllowsTransparency = true;
                        // Zero-size placement rectangle at the coordinate's screen point, so the
                        // popup is positioned at that point relative to the map control.
                        popup.PlacementRectangle = new System.Windows.Rect(new Point(point.X + offset, point.Y + offset), new Point(point.X + offset, point.Y + offset));
                        popup.PlacementTarget = MyMapControl;
                        popup.IsOpen = true;
                        // With StaysOpen false the popup closes on its own once the user clicks
                        // outside it.
                        popup.StaysOpen = false;
                    }
                }
            }
        }
    }
}
