/*
 * A feature form of the residual arrow. It carries the estimation info and a CustomStyle on a
 * point geometry at (0,0). Its X, Y and Position return zeros whatever is assigned.
 */
using Mapsui;
using Mapsui.Widgets;
using Mapsui.Geometries;
using Mapsui.Providers;
using System.Collections.Generic;
using Mapsui.Styles;
using GTransCLR;

namespace GTransGUI.ViewModel
{
    public class ResidualArrowWidget2 : Feature
    {
        private EstimationInfo _estimationInfo;

        public float MarginX { get; set; } = 20;

        public float MarginY { get; set; } = 20;

        public ResidualArrowWidget2(EstimationInfo estimationInfo)
        {
            _estimationInfo = estimationInfo;
            CustomStyle style = new CustomStyle();
            Geometry = new Point(0, 0);
            Styles = new List<IStyle>() { style };
        }

        public EstimationInfo EstimationInfo
        {
            get
            {
                return _estimationInfo;
            }
        }

        public HorizontalAlignment HorizontalAlignment { get; set; }

        public VerticalAlignment VerticalAlignment { get; set; }

        public double X
        {
            // X and Y ignore assignments and always read 0.
            get { return 0; }
            set { }
        }

        public double Y
        {
            get { return 0; }
            set { }
        }

        public double[] Position
        {
            get
            {
                // Each call returns a new array of two zeros, so writes to it are lost.
                return new double[2];
            }
        }
    }
}
