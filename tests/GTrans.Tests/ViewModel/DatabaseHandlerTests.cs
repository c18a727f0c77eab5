using System.IO;
using System.Linq;
using GTransCLR;
using GTransGUI.DomainModel;
using GTransGUI.ViewModel;
using GTransGUI.ViewModel.Events;
using GTransSettings;
using Xunit;
using static GTrans.Tests.Engine.TestSystems;

namespace GTrans.Tests.ViewModel
{
    public class DatabaseHandlerTests
    {
        private sealed class DatabaseChanges : ISubscribeTo<DatabaseChangedEvent>
        {
            public int Count { get; private set; }

            public void Handle(DatabaseChangedEvent e)
            {
                Count++;
            }
        }

        /// <summary>
        /// Puts the seed files a new database is filled from into the data folder and returns the
        /// database folder.
        /// </summary>
        private static string SeedDataFolder(TestServices services)
        {
            string seedFolder = Path.Combine(services.DataPath, DatabaseServices.SeedFolder);
            Directory.CreateDirectory(seedFolder);
            foreach (string seed in Directory.GetFiles(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "GTransData", DatabaseServices.SeedFolder)))
                File.Copy(seed, Path.Combine(seedFolder, Path.GetFileName(seed)));
            string databaseFolder = Path.Combine(services.DataPath, "Databases");
            Directory.CreateDirectory(databaseFolder);
            return databaseFolder;
        }

        /// <summary>
        /// A new database made as the program makes it: selected, then cleared.
        /// </summary>
        private static IDatabaseHandler CreatedDatabase(TestServices services, string name)
        {
            IDatabaseHandler handler = services.DatabaseHandler;
            handler.SetDatabase(SeedDataFolder(services), name);
            handler.ClearDatabase();
            return handler;
        }

        [Fact]
        public void ADatabaseIsCreatedClearedAndOpenedAtTheNextStart()
        {
            using var services = new TestServices();
            string databaseFolder = SeedDataFolder(services);
            IDatabaseHandler handler = services.DatabaseHandler;
            var changes = new DatabaseChanges();
            handler.AddSubscriber(changes);
            var systems = handler.CoordinateSystems;
            Assert.False(handler.HasDatabaseConnection);

            // Create: the new file is selected, then cleared, which fills it from the seeds.
            handler.SetDatabase(databaseFolder, "new.gdb");
            handler.ClearDatabase();

            Assert.True(handler.HasDatabaseConnection);
            Assert.Equal(1, changes.Count);
            Assert.Equal(9, systems.Count);
            Assert.Equal(8, handler.CoordinateConversionsMetaData.Count);
            Assert.Contains("SWEREF 99 TM", systems.Select(system => system.Name));

            // Clear: what was added since goes again.
            Assert.True(handler.ChangeCoordinateSystem(NewSystem("town", Coordinate.PlaneCoordinate, Height.UndefinedHeight, UnitName.Meter), ChangeObject.ADD));
            Assert.Equal(10, systems.Count);
            handler.ClearDatabase();
            Assert.Same(systems, handler.CoordinateSystems);
            Assert.Equal(9, systems.Count);

            // The selection is kept in the settings, so the next start opens the same database.
            var nextStart = new DatabaseHandler(services.DialogService, new Settings(services.DataPath, services.DataPath));
            Assert.True(nextStart.HasDatabaseConnection);
            Assert.Equal("new.gdb", nextStart.DatabaseName);
            Assert.Equal(systems.Select(system => system.Name), nextStart.CoordinateSystems.Select(system => system.Name));
        }


