/*
 * Supplies the commands that add one new coordinate operator to the conversion held in
 * CoordinateConversionVM. Each command object is created on first read and can execute only while
 * a conversion is set and not locked. Each add method either builds an operator with default
 * parameters or asks the user to pick a geoid model or an existing conversion, then hands the
 * operator to AddCoordinateOperator. That method inserts it into the conversion's model list right
 * after the selected child, or appends it when nothing is selected, then selects and expands the
 * matching child view model. CoordinateConversionVM must be assigned before any command runs.
 */
using System.Collections.Generic;
using System.Windows.Input;

namespace GTransGUI.ViewModel.CoordinateConversionCreate
{
    public class CoordinateOperatorCommands: ViewModelBase
    {
        /// <summary>
        /// This is the conversion that new operators go into, and whether it is set and unlocked
        /// gates every command here.
        /// </summary>
        private CoordinateConversionViewModel _coordinateConversionVM;
        // Explicit reference to view model service.
        private GTransViewModelService _viewModelService;

        private RelayCommand _addGeoidModelCommand;
        /// <summary>
        /// The service is fixed at construction, while CoordinateConversionVM is assigned later by
        /// the owning workspace.
        /// </summary>
        public CoordinateOperatorCommands(GTransViewModelService viewModelService)
        {
            // The service is kept only to pass to the selection dialogs for geoid models and
            // conversions.
            _viewModelService = viewModelService;
        }
        public CoordinateConversionViewModel CoordinateConversionVM
        {
            get => _coordinateConversionVM;
            set
            {
                // The change check avoids a repeated property notice when the same conversion is
                // assigned again.
                if (_coordinateConversionVM != value)
                {
                    _coordinateConversionVM = value;
                    OnPropertyChanged(nameof(CoordinateConversionVM), false);
                }
            }
        }

        /// <summary>
        /// The operator is added to the model, not to ChildOperators. The child view models are
        /// then read back by index to select and expand the new one.
        /// </summary>
        private void AddCoordinateOperator(GTransCLR.CoordinateOperator coordinateOperator)
        {
            var children = CoordinateConversionVM.ChildOperators;
            CoordinateOperatorViewModel selectedOperator = null;
            // The children mirror the model's operators one to one. insertIndex ends one past the
            // selected child: if the second child (index 1) is selected, the loop stops with
            // insertIndex 2. That puts the new operator right after the selected one.
            int insertIndex = 1; // One past the selected child.
            // Children are scanned in order and the first selected one wins. If none is selected,
            // insertIndex goes unused.
            foreach (var childOperator in children)
            {
                if (childOperator.IsSelected)
                {
                    selectedOperator = childOperator;
                    break;
                }
                ++insertIndex;
            }
            // When the last child is the selected one, insertIndex equals the child count, so the
            // insert lands at the end of the model list.
            if (selectedOperator != null)
            {
                CoordinateConversionVM.CoordinateConversion.CoordinateOperators.Insert(
                    insertIndex, coordinateOperator);
                // This read assumes ChildOperators has been updated by the model insert, so the
                // new operator's view model is at the same index.
                CoordinateConversionVM.ChildOperators[insertIndex].IsSelected = true;
                CoordinateConversionVM.ChildOperators[insertIndex].IsExpanded = true;
            }
            else
            {
                // With no selection the operator goes to the end of the model list. Both later
                // calls take the last child view model as the new one, once for each flag.
                CoordinateConversionVM.CoordinateConversion.CoordinateOperators.Add(coordinateOperator);
                CoordinateConversionVM.GetLastCoordinateOperatorViewModel().IsSelected = true;
                CoordinateConversionVM.GetLastCoordinateOperatorViewModel().IsExpanded = true;
            }
        }

        private RelayCommand _addGaussProjectionCommand;
        /// <summary>
        /// Created on first read. Later reads return the same cached command object.
        /// </summary>
        public ICommand AddCartesianConversionCommand
        {
            get
            {
                if (_addCartesianConversionCommand == null)
                {
                    // Every command in this class uses this same CanExecute test: a conversion
                    // must be present and unlocked.
                    _addCartesianConversionCommand = new RelayCommand(
                        param => AddCartesianConversion(),
                        param => CoordinateConversionVM != null && !CoordinateConversionVM.IsLocked
                    );
                }
                return _addCartesianConversionCommand;
            }
        }

