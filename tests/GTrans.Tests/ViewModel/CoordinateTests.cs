/*
 * Tests for the coordinate view models: a latitude is formatted under each user presentation and
 * parsed back, a quick transform turns one typed geodetic point into geocentric XYZ, and rows are
 * parsed and checked by the columns their system shows. Each test builds its own TestServices, so
 * settings changed in one test do not reach another. Expected strings go through Local, so the
 * tests pass whatever decimal separator the current culture uses.
 */
using System.Globalization;
using GTransCLR;
using GTransGUI.ViewModel;
using GTransGUI.ViewModel.Utilities;
using GTransSettings;
using Xunit;
using static GTrans.Tests.Engine.TestSystems;

namespace GTrans.Tests.ViewModel
{
    public class CoordinateTests
    {
        /// <summary>
        /// Worked cases: 0.51 degrees is 30.6 minutes, which is 30 minutes 36 seconds. 59.999999999
        /// rounds up into a whole 60 rather than showing 60 seconds. A latitude above minus one
        /// degree keeps its minus sign on the zero degrees.
        /// </summary>
        [Theory]
        [InlineData(IUserSettings.LatLongPresentationEnum.dd, 59.51, "59.51000000")]
        [InlineData(IUserSettings.LatLongPresentationEnum.ddmm, 59.51, "59 30.600000")]
        [InlineData(IUserSettings.LatLongPresentationEnum.ddmmss, 59.51, "59 30 36.0000")]
        [InlineData(IUserSettings.LatLongPresentationEnum.ddmmss, 59.999999999, "60 00 00.0000")]
        [InlineData(IUserSettings.LatLongPresentationEnum.ddmmss, -0.25, "-0 15 00.0000")]
        [InlineData(IUserSettings.LatLongPresentationEnum.ddmm, -15.5125, "-15 30.750000")]
        public void LatitudeIsFormattedAsTheUserPresentsItAndParsedBack(IUserSettings.LatLongPresentationEnum presentation, double latitude, string text)
        {
            using var services = new TestServices();
            services.Settings.UserSettings.LatLongPresentation = presentation;
            CoordinateSystem system = NewSystem("lat/long", Coordinate.LatitudeLongitudeCoordinate, Height.UndefinedHeight, UnitName.DecimalDegrees);

            var shown = new CoordinateViewModel(services, system) { X = latitude };
            // The second view model reads the text the first one shows, so each case checks a full
            // round trip from number to text and back.
            var typed = new CoordinateViewModel(services, system) { StrX = shown.StrX };

            Assert.Equal(Local(text), shown.StrX);
            // Eight decimals, because the shown text is itself rounded.
            Assert.Equal(latitude, typed.X.Value, 8);
        }

        [Fact]
        public void QuickTransformConvertsOneTypedCoordinate()
        {
            using var services = new TestServices();
            CoordinateSystem geodetic = NewSystem("lat/long", Coordinate.LatitudeLongitudeCoordinate, Height.EllipsoidHeight, UnitName.DecimalDegrees);
            CoordinateSystem geocentric = NewSystem("XYZ", Coordinate.CartesianCoordinate, Height.UndefinedHeight, UnitName.Meter);
            CoordinateConversion conversion = Conversion(geodetic, geocentric, new CartesianConversion("", "", "", false, null, new Uuid()) { Ellipsoid = Grs80() });
            var conversionVM = (CoordinateConversionViewModel)GenerateViewModels.Apply(conversion, services.ViewModelService());
            var quickTransform = new ConvertOneCoordinateVM(conversionVM, services);

            // Latitude and longitude are given as degrees, minutes and seconds, followed by the
            // ellipsoid height.
            quickTransform.InputText = "59 00 00 15 00 00 100";
            quickTransform.TransformCommand.Execute(null);

            Assert.Equal(Local("3180932.444 852328.280 5444021.921"), quickTransform.ResultText);
            Assert.Equal(string.Empty, quickTransform.Message);

            quickTransform.InputText = "-33 30 00 -70 15 00 520.5";
            quickTransform.TransformCommand.Execute(null);

            Assert.Equal(Local("1799238.786 -5011295.095 -3500621.571"), quickTransform.ResultText);

            // The height is left out, so no result is given.
            quickTransform.InputText = "59 00 00 15 00 00";
            quickTransform.TransformCommand.Execute(null);

            Assert.Equal(string.Empty, quickTransform.ResultText);
            // The message holds the resource key itself, not the translated text.
            Assert.Equal(Properties.ResourceKeys.CouldNotTransform, quickTransform.Message);
        }

        /// <summary>
        /// A typed or pasted row is parsed and checked by the columns that its system shows.
        /// </summary>
        [Fact]
        public void ARowIsParsedAndCheckedByTheColumnsOfItsSystem()
        {
            using var services = new TestServices();
            // Degrees, minutes and seconds tokens are read only in DD.
            CoordinateSystem gon = NewSystem("lat/long", Coordinate.LatitudeLongitudeCoordinate, Height.UndefinedHeight, UnitName.Gon);
            Assert.False(new CoordinateViewModel(services, gon).SetCoordinate(new[] { "59", "30", "15", "00" }, new CoordinateSystemInfo(gon, services)));

            // A shown TIn column is required after the row is parsed.
            CoordinateSystem plane = NewSystem("plane", Coordinate.PlaneCoordinate, Height.UndefinedHeight, UnitName.Meter);
            var row = new CoordinateViewModel(services, plane);
            // The third token fills the TIn column because the info object shows that header.
            Assert.True(row.SetCoordinate(new[] { "1", "2", "2020.5" }, new CoordinateSystemInfo(plane, services) { ShowTInHeader = true }));
            Assert.True(row.IsValid);
            // Clearing the required value makes the row invalid again.
            row.TIn = null;
            Assert.False(row.IsValid);

            // A cleared row keeps no coordinate string.
            var stringRow = new CoordinateViewModel(services, plane);
            // The single token is read as a coordinate string because that column is shown.
            Assert.True(stringRow.SetCoordinate(new[] { "33VUE" }, new CoordinateSystemInfo(plane, services) { ShowCoordStringHeader = true }));
            Assert.True(stringRow.IsValid);
            stringRow.Clear();
            Assert.False(stringRow.IsValid);
        }

        private static string Local(string text)
        {
            // Every dot is replaced, so expected strings must not use a dot for anything but the
            // decimal point; under a comma culture "59.51000000" becomes "59,51000000".
            return text.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
        }
    }
}
