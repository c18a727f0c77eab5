/*
 * A Mapsui feature for one estimation point that also serves as a 2D vertex for MIConvexHull. The
 * position is kept in an array that Position returns directly. The map geometry is built once in
 * the constructor with X and Y swapped. Later X or Y changes move the vertex position but not
 * Geometry.
 */
using MIConvexHull;
using Mapsui.Geometries;
using Mapsui.Providers;
using Mapsui.Styles;
using System.Collections.Generic;
using Color = Mapsui.Styles.Color;
using GTransCLR;

namespace GTransGUI.ViewModel
{
    public class MapCoordinate : Feature, IVertex, IVertex2D
    {
        private IGTServiceProvider _serviceProvider;
        private ResultCoordinate _resultCoordinate;
        private EstimationMapHandler _mapHandler;
        private readonly double[] _v;

        public MapCoordinate(IGTServiceProvider serviceProvider, EstimationMapHandler mapHandler, Vector2<double> position, ResultCoordinate resultCoordinate)
        {
            _serviceProvider = serviceProvider;
            _resultCoordinate = resultCoordinate;
            _mapHandler = mapHandler;
            _v = new double[] { position.X, position.Y };

            CustomStyle style = new CustomStyle();
            // Point takes (Y, X), so the map's horizontal axis shows this point's Y. For example,
            // position (6500000, 300000) is drawn at map x 300000.
            Geometry = new Point(Y, X);
            Styles = new List<IStyle> { style };
        }

        /// <summary>
        /// This constructor leaves every field unset, including the position array behind X, Y and
        /// Position.
        /// </summary>
        public MapCoordinate()
        {
        }

        public IGTServiceProvider ServiceProvider
        {
            get
            {
                return _serviceProvider;
            }
        }

        public EstimationMapHandler MapHandler
        {
            get
            {
                return _mapHandler;
            }
        }

        private Color UsedColor = Color.Green;

        private Color NotUsedColor = Color.Blue;

        public ResultCoordinate ResultCoordinate
        {
            get
            {
                return _resultCoordinate;
            }
        }

        public double X
        {
            get
            {
                return _v[0];
            }
            set
            {
                _v[0] = value;
            }
        }

        public double Y
        {
            get
            {
                return _v[1];
            }
            set
            {
                _v[1] = value;
            }
        }

        public double[] Position
        {
            get
            {
                return _v;
            }
        }
    }
}