        private void AddCartesianConversion()
        {
            // A cartesian conversion gets no parameters, so it is added as constructed.
            var cartesianConversion = new GTransCLR.CartesianConversion(
                "", "", "", false, null, new GTransCLR.Uuid(0, 0));
            AddCoordinateOperator(cartesianConversion);
        }

        public ICommand AddGaussProjectionCommand
        {
            get
            {
                if (_addGaussProjectionCommand == null)
                {
                    _addGaussProjectionCommand = new RelayCommand(
                        param => AddGaussProjection(),
                        param => CoordinateConversionVM != null && !CoordinateConversionVM.IsLocked
                    );
                }
                return _addGaussProjectionCommand;
            }
        }

        private void AddGaussProjection()
        {
            GTransCLR.GaussProjection gaussProjection = new GTransCLR.GaussProjection(
                "", "", "", false, null, new GTransCLR.Uuid(0, 0));
            // The central meridian uses the offset, value and unit text form that the central
            // meridian editor parses, here a G offset with zero degrees.
            gaussProjection.CentralMeridian = "G 0 Deg";
            gaussProjection.FalseEasting = 0;
            gaussProjection.FalseNorthing = 0;
            // Zero false easting and northing with a scale factor of 1 apply no shift and no
            // scaling until the user edits them.
            gaussProjection.ScaleReductionFactor = 1;
            AddCoordinateOperator(gaussProjection);
        }

        private RelayCommand _addMercatorProjectionCommand;
        public ICommand AddMercatorProjectionCommand
        {
            get
            {
                if (_addMercatorProjectionCommand == null)
                {
                    _addMercatorProjectionCommand = new RelayCommand(
                        param => AddMercatorProjection(),
                        param => CoordinateConversionVM != null && !CoordinateConversionVM.IsLocked
                    );
                }
                return _addMercatorProjectionCommand;
            }
        }

        private void AddMercatorProjection()
        {
            // Mercator shares the Gauss default central meridian and scale factor of 1.
            GTransCLR.MercatorProjection mercatorProjection = new GTransCLR.MercatorProjection("", "", "", false, null, new GTransCLR.Uuid(0, 0));
            mercatorProjection.CentralMeridian = "G 0 Deg";
            mercatorProjection.ScaleReductionFactor = 1;
            // No standard parallel is given; the value is left null rather than set to an angle.
            mercatorProjection.StandardParallel = null;
            AddCoordinateOperator(mercatorProjection);
        }

        private RelayCommand _addLambertProjectionCommand;
        public ICommand AddLambertProjectionCommand
        {
            get
            {
                if (_addLambertProjectionCommand == null)
                {
                    _addLambertProjectionCommand = new RelayCommand(
                        param => AddLambertProjection(),
                        param => CoordinateConversionVM != null && !CoordinateConversionVM.IsLocked
                    );
                }
                return _addLambertProjectionCommand;
            }
        }

        private void AddLambertProjection()
        {
            GTransCLR.LambertProjection lambertProjection = new GTransCLR.LambertProjection("", "", "", false, null, new GTransCLR.Uuid(0, 0));
            lambertProjection.CentralMeridian = "G 0 Deg";
            // Latitudes are value-and-unit text with no offset letter, the form the angle editor
            // accepts. The second standard parallel is left null.
            lambertProjection.StandardParallel1 = "62 Deg";
            lambertProjection.StandardParallel2 = null;
            lambertProjection.Latitude = "0 Deg";
            AddCoordinateOperator(lambertProjection);
        }

        private RelayCommand _addStereographicProjection;
        public ICommand AddStereographicProjectionCommand
        {
            get
            {
                if (_addStereographicProjection == null)
                {
                    _addStereographicProjection = new RelayCommand(
                        param => AddStereographicProjection(),
                        param => CoordinateConversionVM != null && !CoordinateConversionVM.IsLocked
                    );
                }
                return _addStereographicProjection;
            }
        }

