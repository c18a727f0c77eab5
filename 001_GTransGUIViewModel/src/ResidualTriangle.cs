/*
 * Computes shape and strain figures for a triangle of three result coordinates, once, in the
 * constructor. P2A compares squared perimeter with area, scaled so an equilateral triangle gives
 * 1, and is -1 for a nearly degenerate triangle. CalculateRMax fits linear residual fields over
 * the source coordinates to get strain components. RMS holds their mean normal strain, and RMax
 * and RMin hold the two principal strains. Results are shown in exponent notation with four
 * decimals.
 */
using System;

namespace GTransGUI.ViewModel
{
    /// <summary>
    ///  Form 1-3 used just in calculations...
    /// </summary>
    public class ResidualTriangle : ViewModelBase
    {
        private ResultCoordinate _vertex1;
        private ResultCoordinate _vertex2;
        private ResultCoordinate _vertex3;
        private string _name;
        private double _p2a;
        private double _rms;
        private double _rMax;
        private double _rMin;
        /// <summary>
        /// This format gives exponent notation with four decimals, so 0.00012345 is shown as
        /// "1.2345E-004".
        /// </summary>
        private readonly string _precision = "E04";

        public ResidualTriangle(ResultCoordinate vertex1, ResultCoordinate vertex2, ResultCoordinate vertex3)
        {
            this._vertex1 = vertex1;
            this._vertex2 = vertex2;
            this._vertex3 = vertex3;
            // The figures are computed here and never again, so later changes to the vertices'
            // coordinates or residuals are not reflected.
            CalculateStats();
        }

        private void CalculateStats()
        {
            CalculateP2A();
            CalculateRMax();
        }

        public ResultCoordinate Vertex1
        {
            get
            {
                return _vertex1;
            }
        }

        public ResultCoordinate Vertex2
        {
            get
            {
                return _vertex2;
            }
        }

        public ResultCoordinate Vertex3
        {
            get
            {
                return _vertex3;
            }
        }

        private void CalculateRMax() // leading to an epsilon which is the maximum displacement
        {
            double x1 = _vertex1.FromCoordinate.X;
            double x2 = _vertex2.FromCoordinate.X;
            double x3 = _vertex3.FromCoordinate.X;
            double y1 = _vertex1.FromCoordinate.Y;
            double y2 = _vertex2.FromCoordinate.Y;
            double y3 = _vertex3.FromCoordinate.Y;

            // Each d is the cross product of two edges, and all three equal twice the signed area
            // of the source triangle. For collinear source points they are zero, and the divisions
            // below give infinities or NaN.
            double d1 = (x2 - x1) * (y3 - y2) - (y2 - y1) * (x3 - x2);
            double d2 = (x3 - x2) * (y1 - y3) - (y3 - y2) * (x1 - x3);
            double d3 = (x1 - x3) * (y2 - y1) - (y1 - y3) * (x2 - x1);

            // These are the gradients of the plane through the three residuals. For points (0,0),
            // (1,0), (0,1) every d is 1, and VX values of 0, 0.001, 0 give dvxdx = 0.001.
            double dvxdx = (y2 - y3) * _vertex1.Result.VX / d1 + (y3 - y1) * _vertex2.Result.VX / d2 + (y1 - y2) * _vertex3.Result.VX / d3;
            double dvxdy = (x3 - x2) * _vertex1.Result.VX / d1 + (x1 - x3) * _vertex2.Result.VX / d2 + (x2 - x1) * _vertex3.Result.VX / d3;
            double dvydx = (y2 - y3) * _vertex1.Result.VY / d1 + (y3 - y1) * _vertex2.Result.VY / d2 + (y1 - y2) * _vertex3.Result.VY / d3;
            double dvydy = (x3 - x2) * _vertex1.Result.VY / d1 + (x1 - x3) * _vertex2.Result.VY / d2 + (x2 - x1) * _vertex3.Result.VY / d3;

            double exx = dvxdx;
            double eyy = dvydy;
            // The shear is the mean of the two cross gradients, so the rotational part of the
            // residual field is dropped.
            double exy = (dvxdy + dvydx) / 2;

            RMS = (exx + eyy) / 2;

            // rmax and rmin
            double radius = Math.Sqrt((exx - eyy) * (exx - eyy) + 4 * exy * exy) / 2;

            // The branch gives RMax the principal value with the larger magnitude. For example,
            // exx = -0.002, eyy = 0 and exy = 0 give RMS -0.001, radius 0.001, RMax -0.002 and
            // RMin 0.
            if (RMS < 0)
            {
                RMax = RMS - radius;
                RMin = RMS + radius;
            }
            else
            {
                RMax = RMS + radius;
                RMin = RMS - radius;
            }
        }

