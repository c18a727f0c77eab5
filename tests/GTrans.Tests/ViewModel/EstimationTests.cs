using System;
using System.Linq;
using GTransCLR;
using GTransGUI.DomainModel;
using GTransGUI.ViewModel;
using Mapsui.Layers;
using Mapsui.Providers;
using Xunit;
using static GTrans.Tests.Engine.TestSystems;
using EstimationType = GTransGUI.ViewModel.EstimateParameters.EstimationType;

namespace GTrans.Tests.ViewModel
{
    public class EstimationTests
    {
        private static readonly double[,] FromPoints = { { 1000, 1000 }, { 1000, 5000 }, { 5000, 1000 }, { 5000, 5000 }, { 3000, 3000 }, { 2000, 4500 } };
        private static readonly double[] Noise = { 0.002, -0.001, -0.0015, 0.001, 0.0005, -0.002, 0.001, 0.0015, -0.0005, -0.001, 0.0, 0.0005 };

        /// <summary>
        /// The to-points are the from-points moved by known parameters (rotation and affinity in
        /// degrees) plus millimetre noise; the estimate must find the parameters, and each point's
        /// residual must be its to-point less the estimated transformation of its from-point.
        /// </summary>
        [Theory]
        [InlineData(EstimationType.Identity, 0, 0, 1, 1, 0, 0)]
        [InlineData(EstimationType.Translation, 150.25, -320.5, 1, 1, 0, 0)]
        [InlineData(EstimationType.Unitary, 150.25, -320.5, 1, 1, 0.35, 0)]
        [InlineData(EstimationType.Helmert, 150.25, -320.5, 1.00004, 1.00004, -0.35, 0)]
        [InlineData(EstimationType.Affine, 150.25, -320.5, 1.00004, 0.99997, 0.35, 0.002)]
        public void MatchedPointsGiveTheKnownParametersAndTheirResiduals(EstimationType type, double translationX, double translationY,
            double scaleX, double scaleY, double rotation, double affinity)
        {
            using var services = new TestServices();
            CoordinateSystem from = NewSystem("local", Coordinate.PlaneCoordinate, Height.UndefinedHeight, UnitName.Meter);
            double[] truth = Values(translationX, translationY, scaleX, scaleY, rotation, affinity);
            ResultCoordinate[] used = MatchedPoints(services, from, truth);
            var info = new EstimationInfo(services, from);

            var estimate = new EstimateParametersPlane(services, used, type);
            TransformationPlaneSixParameter transformation = estimate.GetResults(info);

            Assert.True(estimate.Converged);
            Assert.Equal(type, info.EstimationType);
            for (int index = 0; index < 6; index++)
            {
                Assert.Equal(truth[index], transformation.Values[index], index < 4 ? 2e-6 : 0.01);
            }
            if (type != EstimationType.Identity)
            {
                Assert.Equal(translationX, info.TranslationX, 0.01);
                Assert.Equal(rotation, info.Rotation, 1e-4);
            }
            if (type == EstimationType.Helmert || type == EstimationType.Affine)
            {
                Assert.Equal(scaleX, info.ScaleX, 2e-6);
            }
            if (type == EstimationType.Affine)
            {
                Assert.Equal(scaleY, info.ScaleY, 2e-6);
                Assert.Equal(affinity, info.Affinity, 1e-4);
            }
            foreach (ResultCoordinate point in used)
            {
                (double x, double y) = Apply(transformation.Values, point.FromCoordinate.X, point.FromCoordinate.Y);
                Assert.Equal(point.ToCoordinate.X - x, point.Result.VX, 1e-9);
                Assert.Equal(point.ToCoordinate.Y - y, point.Result.VY, 1e-9);
                Assert.True(Math.Abs(point.Result.VX) < 0.005 && Math.Abs(point.Result.VY) < 0.005);
            }
            Assert.Equal(used.Max(point => point.Result.Length), info.MaxLength);
        }

        /// <summary>
        /// Matching by index pairs the used points in order and keeps every unused point: one
        /// met by an unused to-point shares its row, and one left after the to-points gets its own.
        /// </summary>
        [Fact]
        public void IndexMatchingKeepsEveryPoint()
        {
            using var services = new TestServices();
            CoordinateSystem from = NewSystem("local", Coordinate.PlaneCoordinate, Height.UndefinedHeight, UnitName.Meter);
            InputCoordinate[] fromPoints = new[] { true, false, false }.Select(used => new InputCoordinate(services, from) { X = 1, Y = 2, Used = used }).ToArray();
            InputCoordinate[] toPoints = new[] { true, false }.Select(used => new InputCoordinate(services, from) { X = 1, Y = 2, Used = used }).ToArray();

            MatchedCoordinate[] matched = CoordinateMatching.MatchIndex(fromPoints, toPoints);

            Assert.Equal(fromPoints, matched.Select(match => match.FromCoordinate).Where(point => point != null));
            Assert.Equal(toPoints, matched.Select(match => match.ToCoordinate).Where(point => point != null));
        }