        private void AddStereographicProjection()
        {
            var stereographicProjection = new GTransCLR.StereographicProjection(
                "", "", "", false, null, new GTransCLR.Uuid(0, 0));
            // The aspect starts as Autocode and the latitude of origin as 90 Deg. Angles use the
            // same text forms as the other projections.
            stereographicProjection.ProjectionAspect = GTransCLR.StereographicProjection.ProjectionAspectEnum.Autocode;
            stereographicProjection.CentralMeridian = "G 0 Deg";
            stereographicProjection.StandardParallel = "0 Deg";
            stereographicProjection.LatitudeOfOrigin = "90 Deg";
            AddCoordinateOperator(stereographicProjection);
        }

        private RelayCommand _addWebMercatorProjection;
        public ICommand AddWebMercatorProjectionCommand
        {
            get
            {
                if (_addWebMercatorProjection == null)
                {
                    _addWebMercatorProjection = new RelayCommand(
                        param => AddWebMercatorProjection(),
                        param => CoordinateConversionVM != null && !CoordinateConversionVM.IsLocked
                    );
                }
                return _addWebMercatorProjection;
            }
        }

        private void AddWebMercatorProjection()
        {
            // Web Mercator gets no parameters after construction.
            GTransCLR.WebMercator webMercatorProjection = new GTransCLR.WebMercator(
                "", "", "", false, null, new GTransCLR.Uuid(0, 0));
            AddCoordinateOperator(webMercatorProjection);
        }

        public ICommand AddGeoidModelCommand
        {
            get
            {
                if (_addGeoidModelCommand == null)
                {
                    _addGeoidModelCommand = new RelayCommand(
                        param => AddGeoidModel(),
                        param => CoordinateConversionVM != null && !CoordinateConversionVM.IsLocked
                    );
                }
                return _addGeoidModelCommand;
            }
        }

        /// <summary>
        /// Unlike the fixed-default commands, this one and AddCoordinateConversion depend on a user
        /// choice and may add nothing.
        /// </summary>
        private void AddGeoidModel()
        {
            // A null result adds nothing and leaves the selection as it was.
            var selectedGeoidModel = UserSelect.SelectGeoidModel(_viewModelService, true);
            if (selectedGeoidModel != null)
            {
                // The model operator wrapped by the selection goes into the conversion, not the
                // selection view model itself.
                AddCoordinateOperator(selectedGeoidModel.GeoidModel);
            }
        }

        private RelayCommand _addTransformationHeightInclinedPlane;
        private RelayCommand _addTransformationHeightPolynomial;
        private RelayCommand _addTransformationPlaneSixParameter;
        private RelayCommand _addTransformationPlanePolynomial;
        private RelayCommand _addTransformation3DSimilarity;
        private RelayCommand _addCartesianConversionCommand;

        public ICommand AddTransformationHeightInclinedPlaneCommand
        {
            get
            {
                if (_addTransformationHeightInclinedPlane == null)
                {
                    _addTransformationHeightInclinedPlane = new RelayCommand(
                        param => AddTransformationHeightInclinedPlane(),
                        param => CoordinateConversionVM != null && !CoordinateConversionVM.IsLocked
                    );
                }
                return _addTransformationHeightInclinedPlane;
            }
        }
        private void AddTransformationHeightInclinedPlane()
        {
            var transformationHeightInclinedPlane = new GTransCLR.TransformationHeightInclinedPlane(
                "", "", "", false, null, new GTransCLR.Uuid(0, 0));
            // The plane starts with a normal along the z axis, (0, 0, 1), and an offset of 0.
            transformationHeightInclinedPlane.Normal = new GTransCLR.Vector3<double>(0, 0, 1);
            transformationHeightInclinedPlane.Offset = 0.0;
            AddCoordinateOperator(transformationHeightInclinedPlane);
        }

