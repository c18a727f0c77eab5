using System.Linq;
using GTransCLR;
using GTransGUI.ViewModel;
using GTransGUI.ViewModel.CommonControls;
using GTransGUI.ViewModel.CoordinateConversionCreate;
using Xunit;
using static GTrans.Tests.Engine.TestSystems;

namespace GTrans.Tests.ViewModel
{
    public class ConversionEditorTests
    {
        /// <summary>
        /// A Mercator with a standard parallel, opened as the Find workspace and the Create
        /// workspace open conversions: its editor shows the stored parallel, and a change of unit
        /// there keeps the value.
        /// </summary>
        [Fact]
        public void AMercatorEditorShowsAndKeepsTheStoredStandardParallel()
        {
            using var services = new TestServices();
            var viewModelService = services.ViewModelService(isReadOnly: false);
            CoordinateSystem plane = NewSystem("plane", Coordinate.PlaneCoordinate, Height.UndefinedHeight, UnitName.Meter);
            var mercator = new MercatorProjection("m", "", "", false, null, new Uuid()) { Ellipsoid = Grs80(), CentralMeridian = "G 15 Deg", ScaleReductionFactor = null, StandardParallel = "10 Gon" };
            var conversionVM = (CoordinateConversionViewModel)GenerateViewModels.Apply(Conversion(plane, plane, mercator), viewModelService);

            var mercatorVM = (MercatorProjectionViewModel)conversionVM.ChildOperators.Single();
            Assert.Equal(MercatorProjectionViewModel.SecondParameterEnum.StandardParallel, mercatorVM.SecondParameter);
            Assert.Equal("10", mercatorVM.StandardParallelVM.AngleString);
            Assert.Equal(AngleViewModel.AngleTypeEnum.Gon, mercatorVM.StandardParallelVM.AngleType);
            mercatorVM.StandardParallelVM.AngleType = AngleViewModel.AngleTypeEnum.Deg;
            Assert.Equal("10 Deg", mercator.StandardParallel);
        }

        /// <summary>
        /// A six-parameter editor reads the rotation and scale of the stored matrix in every
        /// quadrant: a half turn, and a quarter turn whose matrix has zeros on the diagonal.
        /// </summary>
        [Theory]
        [InlineData(TransformationPlaneSixParameter.SixParameterTypeEnum.Unitary, -1, 0, 180, 1)]
        [InlineData(TransformationPlaneSixParameter.SixParameterTypeEnum.Helmert, 0, 2, 90, 2)]
        public void ASixParameterEditorShowsTheStoredRotationAndScale(TransformationPlaneSixParameter.SixParameterTypeEnum type, double cosine, double sine, double rotation, double scale)
        {
            using var services = new TestServices();
            var transformation = SixParameter(cosine, -sine, sine, cosine, 0, 0);
            transformation.SixParameterType = type;

            var editor = new TransformationPlaneSixParameterViewModel(services.ViewModelService(isReadOnly: false), transformation);

            Assert.Equal(rotation, editor.Rotation, 9);
            Assert.Equal(scale, editor.ScaleX, 9);
        }

        /// <summary>
        /// An operator added in the Create workspace while a step is selected goes right after
        /// that step, and it is the one then selected.
        /// </summary>
        [Fact]
        public void AnAddedOperatorFollowsTheSelectedStep()
        {
            using var services = new TestServices();
            var viewModelService = services.ViewModelService(isReadOnly: false);
            CoordinateSystem plane = NewSystem("plane", Coordinate.PlaneCoordinate, Height.UndefinedHeight, UnitName.Meter);
            var conversionVM = (CoordinateConversionViewModel)GenerateViewModels.Apply(Conversion(plane, plane, SixParameter(1, 0, 0, 1, 5, 0), SixParameter(1, 0, 0, 1, 0, 5)), viewModelService);
            var commands = new CoordinateOperatorCommands(viewModelService) { CoordinateConversionVM = conversionVM };
            conversionVM.ChildOperators[0].IsSelected = true;

            commands.AddCartesianConversionCommand.Execute(null);

            Assert.IsType<CartesianConversion>(conversionVM.CoordinateConversion.CoordinateOperators[1]);
            Assert.True(conversionVM.ChildOperators[1].IsSelected);
        }

