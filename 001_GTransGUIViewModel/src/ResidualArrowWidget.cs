/*
 * A Mapsui widget that holds the estimation info and map handler for a residual arrow. It has
 * margins of 20, is enabled by default, and has settable alignment and size. It draws nothing
 * itself, and every touch returns true.
 */
using Mapsui;
using Mapsui.Widgets;
using Mapsui.Geometries;
using GTransCLR;

namespace GTransGUI.ViewModel
{
    public class ResidualArrowWidget : IWidget
    {
        private EstimationInfo _estimationInfo;
        private EstimationMapHandler _mapHandler;

        public float MarginX { get; set; } = 20;

        public float MarginY { get; set; } = 20;

        public bool Enabled { get; set; } = true;

        public ResidualArrowWidget(EstimationInfo estimationInfo, EstimationMapHandler mapHandler)
        {
            _estimationInfo = estimationInfo;
            _mapHandler = mapHandler;
        }

        public EstimationInfo EstimationInfo
        {
            get
            {
                return _estimationInfo;
            }
        }

        public EstimationMapHandler MapHandler
        {
            get
            {
                return _mapHandler;
            }
        }

        public HorizontalAlignment HorizontalAlignment { get; set; }

        public VerticalAlignment VerticalAlignment { get; set; }

        /// <summary>
        /// The touch is reported as handled at every position, and the navigator is not used.
        /// </summary>
        public bool HandleWidgetTouched(INavigator navigator, Point position)
        {
            return true;
        }

        public int Width { get; set; }

        public int Height { get; set; }

        /// <summary>
        /// Envelope is implemented explicitly, so it can only be reached through an IWidget
        /// reference.
        /// </summary>
        BoundingBox IWidget.Envelope { get; set; }
    }
}