        public ICommand AddTransformationHeightPolynomialCommand
        {
            get
            {
                if (_addTransformationHeightPolynomial == null)
                {
                    _addTransformationHeightPolynomial = new RelayCommand(
                        param => AddTransformationHeightPolynomial(),
                        param => CoordinateConversionVM != null && !CoordinateConversionVM.IsLocked
                    );
                }
                return _addTransformationHeightPolynomial;
            }
        }

        private void AddTransformationHeightPolynomial()
        {
            // Degrees 0 is paired with a one-element coefficient array whose element is 0, since
            // C# zero-fills new arrays, and with a division constant of 1.
            var transformationHeightPolynomial = new GTransCLR.TransformationHeightPolynomial(
                "", "", "", false, null, new GTransCLR.Uuid(0, 0))
            {
                Degrees = 0,
                Coefficients = new double[1],
                DivisionConstant = 1.0,
                Translation = new GTransCLR.Vector2<double>(0, 0)
            };
            AddCoordinateOperator(transformationHeightPolynomial);
        }

        public ICommand AddTransformationPlaneSixParameterCommand
        {
            get
            {
                if (_addTransformationPlaneSixParameter == null)
                {
                    _addTransformationPlaneSixParameter = new RelayCommand(
                        param => AddTransformationPlaneSixParameter(),
                        param => CoordinateConversionVM != null && !CoordinateConversionVM.IsLocked
                    );
                }
                return _addTransformationPlaneSixParameter;
            }
        }

        private void AddTransformationPlaneSixParameter()
        {
            var transformationPlaneSixParameter = new GTransCLR.TransformationPlaneSixParameter(
                "", "", "", false, null, new GTransCLR.Uuid(0, 0))
            {
                Values = new double[] { 1, 0, 0, 1, 0, 0 },
                SixParameterType = GTransCLR.TransformationPlaneSixParameter.SixParameterTypeEnum.Affine
            };
            AddCoordinateOperator(transformationPlaneSixParameter);
        }

        public ICommand AddTransformationPlanePolynomialCommand
        {
            get
            {
                if (_addTransformationPlanePolynomial == null)
                {
                    _addTransformationPlanePolynomial = new RelayCommand(
                        param => AddTransformationPlanePolynomial(),
                        param => CoordinateConversionVM != null && !CoordinateConversionVM.IsLocked
                    );
                }
                return _addTransformationPlanePolynomial;
            }
        }

        private void AddTransformationPlanePolynomial()
        {
            // This has the same starting shape as the height polynomial, with separate one-element
            // A and B coefficient arrays.
            var transformationPlanePolynomial = new GTransCLR.TransformationPlanePolynomial(
                "", "", "", false, null, new GTransCLR.Uuid(0, 0))
            {
                Degrees = 0,
                ACoefficients = new double[1],
                BCoefficients = new double[1],
                DivisionConstant = 1.0,
                Translation = new GTransCLR.Vector2<double>(0, 0)
            };
            AddCoordinateOperator(transformationPlanePolynomial);
        }

        public ICommand AddTransformation3DSimilarityCommand
        {
            get
            {
                if (_addTransformation3DSimilarity == null)
                {
                    _addTransformation3DSimilarity = new RelayCommand(
                        param => AddTransformation3DSimilarity(),
                        param => CoordinateConversionVM != null && !CoordinateConversionVM.IsLocked
                    );
                }
                return _addTransformation3DSimilarity;
            }
        }

        private void AddTransformation3DSimilarity()
        {
            var transformation3DSimilarity = new GTransCLR.Transformation3DSimilarity(
                "", "", "", false, null, new GTransCLR.Uuid(0, 0))
            {
                LocalOrigo = new GTransCLR.Vector3<double>(0, 0, 0),
                Translation = new GTransCLR.Vector3<double>(0, 0, 0),
                Rotation = new GTransCLR.Vector3<double>(0, 0, 0),
                Scale = 0.0
            };
            AddCoordinateOperator(transformation3DSimilarity);
        }