        /// <summary>
        /// The Find workspace's open: a stored conversion and a chain are loaded and made into
        /// view models as WSCoordinateConversionSelectionViewModel.OpenConversion does.
        /// </summary>
        [Fact]
        public void AStoredConversionAndAChainOpenAsValidConversionViewModels()
        {
            using var services = new TestServices();
            IDatabaseHandler handler = CreatedDatabase(services, "find.gdb");
            var viewModelService = services.ViewModelService();

            CoordinateConversion stored = handler.GetCoordinateConversion(ConversionInformation.MakeConversionInformation(), "SWEREF 99 lat/long to SWEREF 99 TM");
            CoordinateConversionChain chain = handler.FindCoordinateConversionChain("SWEREF 99 TM", "RT 90 2.5 gon V");
            CoordinateConversion fromChain = handler.GetConversionFromChain(ConversionInformation.MakeConversionInformation(), chain);

            foreach (CoordinateConversion conversion in new[] { stored, fromChain })
            {
                var conversionVM = (CoordinateConversionViewModel)GenerateViewModels.Apply(conversion, viewModelService);
                Assert.True(conversionVM.IsValid);
                // A node selected in the tab's tree is view state, not an edit.
                var status = conversionVM.CurrentStatus;
                new GTransGUI.ViewModel.CommonControls.CoordinateConversionTreeViewVM(conversionVM, conversionVM).SelectedOperator = conversionVM.ChildOperators[0];
                Assert.Equal(status, conversionVM.CurrentStatus);
            }
            CoordinateContainer container = new CoordinateContainer("test") { InCoordinateSystem = stored.FromCoordinateSystem };
            container.SetCoordinate(59.0, 15.0);
            Assert.True(stored.Convert(container, out CoordinateContainer result));
            Assert.Equal(6540052.017, result.X[0], 3);
        }


