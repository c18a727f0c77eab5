/*
 * Hosts a Mapsui map control for the transform tool that shows coordinates with their ids and
 * group labels over an optional background map. The constructor registers the custom coordinate
 * style renderer; Loaded takes the TransformMapHandler from the TransformToolMapViewModel data
 * context, subscribes to its changes, builds the layers and navigates to the handler's stored
 * viewport. Changes to the background map or to ShowOnlySelected rebuild the layers, and a change
 * to CurrentViewport moves the map. Unloaded stores the current extent back in the handler so the
 * next Loaded can restore it.
 */
using GTransGUI.ViewModel;
using Mapsui;
using Mapsui.Projections;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using Keyboard = System.Windows.Input.Keyboard;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using UserControl = System.Windows.Controls.UserControl;
using Mapsui.UI.Wpf;
using System.ComponentModel;
using Point2 = Mapsui.Geometries.Point;
using GTransGUI.ViewModel.CoordinateConversionTransform;

namespace GTransGUI.WPF
{
    /// <summary>
    /// Interaction logic for TransformToolMap.xaml
    /// </summary>
    public partial class TransformToolMap : UserControl
    {
        private TransformMapHandler _mapHandler;
        public TransformToolMap()
        {
            InitializeComponent();

            // Registered per control instance in the constructor, so it happens exactly once per
            // control regardless of how often Loaded fires.
            MyMapControl.Renderer.StyleRenderers.Add(typeof(TransformMapCoordinateStyle), new TransformMapCoordinateStyleRenderer());
        }

        private void MapHandler_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MapHandlerBase.SelectedBackgroundMap))
            {
                SetupLayers();
            }
            else if (e.PropertyName == nameof(MapHandlerBase.CurrentViewport))
            {
                MyMapControl.Navigator.NavigateTo(_mapHandler.CurrentViewport);
            }

            if (e.PropertyName == nameof(TransformMapHandler.ShowOnlySelected))
            {
                SetupLayers();
            }
        }


        private void TransformationMapView_Loaded(object sender, RoutedEventArgs e)
        {
            var viewModel = (TransformToolMapViewModel)DataContext;

            _mapHandler = viewModel.MapHandler;
            var hasMapService = _mapHandler.HasMapService;
            _mapHandler.PropertyChanged += MapHandler_PropertyChanged;

            SetupLayers();
            
            MyMapControl.Navigator.NavigateTo(_mapHandler.CurrentViewport);
        }

        /// <summary>
        /// The handler is unsubscribed, and the view extent is saved only when a map service
        /// exists.
        /// </summary>
        private void TransformationMapView_Unloaded(object sender, RoutedEventArgs e)
        {
            var hasMapService = _mapHandler.HasMapService;
            _mapHandler.PropertyChanged -= MapHandler_PropertyChanged;
            if (hasMapService)
            {
                // Written after unsubscribing, so this CurrentViewport change does not come back
                // through MapHandler_PropertyChanged and navigate the map that is being unloaded.
                _mapHandler.CurrentViewport = MyMapControl.Viewport.Extent;
            }

        }

        /// <summary>
        /// Clears and re-adds the layers in drawing order: background map when a map service
        /// exists, then coordinates, then ids, then group labels on top, skipping any that are
        /// null.
        /// </summary>
        private void SetupLayers()
        {
            var viewModel = (TransformToolMapViewModel)DataContext;

            MyMapControl.Map.Layers.Clear();

            var hasMapService = _mapHandler.HasMapService;
            if (hasMapService && _mapHandler.BackgroundMapLayer != null)
            {
                MyMapControl.Map.Layers.Add(_mapHandler.BackgroundMapLayer);
            }

            if (_mapHandler.MapCoordinatesLayer != null)
            {
                MyMapControl.Map.Layers.Add(_mapHandler.MapCoordinatesLayer);
            }

            if (_mapHandler.IdsLayer != null)
            {
                MyMapControl.Map.Layers.Add(_mapHandler.IdsLayer);
            }

            if (_mapHandler.GroupsLayer != null)
                MyMapControl.Map.Layers.Add(_mapHandler.GroupsLayer);

        }

    }
}