        /// <summary>
        /// Cancel in the Create workspace puts back the copy it kept of the stored conversion: the
        /// view model and its tab show that conversion again and follow its operators.
        /// </summary>
        [Fact]
        public void ACancelledEditGivesTheTabTheStoredConversionBack()
        {
            using var services = new TestServices();
            CoordinateSystem plane = NewSystem("plane", Coordinate.PlaneCoordinate, Height.UndefinedHeight, UnitName.Meter);
            CoordinateConversion stored = Conversion(plane, plane, SixParameter(1, 0, 0, 1, 5, 0));
            var conversionVM = (CoordinateConversionViewModel)GenerateViewModels.Apply(stored, services.ViewModelService(isReadOnly: false));
            var tab = new CoordinateConversionToolViewModel(services, conversionVM);
            CoordinateConversion kept = stored.DeepCopy(true);

            conversionVM.Name = "edited";
            conversionVM.CoordinateConversion = kept;

            Assert.Equal("test", conversionVM.Name);
            Assert.Same(kept, tab.CoordinateConversion);
            Assert.False(conversionVM.CanSave);
            kept.CoordinateOperators.RemoveAt(0);
            Assert.Empty(conversionVM.ChildOperators);
        }

        /// <summary>
        /// The coordinate system editor: Latitude/Longitude chosen for a system in Meter gives it
        /// an angle unit of the angle list.
        /// </summary>
        [Fact]
        public void ACoordinateTypeChangeTakesAUnitOfTheNewType()
        {
            using var services = new TestServices();
            CoordinateSystem system = NewSystem("new", Coordinate.PlaneCoordinate, Height.UndefinedHeight, UnitName.Meter);
            var systemVM = new CoordinateSystemViewModel(services.ViewModelService(isReadOnly: false), system);

            systemVM.CoordinateStateViewModel.CoordinateType = CoordinateStateViewModel.CoordinateTypeEnum.LatitudeLongitudeCoordinate;

            Assert.Equal(CoordinateStateViewModel.UnitNameEnum.DecimalDegrees, systemVM.CoordinateStateViewModel.CoordinateUnitName);
            Assert.Contains(systemVM.CoordinateStateViewModel.CoordinateUnitName, systemVM.CoordinateStateViewModel.CurrentCoordinateUnitList);

            // A stored Feet unit is offered, for the coordinate and the height.
            var feetVM = new CoordinateSystemViewModel(services.ViewModelService(isReadOnly: false), NewSystem("feet", Coordinate.PlaneCoordinate, Height.OrthoHeight, UnitName.Feet, UnitName.Feet));
            Assert.Contains(CoordinateStateViewModel.UnitNameEnum.Feet, feetVM.CoordinateStateViewModel.CurrentCoordinateUnitList);
            Assert.Contains(CoordinateStateViewModel.UnitNameEnum.Feet, feetVM.CoordinateStateViewModel.CurrentHeightUnitList);
        }

        /// <summary>
        /// A new ellipsoid in the ellipsoid list's add dialog: each check gives its whole message.
        /// </summary>
        [Fact]
        public void ANewEllipsoidGivesWholeMessages()
        {
            using var services = new TestServices();
            var viewModelService = services.ViewModelService(isReadOnly: false);
            var ellipsoidVM = new EllipsoidViewModel(viewModelService, new Ellipsoid("", "", "", false, null, new Uuid(0L, 0L)));

            Assert.Equal(Properties.Resource.CreateEnterPositiveValue, ellipsoidVM["A"]);
            Assert.Equal(string.Join("\n", Properties.Resource.CreateEnterName, Properties.Resource.CreateEnterPositiveValue, Properties.Resource.CreateEnterPositiveValue), ellipsoidVM.Error);
        }
    }
}
