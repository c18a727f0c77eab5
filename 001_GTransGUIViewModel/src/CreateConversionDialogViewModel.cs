/*
 * Backs a dialog that turns an estimated six-parameter plane transformation into a new coordinate
 * conversion between two coordinate systems. The constructor wraps the transformation in an
 * editable view model and keeps the residual triangles and used coordinates for later.
 * CreateCoordinateConversion reads the current dialog state and builds the conversion with an
 * extent validator taken from the bounding box of the source points. It optionally appends a
 * residual surface built by AddResiduals, and returns a view model only when the conversion passes
 * CorrectConversion. The indexer reports name errors through IDataErrorInfo by checking against
 * the names of all stored conversions.
 */
using GTransCLR;
using GTransGUI.ViewModel.Dialogs;
using MIConvexHull;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;


namespace GTransGUI.ViewModel
{
    public class CreateConversionDialogViewModel : ModalDialogBase, IDataErrorInfo
    {
        #region Constructors

        /// <summary>
        /// The residual triangles and used coordinates are stored as array references. AddResiduals
        /// therefore reads their state at the time it runs, including the residuals in each Result.
        /// </summary>
        public CreateConversionDialogViewModel(IGTServiceProvider serviceProvider, CoordinateSystem fromSystem, CoordinateSystem toSystem, TransformationPlaneSixParameter transformation, ResidualTriangle[] residualTriangles, ResultCoordinate[] usedCoordinates)
        {
            _serviceProvider = serviceProvider;

            _fromSystem = fromSystem;
            _toSystem = toSystem;
            var scVM = new GTransViewModelService()
            {
                DialogService = _serviceProvider.DialogService,
                DatabaseHandler = _serviceProvider.DatabaseHandler,
                Owner = this,
                Settings = _serviceProvider.Settings
            };

            // The dialog edits this wrapped view model, and CreateCoordinateConversion later reads
            // its Values and SixParameterType back.
            TransformationViewModel = GenerateViewModels.Apply(transformation, scVM,null) as TransformationPlaneSixParameterViewModel;

            // Metadata of every stored conversion, used only by the indexer to reject a
            // ConversionName that already exists.
            _allConversions = _serviceProvider.DatabaseHandler.CoordinateConversionsMetaData;
            _residualTriangles = residualTriangles;
            _usedCoordinates = usedCoordinates;
        }
        #endregion
        public string ConversionName
        {
            get { return _conversionName; }
            set
            {
                if (_conversionName != value)
                {
                    _conversionName = value;
                    OnPropertyChanged(nameof(ConversionName));
                }
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged(nameof(Description));
                }
            }
        }

        public bool UseResiduals
        {
            get { return _useResiduals; }
            set
            {
                if (_useResiduals != value)
                {
                    _useResiduals = value;
                    OnPropertyChanged(nameof(UseResiduals));
                }
            }
        }

        public bool StoreInDatabase
        {
            get { return _storeInDatabase; }
            set
            {
                if (_storeInDatabase != value)
                {
                    _storeInDatabase = value;
                    // Turning storage off also clears CreateReport through its setter. That setter
                    // raises its own change notification before the StoreInDatabase notification.
                    if (!_storeInDatabase) CreateReport = false;
                    OnPropertyChanged(nameof(StoreInDatabase));
                }
            }
        }

        public bool CreateReport
        {
            get { return _createReport; }
            set
            {
                if (_createReport != value)
                {
                    _createReport = value;
                    OnPropertyChanged(nameof(CreateReport));
                }
            }
        }


        public TransformationPlaneSixParameterViewModel TransformationViewModel
        {
            get { return _transformationVM; }
            set
            {
                if (_transformationVM != value)
                {
                    _transformationVM = value;
                    OnPropertyChanged(nameof(TransformationViewModel));
                }
            }
        }

        public CoordinateSystem FromSystem
        {
            get { return _fromSystem; }
        }
        public CoordinateSystem ToSystem
        {
            get { return _toSystem; }
        }

        /// <summary>
        /// Returns null when either coordinate system clone is not a CoordinateSystem, or when
        /// CorrectConversion rejects the conversion. Otherwise it returns a view model generated
        /// for the new conversion.
        /// </summary>
        public CoordinateConversionViewModel CreateCoordinateConversion()
        {
            // The values are copied, so later edits in the dialog do not change the transformation
            // stored in the conversion.
            var transformationValues = TransformationViewModel.Values.Clone() as double[];
            var newTransformation = new TransformationPlaneSixParameter("", "", "", false, null, new Uuid()) { Values = transformationValues, SixParameterType = (TransformationPlaneSixParameter.SixParameterTypeEnum)TransformationViewModel.SixParameterType };
            var newFrom = _fromSystem.Clone() as CoordinateSystem;
            var newTo = _toSystem.Clone() as CoordinateSystem;

            if (newTransformation != null && newFrom != null && newTo != null)
            {
                // Bounding box of the source-side points only. With no used coordinates, the
                // minima stay at double.MaxValue and the maxima at double.MinValue.
                double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
                foreach (var c in _usedCoordinates)
                {
                    minX = (c.FromCoordinate.X < minX) ? c.FromCoordinate.X : minX;
                    minY = (c.FromCoordinate.Y < minY) ? c.FromCoordinate.Y : minY;
                    maxX = (c.FromCoordinate.X > maxX) ? c.FromCoordinate.X : maxX;
                    maxY = (c.FromCoordinate.Y > maxY) ? c.FromCoordinate.Y : maxY;
                }
                var extentValidator = new ExtentValidator { Name = "test", MinX = minX, MinY = minY, MaxX = maxX, MaxY = maxY };
                var newConversion = new CoordinateConversion(ConversionName, Description, "", false, null, new Uuid())
                {
                    FromCoordinateSystem = newFrom,
                    ToCoordinateSystem = newTo,
                    FromValidators = new Validator[] { extentValidator },
                };
                // The transformation is added before any residual surface, so the operator list
                // holds the plane transformation first and the surface second.
                newConversion.CoordinateOperators.Add(newTransformation);

                if (UseResiduals)
                {
                    AddResiduals(newConversion, transformationValues);
                }


                var svc = new GTransViewModelService()
                {
                    DialogService = _serviceProvider.DialogService,
                    DatabaseHandler = _serviceProvider.DatabaseHandler,
                    Owner = this,
                    Settings = _serviceProvider.Settings
                };

                

                var cnf = ConversionInformation.MakeConversionInformation();
                // The conversion is wrapped only when CorrectConversion accepts it with a freshly
                // made ConversionInformation.
                if (newConversion.CorrectConversion(cnf)) return GenerateViewModels.Apply(newConversion, svc, null) as CoordinateConversionViewModel;
                return null;

            }

            return null;
        }

