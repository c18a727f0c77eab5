using System;
using Mapsui.Layers;
using Mapsui.Rendering.Skia.SkiaStyles;
using Mapsui.Styles;

namespace GTransGUI.ViewModel
{
    /// <summary>
    /// Abstract base class for custom layer rendering and visualization (e.g. quiver plot, residual evaluation).
    /// 
    /// It saves three important elements.
    /// 
    /// (1) <see cref="ISkiaStyleRenderer"/> -> can be replaced with overriden for the current visualization tool.
    /// (2) <see cref="IStyle"/> -> a collection of features to render and visualize.
    /// (3) <see cref="ILayer"/> -> has to contain the feature with the visualization tool specific <see cref="IStyle"/>. 
    /// 
    /// This layer will be set in the <see cref="IStyleRenderer"/> for unusual, special rendering with a specific <see cref="IStyle"/>.
    /// </summary>
    public abstract class VisualizationTool : ViewModelBase
    {
        private string _name;
        private string _displayName;
        private bool _isEnabled;

        /// <summary>
        /// Gets the <see cref="ISkiaStyleRenderer"/> for the visualization tool 
        /// (can be overriden with custom renderer from any <see cref="VisualizationTool"/>),
        /// </summary>
        public abstract ISkiaStyleRenderer Renderer { get; }


        /// <summary>
        /// Gets the type of the used style.
        /// </summary>
        public abstract Type StyleType { get; }


        /// <summary>
        /// Gets the layer with all the style specific features.
        /// </summary>
        public abstract ILayer Layer { get; }


        /// <summary>
        /// Gets or sets the unique name for the visualization tool.
        /// </summary>
        public string Name
        {
            get => _name;
            set { if (_name != value) { _name = value; OnPropertyChanged(); } }
        }


        /// <summary>
        /// Gets or sets the name of the visualization tool for the UI visualization (corresponding UI element).
        /// </summary>
        public string DisplayName
        {
            get => _displayName;
            set { if (_displayName != value) { _displayName = value; OnPropertyChanged(); } }
        }


        /// <summary>
        /// Gets or sets a value indicating whether the respective style is active or not.
        ///
        /// It can be set here but does not show anything in the UI. A visualization manager should iterate
        /// over all visualization styles and manage all UI tools. This is only for setting up a specific visualization layer.
        /// </summary>
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    // Layer is abstract and may be null early in a subclass constructor, as when
                    // VariationTrianglesVisTool sets IsEnabled after creating its layer.
                    if (Layer != null)
                    {
                        Layer.Enabled = value;
                        // Forces the map to redraw so the visibility change shows at once.
                        Layer.DataHasChanged();
                    }
                    OnPropertyChanged();
                }
            }
        }
    }
}