        private RelayCommand _addLuaOperatorCommand;
        public ICommand AddLuaOperatorCommand
        {
            get
            {
                if (_addLuaOperatorCommand == null)
                {
                    _addLuaOperatorCommand = new RelayCommand(
                        param => AddLuaOperator(),
                        param => CoordinateConversionVM != null && !CoordinateConversionVM.IsLocked
                    );
                }
                return _addLuaOperatorCommand;
            }
        }

        private void AddLuaOperator()
        {
            // This is the starter Lua code the user edits. It builds a table with
            // updateCoordinateState returning true, an empty preCalculation, and a transform that
            // prints the coordinate count and then each coordinate, including z only when the
            // container has z values, and it returns that table.
            var luaCode = @"-- GTrans Lua coordinate operator code, fill in and modify code below.

luaOperator = {}

local function UpdateCoordinateState(information, currentState)
  return true
end

local function PreCalculation()
end

local function Transform(information, container)
  print('List ' .. container:nrCoordinates() .. ' coordinates')
  for index = 1, container:nrCoordinates()
  do
    if container:hasZCoordinates() then
      print('  ' .. container:x(index) .. ', ' .. container:y(index) .. ', ' .. container:z(index))
    else
      print('  ' .. container:x(index) .. ', ' .. container:y(index))
    end
  end
end

luaOperator.updateCoordinateState = UpdateCoordinateState
luaOperator.preCalculation = PreCalculation
luaOperator.transform = Transform

return luaOperator
";
            var luaOperator = new GTransCLR.LuaCoordinateOperator(
                "", "", "", false, null, new GTransCLR.Uuid(0, 0));
            // The code is set before AddCoordinateOperator runs, so the operator enters the
            // conversion with it already in place.
            luaOperator.LuaCode = luaCode;
            AddCoordinateOperator(luaOperator);
        }

        private RelayCommand _addProjOperatorCommand;
        public ICommand AddProjOperatorCommand
        {
            get
            {
                if (_addProjOperatorCommand == null)
                {
                    _addProjOperatorCommand = new RelayCommand(
                        param => AddProjOperator(),
                        param => CoordinateConversionVM != null && !CoordinateConversionVM.IsLocked
                    );
                }
                return _addProjOperatorCommand;
            }
        }
        /// <summary>
        /// The Proj operator starts with empty from and to coordinate states rather than null ones.
        /// </summary>
        private void AddProjOperator()
        {
            // Each of the input and output states gets its own new coordinate Unit and height
            // Unit, so the two states share no unit instance.
            var inputCoordinateState = new GTransCLR.CoordinateState("", false, new GTransCLR.Uuid(0, 0));
            inputCoordinateState.CoordinateUnit = new GTransCLR.CoordinateState.Unit();
            inputCoordinateState.HeightUnit = new GTransCLR.CoordinateState.Unit();
            var outputCoordinateState = new GTransCLR.CoordinateState("", false, new GTransCLR.Uuid(0, 0));
            outputCoordinateState.CoordinateUnit = new GTransCLR.CoordinateState.Unit();
            outputCoordinateState.HeightUnit = new GTransCLR.CoordinateState.Unit();
            var projOperator = new GTransCLR.ProjCoordinateOperator(
                "", "", "", false, null, new GTransCLR.Uuid(0, 0));
            projOperator.FromCoordinateState = inputCoordinateState;
            projOperator.ToCoordinateState = outputCoordinateState;
            AddCoordinateOperator(projOperator);
        }

        private RelayCommand _addCoordinateConversionCommand;
        public ICommand AddCoordinateConversionCommand
        {
            get
            {
                if (_addCoordinateConversionCommand == null)
                {
                    _addCoordinateConversionCommand = new RelayCommand(
                        param => AddCoordinateConversion(),
                        param => CoordinateConversionVM != null && !CoordinateConversionVM.IsLocked
                    );
                }
                return _addCoordinateConversionCommand;
            }
        }

        private void AddCoordinateConversion()
        {
            // The user picks an existing conversion, which is then added as a single operator of
            // this conversion. A null result adds nothing.
            var viewModel = UserSelect.SelectCoordinateConversion(_viewModelService);
            if (viewModel != null)
            {
                AddCoordinateOperator(viewModel.CoordinateConversion);
            }
        }
    }
}