        /// <summary>
        /// Builds a residual surface operator from the used points and appends it to the
        /// conversion. Each point is moved into the target frame by the given transformation values
        /// and keeps its residual. The triangles reuse their vertex indices, and the convex hull of
        /// the points becomes a closed outline.
        /// </summary>
        private void AddResiduals(CoordinateConversion conversion, double[] values)
        {
            var coords = new ResidualSurfacePlaneCoordinate[_usedCoordinates.Length];
            int i = 0;
            foreach (var item in _usedCoordinates)
            {
                double a = item.FromCoordinate.X;
                double b = item.FromCoordinate.Y;
                // u keeps the original X because a is overwritten before b is computed. With
                // values {1,0,0,1,10,20}, the point (100,200) maps to (110,220).
                double u = a;
                a = values[4] + values[0] * u + values[1] * b;
                b = values[5] + values[2] * u + values[3] * b;

                // The residual comes from the point's Result VX and VY, which EstimateParameters
                // fills as the measured target minus the transformed source.
                coords[i] = new ResidualSurfacePlaneCoordinate
                {
                    Position = new Vector2<double>(a, b),
                    Residual = new Vector2<double>(item.Result.VX, item.Result.VY)
                };
                i++;
            }


            var triangles = new ResidualSurfacePlaneTriangle[_residualTriangles.Length];
            i = 0;
            foreach (var triangle in _residualTriangles)
            {
                // Vertex indices are copied unchanged, with no remapping to the order of the
                // coords array.
                int v1 = triangle.Vertex1.Index;
                int v2 = triangle.Vertex2.Index;
                int v3 = triangle.Vertex3.Index;
                var newTriangle = new ResidualSurfacePlaneTriangle
                {
                    Indices = new Vector3<int>(v1, v2, v3)
                };
                triangles[i++] = newTriangle;
            }

            var hull = ConvexHull.Create2D(new List<ResultCoordinate>(_usedCoordinates));
            int[] surfaceHull = new int[hull.Result.Count + 1]; // add one for ending on same coordinate
            i = 0;
            foreach (var item in hull.Result)
            {
                surfaceHull[i] = item.Index;
                i++;
            }
            // Closes the ring. With four hull vertices the array has five entries, and the fifth
            // repeats the first.
            surfaceHull[surfaceHull.Length - 1] = surfaceHull[0];

            // The affine string lists the identity in the same order as the six-value Values
            // arrays used here.
            var residualSurface = new ResidualSurfacePlane("Residual surface", "From triangles...", "", false, null, new Uuid())
            {
                AffineTransformation2D = "1.0;0.0;0.0;1.0;0.0;0.0",
                ResidualSurfacePlaneCoordinates = coords,
                ResidualSurfacePlaneTriangles = triangles,
                ResidualSurfacePlaneHull = surfaceHull
            };

            conversion.CoordinateOperators.Add(residualSurface);
        }

        /// <summary>
        /// Validates only ConversionName. An empty property name checks everything, and any other
        /// property name gets null.
        /// </summary>
        public override string this[string propertyName]
        {
            get
            {
                var sb = new StringBuilder();
                // check conversion name
                if (string.IsNullOrEmpty(propertyName) || propertyName == nameof(ConversionName))
                {
                    if (string.IsNullOrEmpty(ConversionName)) sb.Append(Properties.Resource.ErrorNonEmptyName + "\n");
                    // Exact, case-sensitive comparison against every stored conversion name. An
                    // empty name can produce both messages.
                    if (_allConversions.Any(s => s.Name == ConversionName)) sb.Append(Properties.Resource.ErrorUniqueName + "\n");
                }
                // Each message ends with "\n", and the last one is removed.
                if (sb.Length != 0) return sb.Remove(sb.Length - 1, 1).ToString();
                else return null;
            }
        }

        private IGTServiceProvider _serviceProvider;
        private string _conversionName, _description;
        private bool _useResiduals;
        private bool _storeInDatabase;
        private bool _createReport;
        private CoordinateSystem _fromSystem, _toSystem;
        private TransformationPlaneSixParameterViewModel _transformationVM;
        private ResidualTriangle[] _residualTriangles;
        private ResultCoordinate[] _usedCoordinates;
        private ObservableCollection<CoordinateConversionMetaData> _allConversions;


    }
}
