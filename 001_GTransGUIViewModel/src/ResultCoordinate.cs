using GTransGUI.ViewModel.Utilities;
using MathNet.Numerics.LinearAlgebra;
using MIConvexHull;
using Newtonsoft.Json;

namespace GTransGUI.ViewModel
{
    /// <summary>
    /// Represent a transformation result together with input and output
    /// </summary>
    public class ResultCoordinate : ViewModelBase, IVertex2D, IVertex
    {
        /// <summary>
        /// Hull and triangulation read X, Y and Position from this coordinate, so it must be set
        /// before the instance is handed to MIConvexHull, or those getters throw.
        /// </summary>
        private InputCoordinate _fromCoordinate;
        private InputCoordinate _toCoordinate;
        private MapCoordinate _mapCoordinate;
        /// <summary>
        /// Residual components VX and VY are read from here by VariationCoordinate, so it must be
        /// set before any edge midpoint is built from this pair.
        /// </summary>
        private EstimationResult2D _result;
        private EstimationInfo _estimationInfo;
        /// <summary>
        /// Index feeds VariationTriangle.UniqueIndex, so two pairs sharing an index are treated as
        /// the same edge end, and an index of 100000 or more lets different edges collide in the
        /// combined key.
        /// </summary>
        private int _index;
        private bool _used;
        private string _name;
        private bool _selected;

        /// <summary>
        /// Creates a new instance of <see cref="ResultCoordinate"/>
        /// </summary>
        public ResultCoordinate()
        {
        }

        /// <summary>
        /// Gets or sets the input coordinate
        /// </summary>
        public InputCoordinate FromCoordinate
        {
            get => _fromCoordinate;
            set
            {
                // Equality is by reference for the class types here, so assigning a new object
                // with equal values still raises PropertyChanged.
                if (_fromCoordinate != value)
                {
                    _fromCoordinate = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the output coordinate
        /// </summary>
        public InputCoordinate ToCoordinate
        {
            get => _toCoordinate;
            set
            {
                if (_toCoordinate != value)
                {
                    _toCoordinate = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the dispplacement coordinat to show in the map
        /// </summary>
        public MapCoordinate MapCoordinate
        {
            get => _mapCoordinate;
            set
            {
                if (_mapCoordinate != value)
                {
                    _mapCoordinate = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets estimation result to compute residual and redundancy
        /// </summary>
        public EstimationResult2D Result
        {
            get => _result;
            set
            {
                if (_result != value)
                {
                    _result = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets standard deviation for transformation
        /// </summary>
        public EstimationInfo EstimationInfo
        {
            get => _estimationInfo;
            set
            {
                if (_estimationInfo != value)
                {
                    _estimationInfo = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets number of the estimation / adjustment
        /// </summary>
        public int Index
        {
            get => _index;
            set
            {
                if (_index != value)
                {
                    _index = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Indicates if the coordinate pair was used in the estimation / adjustment
        /// </summary>
        public bool Used
        {
            get => _used;
            set
            {
                if (_used != value)
                {
                    _used = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Indicates if the coordinate is highlighted (selected) in the spreadsheet or not
        /// </summary>
        public bool IsSelected
        {
            get => _selected;
            set
            {
                if (_selected != value)
                {
                    _selected = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Name of the coordinate, if available, else empty
        /// </summary>
        public string? Name
        {
            get => _name;
            set
            {
                // Ordinal string comparison: a change from null to an empty string counts as a
                // change and notifies.
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Needed for convex hull computation
        /// </summary>
        public double X => FromCoordinate.X;

        /// <summary>
        /// Needed for convex hull computation
        /// </summary>
        public double Y => FromCoordinate.Y;

        /// <summary>
        /// Needed for convex hull computation.
        /// </summary>
        public double[] Position => FromCoordinate.Values;
    }
}
