namespace GTransCLR
{
    /// <summary>
    /// Plane operator defined by a residual surface: 2D residuals at already transformed positions,
    /// triangles over them and a closed hull of coordinate indices.
    /// </summary>
    public class ResidualSurfacePlane : CoordinateOperator
    {
        private string _affineTransformation2D;
        private ResidualSurfacePlaneCoordinate[] _residualSurfacePlaneCoordinates;
        private ResidualSurfacePlaneTriangle[] _residualSurfacePlaneTriangles;
        private int[] _residualSurfacePlaneHull;

        public ResidualSurfacePlane(string name, string description, string checksum, bool isLocked, int? epsg, Uuid uuid)
            : base(name, description, checksum, isLocked, epsg, uuid)
        {
        }

        public ResidualSurfacePlane(string name, string description)
            : this(name, description, "", false, null, new Uuid())
        {
        }

        /// <summary>
        /// The six values "a0;a1;a2;a3;tx;ty" of an affine transformation.
        /// </summary>
        public string AffineTransformation2D
        {
            get { return _affineTransformation2D; }
            set
            {
                if (_affineTransformation2D != value)
                {
                    ThrowIfLocked();
                    _affineTransformation2D = value;
                    OnPropertyChanged("AffineTransformation2D");
                }
            }
        }

        public ResidualSurfacePlaneCoordinate[] ResidualSurfacePlaneCoordinates
        {
            get { return _residualSurfacePlaneCoordinates; }
            set
            {
                if (_residualSurfacePlaneCoordinates != value)
                {
                    ThrowIfLocked();
                    _residualSurfacePlaneCoordinates = value;
                    OnPropertyChanged("ResidualSurfacePlaneCoordinates");
                }
            }
        }

        public ResidualSurfacePlaneTriangle[] ResidualSurfacePlaneTriangles
        {
            get { return _residualSurfacePlaneTriangles; }
            set
            {
                if (_residualSurfacePlaneTriangles != value)
                {
                    ThrowIfLocked();
                    _residualSurfacePlaneTriangles = value;
                    OnPropertyChanged("ResidualSurfacePlaneTriangles");
                }
            }
        }

        /// <summary>
        /// Indices into the coordinates, the first repeated at the end.
        /// </summary>
        public int[] ResidualSurfacePlaneHull
        {
            get { return _residualSurfacePlaneHull; }
            set
            {
                if (_residualSurfacePlaneHull != value)
                {
                    ThrowIfLocked();
                    _residualSurfacePlaneHull = value;
                    OnPropertyChanged("ResidualSurfacePlaneHull");
                }
            }
        }
    }

    /// <summary>
    /// A position of a plane residual surface and its residual (X, Y).
    /// </summary>
    public class ResidualSurfacePlaneCoordinate
    {
        private Vector2<double> _position;
        private Vector2<double> _residual;

        public Vector2<double> Position { get { return _position; } set { _position = value; } }

        public Vector2<double> Residual { get { return _residual; } set { _residual = value; } }
    }

    /// <summary>
    /// A triangle of a plane residual surface: three indices into its coordinates.
    /// </summary>
    public class ResidualSurfacePlaneTriangle
    {
        private Vector3<int> _indices;

        public Vector3<int> Indices { get { return _indices; } set { _indices = value; } }
    }

    /// <summary>
    /// A position of a height residual surface and its height residual.
    /// </summary>
    public class ResidualSurfaceHeightCoordinate
    {
        private Vector2<double> _position;
        private double _residual;

        public Vector2<double> Position { get { return _position; } set { _position = value; } }

        public double Residual { get { return _residual; } set { _residual = value; } }
    }

    /// <summary>
    /// A triangle of a height residual surface: three indices into its coordinates.
    /// </summary>
    public class ResidualSurfaceHeightTriangle
    {
        private Vector3<int> _indices;

        public Vector3<int> Indices { get { return _indices; } set { _indices = value; } }
    }
}
