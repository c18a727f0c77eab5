/*
 * Gathers the name, description, target file and options for exporting an estimated six-parameter
 * plane transformation as a coordinate conversion. The constructor wraps the transformation in a
 * view model. CreateCoordinateConversion copies the transformation's values and both coordinate
 * systems, and limits the conversion to the extent of the used points' source coordinates. If
 * UseResiduals is set, it also appends a residual surface built from the used points, the residual
 * triangles and their convex hull. The finished conversion must pass CorrectConversion before it
 * becomes a CoordinateConversionViewModel; otherwise the result is null. SelectFilename remembers
 * the chosen folder in user settings, and the indexer checks the conversion name.
 */
using GTransCLR;
using GTransGUI.ViewModel;
using GTransGUI.ViewModel.Dialogs;
using Properties;
using MIConvexHull;
using MvvmDialogs.FrameworkDialogs.SaveFile;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Input;
using System.Text;

namespace GTransGUI.ViewModel
{
    public class ExportConversionDialogViewModel : ModalDialogBase, System.ComponentModel.IDataErrorInfo
    {
        private IGTServiceProvider _serviceProvider;
        private string _conversionName;
        private string _description;
        private string _filename;
        private bool _useResiduals;
        private bool _createReport;
        private bool _exportWithFullPrecision;
        private CoordinateSystem _fromSystem;
        private CoordinateSystem _toSystem;
        private TransformationPlaneSixParameterViewModel _transformationVM;
        private ResidualTriangle[] _residualTriangles;
        private ResultCoordinate[] _usedCoordinates;
        private RelayCommand _selectFilenameCommand;

        public ExportConversionDialogViewModel(IGTServiceProvider serviceProvider, CoordinateSystem fromSystem,
            CoordinateSystem toSystem, TransformationPlaneSixParameter transformation, ResidualTriangle[] residualTriangles, ResultCoordinate[] usedCoordinates)
        {
            this._serviceProvider = serviceProvider;
            this._fromSystem = fromSystem;
            this._toSystem = toSystem;
            GTransViewModelService vms = new GTransViewModelService()
            {
                DialogService = _serviceProvider.DialogService,
                DatabaseHandler = _serviceProvider.DatabaseHandler,
                Owner = this,
                Settings = _serviceProvider.Settings
            };
            // The 'as' cast yields null if GenerateViewModels.Apply returns some other view model
            // type, and then TransformationViewModel stays null.
            this.TransformationViewModel = GenerateViewModels.Apply(transformation, vms) as TransformationPlaneSixParameterViewModel;
            this._residualTriangles = residualTriangles;
            this._usedCoordinates = usedCoordinates;
            // The field starts as false, so this assignment raises a notice and makes full
            // precision the default.
            ExportWithFullPrecision = true;
        }