        private void CalculateP2A()
        {
            double peri = Perimeter();
            double area = Area();
            // Areas below 1e-6 square units set P2A to -1 instead of dividing by almost zero.
            if (Math.Abs(area) < 0.000001)
            {
                P2A = -1;
                return;
            }
            // The scale is set so an equilateral triangle gives 1. A right isosceles triangle with
            // legs of 1 has a perimeter of 3.414 and an area of 0.5, which gives 11.657 / 10.392 ≈
            // 1.12.
            P2A = (peri * peri) / (area * (36 / Math.Sqrt(3)));
        }

        private double Area()
        {
            // This is the shoelace formula. Math.Abs makes vertex order irrelevant, and it uses
            // the vertices' own X and Y, not FromCoordinate as CalculateRMax does.
            return Math.Abs(_vertex1.X * (_vertex2.Y - _vertex3.Y) + _vertex2.X * (_vertex3.Y - _vertex1.Y) + _vertex3.X * (_vertex1.Y - _vertex2.Y)) / 2;
        }

        private double Perimeter()
        {
            return Math.Sqrt((_vertex1.X - _vertex2.X) * (_vertex1.X - _vertex2.X) + (_vertex1.Y - _vertex2.Y) * (_vertex1.Y - _vertex2.Y)) +
                Math.Sqrt((_vertex2.X - _vertex3.X) * (_vertex2.X - _vertex3.X) + (_vertex2.Y - _vertex3.Y) * (_vertex2.Y - _vertex3.Y)) +
                Math.Sqrt((_vertex1.X - _vertex3.X) * (_vertex1.X - _vertex3.X) + (_vertex1.Y - _vertex3.Y) * (_vertex1.Y - _vertex3.Y));
        }

        public double P2A
        {
            get
            {
                return _p2a;
            }
            // The setter is private, so P2A, like RMS, RMin and RMax, is set only from
            // CalculateStats.
            private set
            {
                if (this._p2a != value)
                {
                    this._p2a = value;
                    OnPropertyChanged("P2A");
                    OnPropertyChanged("P2AStr");
                }
            }
        }

        public string P2AStr
        {
            get
            {
                return P2A.ToString(_precision);
            }
        }

        public double RMS
        {
            get
            {
                return _rms;
            }
            private set
            {
                if (this._rms != value)
                {
                    this._rms = value;
                    OnPropertyChanged("RMS");
                    OnPropertyChanged("RMSStr");
                }
            }
        }

        public string RMSStr
        {
            get
            {
                return RMS.ToString(_precision);
            }
        }

        public double RMin
        {
            get
            {
                return _rMin;
            }
            private set
            {
                if (this._rMin != value)
                {
                    this._rMin = value;
                    OnPropertyChanged("RMin");
                    OnPropertyChanged("RMinStr");
                }
            }
        }

        public string RMinStr
        {
            get
            {
                return RMin.ToString(_precision);
            }
        }

        public double RMax
        {
            get
            {
                return _rMax;
            }
            private set
            {
                if (this._rMax != value)
                {
                    this._rMax = value;
                    OnPropertyChanged("RMax");
                    OnPropertyChanged("RMaxStr");
                }
            }
        }

        public string RMaxStr
        {
            get
            {
                return RMax.ToString(_precision);
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }
    }
}
