/*
 * Bundles the application's shared services into one provider object that view models receive.
 * Because the constructor is private, Create is the only way to build one. Create builds the
 * workspace, database, background map and info services from the given settings and dialog
 * service. It packs them together with the caller's objects, then finishes the workspace setup.
 */
using MvvmDialogs;
using GTransGUI.DomainModel;
using GTransGUI.ViewModel.Utilities;
using GTransSettings;

namespace GTransGUI.ViewModel
{
    public class GTServiceProvider : IGTServiceProvider
    {
        private GTServiceProvider(IDialogService dialogService, UIDataProvider uiDataProvider, IWorkspaceHandler workspaceHandler, IDatabaseHandler databaseHandler, IBackgroundMapsHandler backgroundMapsHandler, GTransUtilities gtransUtilities, ISettings settings, GTransInfo gtransInfo, ILoggingService loggingService, ViewModelBase mainWindow)
        {
            DialogService = dialogService;
            UIDataProvider = uiDataProvider;
            WorkspaceHandler = workspaceHandler;
            DatabaseHandler = databaseHandler;
            BackgroundMapsHandler = backgroundMapsHandler;
            GTransUtilities = gtransUtilities;
            Settings = settings;
            GTransInfo = gtransInfo;
            LoggingService = loggingService;
            MainWindow = mainWindow;
        }

        public static IGTServiceProvider Create(IDialogService dialogService, UIDataProvider dataProvider, ISettings settings, ILoggingService loggingService, ViewModelBase mainWindow)
        {
            var workspaceHandler = new WorkspaceHandler();
            var databaseHandler = new DatabaseHandler(dialogService, settings);
            var gtransInfo = new GTransInfo();
            var backgroundMapsHandler = new BackgroundMapsHandler(settings);

            // The utilities are constructed with a codepage value read from the resource keys.
            GTransUtilities gtransUtilities = new GTransUtilities(Properties.ResourceKeys.GTransLibCodepage);

            IGTServiceProvider serviceProvider = new GTServiceProvider(dialogService, dataProvider, workspaceHandler, databaseHandler, backgroundMapsHandler, gtransUtilities, settings, gtransInfo, loggingService, mainWindow);
            // Setup has to run after the provider exists, because the workspace handler is given
            // the provider that itself contains it.
            workspaceHandler.Setup(serviceProvider, mainWindow);

            return serviceProvider;
        }

        /// <summary>
        /// The setters are public, so any holder of the concrete type can swap a service after
        /// Create.
        /// </summary>
        public IDialogService DialogService { get; set; }
        public UIDataProvider UIDataProvider { get; set; }
        public IWorkspaceHandler WorkspaceHandler { get; set; }
        public IDatabaseHandler DatabaseHandler { get; set; }
        public IBackgroundMapsHandler BackgroundMapsHandler { get; set; }
        public GTransUtilities GTransUtilities { get; set; }
        public ISettings Settings { get; set; }
        public GTransInfo GTransInfo { get; set; }
        /// <summary>
        /// Fixed at true; unlike the other members, it has no setter.
        /// </summary>
        public bool HasMapService => true;
        public ILoggingService LoggingService { get; set; }
        public ViewModelBase MainWindow { get; set; }
    }
}