        public string ConversionName
        {
            get
            {
                return _conversionName;
            }

            set
            {
                if (this._conversionName != value)
                {
                    this._conversionName = value;
                    OnPropertyChanged("ConversionName");
                }
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        public bool UseResiduals
        {
            get
            {
                return _useResiduals;
            }
            set
            {
                if (_useResiduals != value)
                {
                    _useResiduals = value;
                    OnPropertyChanged("UseResiduals");
                }
            }
        }

        public bool ExportWithFullPrecision
        {
            get
            {
                return _exportWithFullPrecision;
            }
            set
            {
                if (_exportWithFullPrecision != value)
                {
                    _exportWithFullPrecision = value;
                    OnPropertyChanged("ExportWithFullPrecision");
                }
            }
        }

        public bool CreateReport
        {
            get
            {
                return _createReport;
            }
            set
            {
                if (_createReport != value)
                {
                    _createReport = value;
                    OnPropertyChanged("CreateReport");
                }
            }
        }

        public string Filename
        {
            get
            {
                return _filename;
            }
            set
            {
                if (_filename != value)
                {
                    _filename = value;
                    OnPropertyChanged("Filename");
                }
            }
        }

        public ICommand SelectFilenameCommand
        {
            get
            {
                if (_selectFilenameCommand == null)
                {
                    // The command can always execute, and its parameter is ignored.
                    _selectFilenameCommand = new RelayCommand(
                        param => this.SelectFilename(), param => true);
                }
                return _selectFilenameCommand;
            }
        }

        private void SelectFilename()
        {
            var settings = new SaveFileDialogSettings
            {
                Title = ResourceKeys.CreateNew,
                Filter = ResourceKeys.ImportConversionsFiles,
                OverwritePrompt = true,
                FilterIndex = 0,
                InitialDirectory = _serviceProvider.Settings.UserSettings.EstimationExportDirectory
            };
            // If the remembered export folder no longer exists, the dialog opens in the
            // application's data path instead.
            if (!Directory.Exists(settings.InitialDirectory))
            {
                settings.InitialDirectory = _serviceProvider.Settings.AppSettings.DataPath;
            }
            var result = _serviceProvider.DialogService.ShowSaveFileDialog(this, settings);
            // The dialog result is a nullable bool. Only an explicit true sets Filename, so
            // cancelling or closing keeps the previous name.
            if (result.HasValue && result.Value)
            {
                Filename = settings.FileName;
                // The chosen file's folder becomes the next starting folder, and the settings are
                // written at once.
                _serviceProvider.Settings.UserSettings.EstimationExportDirectory = Path.GetDirectoryName(Filename);
                _serviceProvider.Settings.Save();
            }
        }

        public TransformationPlaneSixParameterViewModel TransformationViewModel
        {
            get
            {
                return _transformationVM;
            }
            set
            {
                if (this._transformationVM != value)
                {
                    this._transformationVM = value;
                    OnPropertyChanged("TransformationViewModel");
                }
            }
        }

        public CoordinateSystem FromSystem
        {
            get
            {
                return _fromSystem;
            }
        }
        
        public CoordinateSystem ToSystem
        {
            get
            {
                return _toSystem;
            }
        }

        public CoordinateConversionViewModel CreateCoordinateConversion()
        {
            // The values are cloned so the exported transformation does not share its array with
            // the view model still bound to the dialog.
            double[] values = TransformationViewModel.Values.Clone() as double[];
            // SixParameterType is cast to the library enum by its numeric value.
            TransformationPlaneSixParameter transformation = new TransformationPlaneSixParameter()
            {
                Values = values,
                SixParameterType = (TransformationPlaneSixParameter.SixParameterTypeEnum)TransformationViewModel.SixParameterType
            };

            // If either clone is not a CoordinateSystem, 'as' yields null and the method returns
            // null without building anything.
            CoordinateSystem fromSystem = _fromSystem.Clone() as CoordinateSystem;
            CoordinateSystem toSystem = _toSystem.Clone() as CoordinateSystem;
            if (transformation != null && fromSystem != null && toSystem != null)
            {
                // The bounds start inverted, so the first point sets all four. With no used points
                // they stay inverted, with the minimums at double.MaxValue.
                double minX = double.MaxValue;
                double minY = double.MaxValue;
                double maxX = double.MinValue;
                double maxY = double.MinValue;

                foreach (var coord in _usedCoordinates)
                {
                    minX = coord.FromCoordinate.X < minX ? coord.FromCoordinate.X : minX;
                    minY = coord.FromCoordinate.Y < minY ? coord.FromCoordinate.Y : minY;
                    maxX = coord.FromCoordinate.X > maxX ? coord.FromCoordinate.X : maxX;
                    maxY = coord.FromCoordinate.Y > maxY ? coord.FromCoordinate.Y : maxY;
                }

                // The extent comes from source coordinates only. For example, points (10,5) and
                // (20,1) give MinX 10, MinY 1, MaxX 20 and MaxY 5.
                ExtentValidator validator = new ExtentValidator()
                {
                    Name = "test",
                    MinX = minX,
                    MinY = minY,
                    MaxX = maxX,
                    MaxY = maxY
                };

                CoordinateConversion conversion = new CoordinateConversion(ConversionName, Description)
                {
                    FromCoordinateSystem = fromSystem,
                    ToCoordinateSystem = toSystem,
                    FromValidators = new Validator[] { validator }
                };
                // The transformation is added first. The residual surface, when requested, comes
                // after it in CoordinateOperators.
                conversion.CoordinateOperators.Add(transformation);

                if (UseResiduals)
                {
                    AddResiduals(conversion, values);
                }

                GTransViewModelService vms = new GTransViewModelService()
                {
                    DialogService = _serviceProvider.DialogService,
                    DatabaseHandler = _serviceProvider.DatabaseHandler,
                    Owner = this,
                    Settings = _serviceProvider.Settings
                };

                // A conversion that fails CorrectConversion yields null, so callers must handle a
                // null result.
                ConversionInformation information = ConversionInformation.MakeConversionInformation();
                if (conversion.CorrectConversion(information))
                {
                    return GenerateViewModels.Apply(conversion, vms) as CoordinateConversionViewModel;
                }
                else
                {
                    // something goes wrong..
                    return null;
                }
            }
            else
            {
                // something goes wrong...
                return null;
            }
        }

        /// <summary>
        /// Builds a residual surface and appends it to the conversion. Point positions are the
        /// source points mapped through the transformation values, and residuals are each point's
        /// (VX, VY). Triangles refer to the points by index, and the hull is a closed ring of point
        /// indices.
        /// </summary>
        private void AddResiduals(CoordinateConversion conversion, double[] values)
        {
            // ResidualSurfacePlaneCoordinates
            ResidualSurfacePlaneCoordinate[] planeCoordinates = new ResidualSurfacePlaneCoordinate[_usedCoordinates.Length];
            int index = 0;
            double x = 0.0;
            double y = 0.0;
            foreach (ResultCoordinate coord in _usedCoordinates)
            {
                x = coord.FromCoordinate.X;
                y = coord.FromCoordinate.Y;
                // calculate toX, toY
                double noX = x;
                double noY = y;

                // With values [a, b, c, d, tx, ty], x' = tx + a·x + b·y and y' = ty + c·x + d·y.
                // For example, [1,0,0,1,100,200] maps (10,20) to (110,220), so the positions lie
                // in the target system.
                x = values[4] + values[0] * noX + values[1] * noY;
                y = values[5] + values[2] * noX + values[3] * noY;

                // This array follows the order of _usedCoordinates. The triangles below refer to
                // points by their vertices' Index, so those indices only match if they equal
                // positions in this array.
                planeCoordinates[index] = new ResidualSurfacePlaneCoordinate()
                {
                    Position = new Vector2<double>(x, y),
                    Residual = new Vector2<double>(coord.Result.VX, coord.Result.VY)
                };
                ++index;
            }

            // ResidualSurfacePlaneTriangles
            ResidualSurfacePlaneTriangle[] triangles = new ResidualSurfacePlaneTriangle[_residualTriangles.Count()];
            index = 0;
            foreach (var tr in _residualTriangles)
            {
                int i1 = tr.Vertex1.Index;
                int i2 = tr.Vertex2.Index;
                int i3 = tr.Vertex3.Index;
                ResidualSurfacePlaneTriangle triangle = new ResidualSurfacePlaneTriangle()
                {
                    Indices = new Vector3<int>(i1, i2, i3)
                };
                triangles[index++] = triangle;
            }

            // REsidualSurfacePlane
            var convexHull = ConvexHull.Create2D(_usedCoordinates, 1e-10);

            // One extra slot lets the first index repeat at the end to close the ring, so hull 3,
            // 7, 1 becomes 3, 7, 1, 3.
            int[] hull = new int[convexHull.Result.Count + 1];
            index = 0;
            foreach (var result in convexHull.Result)
            {
                hull[index] = result.Index;
                index++;
            }
            hull[hull.Length - 1] = hull[0];
            // The surface's own six affine values are 1, 0, 0, 1, 0, 0, because the positions
            // above were already mapped through the transformation.
            ResidualSurfacePlane plane = new ResidualSurfacePlane("Residual surface", "From triangles...")
            {
                AffineTransformation2D = "1.0;0.0;0.0;1.0;0.0;0.0",
                ResidualSurfacePlaneCoordinates = planeCoordinates,
                ResidualSurfacePlaneTriangles = triangles,
                ResidualSurfacePlaneHull = hull
            };

            conversion.CoordinateOperators.Add(plane);

        }


        // Returns an error string for the specified property name, or an empty string if there is no error.  
        public override string this[string propertyName]
        {
            get
            {
                StringBuilder errorMsg = new StringBuilder();
                // An empty or null property name asks for every rule, and ConversionName is the
                // only property with a rule.
                if (string.IsNullOrEmpty(propertyName) || propertyName == "ConversionName")
                {
                    if (string.IsNullOrEmpty(ConversionName))
                    {
                        errorMsg.Append(Resource.ErrorNonEmptyName + "\n");
                    }
                }
                if (errorMsg.Length > 0)
                {
                    // The message ends with "\n", which is dropped before it is returned, and null
                    // means no error.
                    return errorMsg.Remove(errorMsg.Length - 1, 1).ToString();
                }
                return null;
            }
        }

    }
}