        /// <summary>
        /// Add height conversion on a conversion's tab, after Database > Import of heights.lua: the
        /// best chain runs each height step once, where the coordinates are in the system it is
        /// defined on (SWEREF 99 TM), and the steps connect the chosen heights.
        /// </summary>
        [Fact]
        public void AddedHeightConversionsConnectTheHeightsWhereTheirSystemIsReached()
        {
            using var services = new TestServices();
            IDatabaseHandler handler = CreatedDatabase(services, "heights.gdb");
            var luaHelper = new GTransHelperLuaCLR(services.DataPath);
            foreach (CoordinateConversion imported in luaHelper.GetCoordinateConversionsFromLuaScript(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Data", "Lua", "heights.lua")))
                Assert.True(handler.ChangeConversion(imported, ChangeObject.New));

            // Neither end has a height: RH 70 to RH 2000 is one step, after the projection.
            CoordinateConversion projection = handler.GetCoordinateConversion(ConversionInformation.MakeConversionInformation(), "SWEREF 99 lat/long to SWEREF 99 TM");
            CoordinateConversionChain chain = handler.FindCompleteChain(projection, "RH 70", "RH 2000");
            Assert.Equal(1, chain.Weight);
            // The chain tree shows the height step after the last operator, under its own name.
            var chainVM = new CoordinateConversionChainViewModel(services.ViewModelService(), chain);
            var steps = ((CoordinateConversionMetaData)chainVM.SelectedCoordinateConversionMetaDataViewModel.GTransObject).CoordinateOperators;
            Assert.Equal(projection.CoordinateOperators.Select(step => step.Name).Concat(new[] { chain.InsertedBackHeightConversion.Name }), steps.Select(step => step.Name));
            CoordinateContainer result = ConvertedPoint(handler, chain, 59.0, 16.0);
            Assert.Equal(new[] { 6540481.778, 557450.941, 100.072 }, new[] { result.X[0], result.Y[0], result.Z[0] }.Select(value => System.Math.Round(value, 3)));

            // RH 00 to RH 2000 takes both steps, before the six-parameter step leaves SWEREF 99 TM.
            CoordinateConversion town = handler.GetCoordinateConversion(ConversionInformation.MakeConversionInformation(), "SWEREF 99 TM to BARS town");
            result = ConvertedPoint(handler, handler.FindCompleteChain(town, "RH 00", "RH 2000"), 6540481.778, 557450.941);
            Assert.Equal(100.372, result.Z[0], 3);
        }

        private static CoordinateContainer ConvertedPoint(IDatabaseHandler handler, CoordinateConversionChain chain, double x, double y)
        {
            CoordinateConversion conversion = handler.GetConversionFromChain(ConversionInformation.MakeConversionInformation(), chain);
            Assert.True(conversion.Convert(Container(new[] { x }, new[] { y }, new[] { 100.0 }), out CoordinateContainer result));
            return result;
        }


        /// <summary>
        /// The TF import: the file is read, its review dialog drops the heights the database lacks
        /// and matches the to-system by name, and OK stores the conversion on the stored system. A
        /// kept height whose name is stored is reported.
        /// </summary>
        [Fact]
        public void ATfFileIsReviewedAgainstTheStoredSystemsAndStored()
        {
            using var services = new TestServices();
            IDatabaseHandler handler = CreatedDatabase(services, "tf.gdb");
            var conversions = new System.Collections.Generic.List<CoordinateConversion>();
            UIDataProvider.ImportOldTfFile(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Data", "Database", "town.tf"), conversions);

            var review = new GTransGUI.ViewModel.Dialogs.ReviewTFImportedFileViewModel(services, conversions.Single());

            Assert.Equal(Properties.ResourceKeys.CreateNew, review.SelectedFromSystem);
            Assert.Equal("SWEREF 99 TM", review.SelectedToSystem);
            Assert.Equal(Properties.ResourceKeys.NotUsed, review.SelectedToHeight);
            Assert.True(review.IsOkEnabled);
            Assert.True(handler.ChangeConversion(review.GetConversion(), ChangeObject.New));
            CoordinateConversion stored = handler.GetCoordinateConversion(ConversionInformation.MakeConversionInformation(), "Town grid to SWEREF 99 TM");
            Assert.Equal("SWEREF 99 TM", stored.ToCoordinateSystem.Name);
            Assert.Contains("Town grid", handler.CoordinateSystems.Select(system => system.Name));

            // heights.lua stored: with the file's heights kept, its RH 00 is a taken height name.
            foreach (CoordinateConversion imported in new GTransHelperLuaCLR(services.DataPath).GetCoordinateConversionsFromLuaScript(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Data", "Lua", "heights.lua")))
                Assert.True(handler.ChangeConversion(imported, ChangeObject.New));
            review = new GTransGUI.ViewModel.Dialogs.ReviewTFImportedFileViewModel(services, conversions.Single()) { RemoveHeightIfPossible = false };
            Assert.Equal(Properties.ResourceKeys.CreateNew, review.SelectedFromHeight);
            Assert.Equal(Properties.Resource.ErrorHeightSystemNameAlreadyExists, review[nameof(review.SelectedFromHeight)]);
        }


        /// <summary>
        /// Save of a conversion tab: a copy is added the first time and modified after that.
        /// </summary>
        [Fact]
        public void ACopiedConversionIsAddedByItsFirstSaveAndModifiedByTheNext()
        {
            using var services = new TestServices();
            IDatabaseHandler handler = CreatedDatabase(services, "save.gdb");
            var viewModelService = services.ViewModelService();
            CoordinateConversion copy = handler.GetCoordinateConversion(ConversionInformation.MakeConversionInformation(), "SWEREF 99 lat/long to SWEREF 99 TM").DeepCopy(false);
            copy.Name += " copy";
            copy.UUID = new Uuid(0, 0);
            var conversionVM = (CoordinateConversionViewModel)GenerateViewModels.Apply(copy, viewModelService);

            Assert.True(conversionVM.Save());
            Assert.False(conversionVM.CanSave);
            Assert.Equal(GTransObjectViewModel.ObjectStatus.Database, conversionVM.CurrentStatus);
            ((GaussProjection)copy.CoordinateOperators[0]).FalseNorthing = 100.0;
            Assert.True(conversionVM.Save());

            Assert.Equal(9, handler.CoordinateConversionsMetaData.Count);
            CoordinateConversion stored = handler.GetCoordinateConversion(ConversionInformation.MakeConversionInformation(), "SWEREF 99 lat/long to SWEREF 99 TM copy");
            Assert.Equal(100.0, ((GaussProjection)stored.CoordinateOperators[0]).FalseNorthing);
        }
    }
}
