using System;
using GTransGUI;
using GTransGUI.ViewModel.Utilities;
using MathNet.Numerics.LinearAlgebra;
using SkiaSharp;

namespace GTransGUI.ViewModel
{
    using MIConvexHull;

    /// <summary>
    /// Represents a vertex for a triangle created based on two estimation results.
    /// This vertex should be used for estimation result triangle.
    /// </summary>
    public class VariationCoordinate : IVertex, IVertex2D
    {
        /// <summary>
        /// Both source pairs need MapCoordinate and Result set before construction, since the
        /// constructor dereferences them directly.
        /// </summary>
        private ResultCoordinate _resultCoordinate1;
        private ResultCoordinate _resultCoordinate2;
        private readonly double[] _v;
        private double _diff;
        private SKColor _color;


        /// <summary>
        /// Creates a new instance of <see cref="VariationCoordinate"/> with
        /// </summary>
        /// <param name="resultCoordinate1">first <see cref="ResultCoordinate"/></param>
        /// <param name="resultCoordinate2">second <see cref="ResultCoordinate"/></param>
        public VariationCoordinate(ResultCoordinate resultCoordinate1, ResultCoordinate resultCoordinate2)
        {
            _resultCoordinate1 = resultCoordinate1;
            _resultCoordinate2 = resultCoordinate2;

            // The vertex sits at the midpoint of the edge between two pairs. Example: map X 10 and
            // 14 give X 12.
            _v = new double[] { /*X*/ (_resultCoordinate1.MapCoordinate.X + _resultCoordinate2.MapCoordinate.X) / 2.0,
                                /*Y*/ (_resultCoordinate1.MapCoordinate.Y + _resultCoordinate2.MapCoordinate.Y) / 2.0 };

            double x1 = _resultCoordinate1.Result.VX;
            double y1 = _resultCoordinate1.Result.VY;
            double x2 = _resultCoordinate2.Result.VX;
            double y2 = _resultCoordinate2.Result.VY;

            // Euclidean length of the residual difference vector. Example: residuals (0.03, 0) and
            // (0, 0.04) give diff 0.05.
            _diff = Math.Sqrt((x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2));

            _color = ColorCalculator(_diff);
        }

        //for Convexhull calculation
        public VariationCoordinate()
        {
        }


        /// <summary>
        /// Needed for showing the residual triangle. Determines the color by it's diff value.
        /// </summary>
        public SKColor Color => _color;


        /// <summary>
        /// Represents X-Value of this coordinate.
        /// </summary>
        public double X
        {
            get { return _v[0]; }
            // Writes go into the same array returned by Position, so moving X or Y also moves the
            // point seen by the triangulation.
            set { _v[0] = value; }
        }


        /// <summary>
        /// Represents Y-Value of this coordinate.
        /// </summary>
        public double Y
        {
            get { return _v[1]; }
            set { _v[1] = value; }
        }

        /// <summary>
        /// Needed for convex hull calculation
        /// </summary>
        public double[] Position => _v;


        /// <summary>
        /// Give a color for the residual triangle. Specific colors are assigned to a range of diff values.
        /// </summary>
        /// <param name="diff">calculated diff value of a coordinate pair</param>
        /// <returns><see cref="SKColor"/></returns>
        private SKColor ColorCalculator(double diff)
        {
            // The thresholds are rebuilt for every vertex, so all vertices share one colour scale.
            var colorInterpolation = new ColorInterpolation();

            // Add colors with diff value thresholds
            colorInterpolation.Add(0.010, new SKColor(255, 255, 255, 0));       // white
            // Diffs between the stops are interpolated, so a diff of 0.03 falls between fully
            // transparent white and translucent yellow.
            colorInterpolation.Add(0.050, new SKColor(255, 255, 0, 100));       // yellow
            colorInterpolation.Add(0.120, new SKColor(255, 0, 0, 200));       // red
            colorInterpolation.Add(0.200, new SKColor(0, 0, 0, 255));       // black

            return colorInterpolation.GetInterpolatedColor(diff);
        }
    }
}