        /// <summary>
        /// The estimated points are triangulated for the residual map, and the create- and
        /// export-conversion dialogs, given them, check the conversion name with whole messages.
        /// </summary>
        [Fact]
        public void EstimatedPointsAreTriangulatedForTheResidualMapAndTheConversionDialogs()
        {
            using var services = new TestServices();
            CoordinateSystem from = NewSystem("local", Coordinate.PlaneCoordinate, Height.UndefinedHeight, UnitName.Meter);
            ResultCoordinate[] used = MatchedPoints(services, from, Values(10, 20, 1, 1, 0, 0));
            TransformationPlaneSixParameter transformation = new EstimateParametersPlane(services, used, EstimationType.Helmert).GetResults(new EstimationInfo(services, from));
            ResidualTriangle[] triangles = EstimationResultControlViewModel.CreateDelaunayTriangulation(used);

            Assert.Single(EstimationResultControlViewModel.CreateDelaunayTriangulation(used.Take(3).ToArray()));
            Assert.Empty(EstimationResultControlViewModel.CreateDelaunayTriangulation(used.Take(2).ToArray()));

            // Create conversion, stored, then again with the same name; export with no name.
            services.DatabaseHandler.SetDatabase(services.DataPath, "estimation.gdb");
            CoordinateSystem to = NewSystem("TM", Coordinate.PlaneCoordinate, Height.UndefinedHeight, UnitName.Meter);
            var create = new CreateConversionDialogViewModel(services, from, to, transformation, triangles, used) { ConversionName = "local to TM" };
            Assert.Null(create[nameof(create.ConversionName)]);
            services.DatabaseHandler.ChangeConversion(create.CreateCoordinateConversion().CoordinateConversion, ChangeObject.Add);
            Assert.Equal(Properties.Resource.ErrorUniqueName, create[nameof(create.ConversionName)]);
            create.ConversionName = "";
            Assert.Equal(Properties.Resource.ErrorNonEmptyName, create[nameof(create.ConversionName)]);
            var export = new ExportConversionDialogViewModel(services, from, to, transformation, triangles, used) { ConversionName = "" };
            Assert.Equal(Properties.Resource.ErrorNonEmptyName, export[nameof(export.ConversionName)]);
        }

        /// <summary>
        /// The estimation map of three points, filled as the finished estimation fills it: the
        /// variation tool holds the one triangle of the edge midpoints, and the report's map image
        /// is drawn although no background map is configured.
        /// </summary>
        [Fact]
        public void ThreePointEstimationMapHasAVariationTriangleAndPrintsWithoutBackgroundMap()
        {
            using var services = new TestServices();
            CoordinateSystem from = NewSystem("local", Coordinate.PlaneCoordinate, Height.UndefinedHeight, UnitName.Meter);
            ResultCoordinate[] used = MatchedPoints(services, from, Values(10, 20, 1, 1, 0, 0)).Take(3).ToArray();
            var info = new EstimationInfo(services, null) { ArrowScale = 100 };
            new EstimateParametersPlane(services, used, EstimationType.Helmert).GetResults(info);
            foreach (ResultCoordinate point in used)
            {
                point.EstimationInfo = info;
            }
            var map = new EstimationMapHandler(services, null, null, info, new EstimationResultControlViewModel(services, info, null));

            map.EstimationCompletedEvent(used, used, EstimationResultControlViewModel.CreateDelaunayTriangulation(used));

            Assert.Single(((MemoryProvider)((MemoryLayer)map.VisualizationTools[0].Layer).DataSource).Features);
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, map.PrintToImage(400, 300, true, true).Take(4));
        }

        /// <summary>
        /// The from-points matched with the points the values move them to, plus millimetre noise,
        /// each prepared as the result control prepares a used point.
        /// </summary>
        private static ResultCoordinate[] MatchedPoints(TestServices services, CoordinateSystem from, double[] values)
        {
            CoordinateSystem to = NewSystem("TM", Coordinate.PlaneCoordinate, Height.UndefinedHeight, UnitName.Meter);
            return Enumerable.Range(0, FromPoints.GetLength(0)).Select(index => new ResultCoordinate
            {
                Name = "P" + index,
                Used = true,
                Index = index,
                FromCoordinate = new InputCoordinate(services, from) { X = FromPoints[index, 0], Y = FromPoints[index, 1] },
                ToCoordinate = new InputCoordinate(services, to)
                {
                    X = Apply(values, FromPoints[index, 0], FromPoints[index, 1]).X + Noise[2 * index],
                    Y = Apply(values, FromPoints[index, 0], FromPoints[index, 1]).Y + Noise[2 * index + 1]
                },
                Result = new EstimationResult2D(services, from)
            }).ToArray();
        }

        /// <summary>
        /// Six-parameter values x' = v4 + v0 x + v1 y, y' = v5 + v2 x + v3 y of the parameters.
        /// </summary>
        private static double[] Values(double translationX, double translationY, double scaleX, double scaleY, double rotation, double affinity)
        {
            double alpha = rotation * Math.PI / 180;
            double beta = (rotation + affinity) * Math.PI / 180;
            return new[] { scaleX * Math.Cos(alpha), -scaleY * Math.Sin(beta), scaleX * Math.Sin(alpha), scaleY * Math.Cos(beta), translationX, translationY };
        }

        private static (double X, double Y) Apply(double[] values, double x, double y)
        {
            return (values[4] + values[0] * x + values[1] * y, values[5] + values[2] * x + values[3] * y);
        }
    }
}
