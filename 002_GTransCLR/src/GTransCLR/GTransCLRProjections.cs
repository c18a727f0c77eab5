namespace GTransCLR
{
    /// <summary>
    /// Base of the map projections on an ellipsoid: the ellipsoid and the central meridian.
    /// </summary>
    public abstract class Projection : CoordinateOperator
    {
        private Ellipsoid _ellipsoid;
        private string _centralMeridian;

        protected Projection(string name, string description, string checksum, bool isLocked, int? epsg, Uuid uuid)
            : base(name, description, checksum, isLocked, epsg, uuid)
        {
        }

        public Ellipsoid Ellipsoid
        {
            get { return _ellipsoid; }
            set
            {
                if (_ellipsoid != value)
                {
                    ThrowIfLocked();
                    _ellipsoid = value;
                    OnPropertyChanged("Ellipsoid");
                }
            }
        }

        /// <summary>
        /// Central meridian as "&lt;G|S&gt; &lt;value&gt; &lt;Deg|Gon&gt;", e.g. "G 15 Deg"; G
        /// counts from Greenwich.
        /// </summary>
        public string CentralMeridian
        {
            get { return _centralMeridian; }
            set
            {
                if (_centralMeridian != value)
                {
                    ThrowIfLocked();
                    _centralMeridian = value;
                    OnPropertyChanged("CentralMeridian");
                }
            }
        }
    }

    /// <summary>
    /// Gauss-Krüger (transverse Mercator) projection between latitude/longitude and plane coordinates.
    /// </summary>
    public class GaussProjection : Projection
    {
        private double _falseNorthing;
        private double _falseEasting;
        private double _scaleReductionFactor;

        public GaussProjection(string name, string description, string checksum, bool isLocked, int? epsg, Uuid uuid)
            : base(name, description, checksum, isLocked, epsg, uuid)
        {
        }

        public double FalseNorthing
        {
            get { return _falseNorthing; }
            set
            {
                if (_falseNorthing != value)
                {
                    ThrowIfLocked();
                    _falseNorthing = value;
                    OnPropertyChanged("FalseNorthing");
                }
            }
        }

        public double FalseEasting
        {
            get { return _falseEasting; }
            set
            {
                if (_falseEasting != value)
                {
                    ThrowIfLocked();
                    _falseEasting = value;
                    OnPropertyChanged("FalseEasting");
                }
            }
        }

        /// <summary>
        /// Scale on the central meridian; 1 means no scaling.
        /// </summary>
        public double ScaleReductionFactor
        {
            get { return _scaleReductionFactor; }
            set
            {
                if (_scaleReductionFactor != value)
                {
                    ThrowIfLocked();
                    _scaleReductionFactor = value;
                    OnPropertyChanged("ScaleReductionFactor");
                }
            }
        }
    }

    /// <summary>
    /// Lambert conformal conic projection: two standard parallels, or one when StandardParallel2 is null.
    /// </summary>
    public class LambertProjection : Projection
    {
        private string _latitude;
        private string _standardParallel1;
        private string _standardParallel2;

        public LambertProjection(string name, string description, string checksum, bool isLocked, int? epsg, Uuid uuid)
            : base(name, description, checksum, isLocked, epsg, uuid)
        {
        }

        /// <summary>
        /// Latitude of origin, as "&lt;value&gt; &lt;Deg|Gon&gt;".
        /// </summary>
        public string Latitude
        {
            get { return _latitude; }
            set
            {
                if (_latitude != value)
                {
                    ThrowIfLocked();
                    _latitude = value;
                    OnPropertyChanged("Latitude");
                }
            }
        }

        /// <summary>
        /// First standard parallel, as "&lt;value&gt; &lt;Deg|Gon&gt;".
        /// </summary>
        public string StandardParallel1
        {
            get { return _standardParallel1; }
            set
            {
                if (_standardParallel1 != value)
                {
                    ThrowIfLocked();
                    _standardParallel1 = value;
                    OnPropertyChanged("StandardParallel1");
                }
            }
        }

        /// <summary>
        /// Second standard parallel, as "&lt;value&gt; &lt;Deg|Gon&gt;", or null.
        /// </summary>
        public string StandardParallel2
        {
            get { return _standardParallel2; }
            set
            {
                if (_standardParallel2 != value)
                {
                    ThrowIfLocked();
                    _standardParallel2 = value;
                    OnPropertyChanged("StandardParallel2");
                }
            }
        }
    }

    /// <summary>
    /// Normal Mercator projection on the ellipsoid, scaled by ScaleReductionFactor or, when that is null, true at StandardParallel.
    /// </summary>
    public class MercatorProjection : Projection
    {
        private string _standardParallel;
        private double? _scaleReductionFactor;

        public MercatorProjection(string name, string description, string checksum, bool isLocked, int? epsg, Uuid uuid)
            : base(name, description, checksum, isLocked, epsg, uuid)
        {
        }

        /// <summary>
        /// Standard parallel, as "&lt;value&gt; &lt;Deg|Gon&gt;", used when ScaleReductionFactor is null.
        /// </summary>
        public string StandardParallel
        {
            get { return _standardParallel; }
            set
            {
                if (_standardParallel != value)
                {
                    ThrowIfLocked();
                    _standardParallel = value;
                    OnPropertyChanged("StandardParallel");
                }
            }
        }

        public double? ScaleReductionFactor
        {
            get { return _scaleReductionFactor; }
            set
            {
                if (!_scaleReductionFactor.Equals(value))
                {
                    ThrowIfLocked();
                    _scaleReductionFactor = value;
                    OnPropertyChanged("ScaleReductionFactor");
                }
            }
        }
    }

    /// <summary>
    /// Stereographic projection on the ellipsoid: polar (north or south), equatorial or tilted (oblique); Autocode takes the aspect from LatitudeOfOrigin.
    /// </summary>
    public class StereographicProjection : Projection
    {
        private ProjectionAspectEnum _projectionAspect;
        private string _latitudeOfOrigin;
        private string _standardParallel;
        private double? _scaleReductionFactor;

        public StereographicProjection(string name, string description, string checksum, bool isLocked, int? epsg, Uuid uuid)
            : base(name, description, checksum, isLocked, epsg, uuid)
        {
        }

        /// <summary>
        /// The view model casts these by number: keep the values.
        /// </summary>
        public enum ProjectionAspectEnum
        {
            Autocode = 0,
            North = 1,
            South = 2,
            Equatorial = 3,
            Tilted = 4
        }

        public ProjectionAspectEnum ProjectionAspect
        {
            get { return _projectionAspect; }
            set
            {
                if (_projectionAspect != value)
                {
                    ThrowIfLocked();
                    _projectionAspect = value;
                    OnPropertyChanged("ProjectionAspect");
                }
            }
        }

        /// <summary>
        /// Latitude of origin, as "&lt;value&gt; &lt;Deg|Gon&gt;".
        /// </summary>
        public string LatitudeOfOrigin
        {
            get { return _latitudeOfOrigin; }
            set
            {
                if (_latitudeOfOrigin != value)
                {
                    ThrowIfLocked();
                    _latitudeOfOrigin = value;
                    OnPropertyChanged("LatitudeOfOrigin");
                }
            }
        }

        /// <summary>
        /// Parallel of true scale of a polar aspect, as "&lt;value&gt; &lt;Deg|Gon&gt;", used when ScaleReductionFactor is null.
        /// </summary>
        public string StandardParallel
        {
            get { return _standardParallel; }
            set
            {
                if (_standardParallel != value)
                {
                    ThrowIfLocked();
                    _standardParallel = value;
                    OnPropertyChanged("StandardParallel");
                }
            }
        }

        public double? ScaleReductionFactor
        {
            get { return _scaleReductionFactor; }
            set
            {
                if (!_scaleReductionFactor.Equals(value))
                {
                    ThrowIfLocked();
                    _scaleReductionFactor = value;
                    OnPropertyChanged("ScaleReductionFactor");
                }
            }
        }
    }

    /// <summary>
    /// Spherical (pseudo) Mercator projection on a sphere of radius EarthRadius.
    /// </summary>
    public class WebMercator : CoordinateOperator
    {
        private double _earthRadius;

        public WebMercator(string name, string description, string checksum, bool isLocked, int? epsg, Uuid uuid)
            : base(name, description, checksum, isLocked, epsg, uuid)
        {
        }

        /// <summary>
        /// Radius of the sphere in metres.
        /// </summary>
        public double EarthRadius
        {
            get { return _earthRadius; }
            set
            {
                if (_earthRadius != value)
                {
                    ThrowIfLocked();
                    _earthRadius = value;
                    OnPropertyChanged("EarthRadius");
                }
            }
        }
    }
}
