using GTransGUI.DomainModel;
using GTransSettings;
using MvvmDialogs;

namespace GTransGUI.ViewModel
{
    /// <summary>
    /// ACTUALLY this is MVVM's ViewModelLocator ,but as we are not using the ViewModelLocator from MVVMLigth anymore this one can be used.  
    /// It handles how dependency injection works through the whole app. For our usage it mostly does two things
    /// * Creates ViewModels and injects them into the Views
    /// * Injects dependencies (like DatabaseServices) into the ViewModels by passing in a dependency injection framework
    /// </summary>
    public class ViewModelLocator
    {

        /// <summary>
        /// Cached after the first read of MainWindowViewModelStatic and reused for the life of the
        /// process.
        /// </summary>
        private static MainWindowViewModel _mainWindowViewModel;

        /// <summary>
        /// All of these static services must be assigned before MainWindowViewModelStatic is first
        /// read. Their values are captured into the provider at that moment.
        /// </summary>
        public static IDialogService DialogService { get; set; }

        /// <summary>
        /// We need to send this setting through from the OutsouredWrapper since it has information of whether the GTrans.dll is a test or a regular version, and therefore the location for the AppData folder varies.
        /// </summary>
        public static GTransSettings.ISettings Settings { get; set; }

        /// <summary>
        /// We pass in the databaseServices as a singelton that we need to crate somewhere...
        /// </summary>
        public static IDatabaseServices DatabaseServices { get; set; }

        /// <summary>
        /// This holds all generated data that the ViewModels use
        /// </summary>
        public static UIDataProvider UIDataProvider { get; set; }

        public static IWorkspaceHandler WorkspaceHandler { get; set; }

        /// <summary>
        /// Handles the logging of the application
        /// </summary>
        public static ILoggingService LoggingService { get; set; }

        /// <summary>
        /// All the IoC stuff is handled in here and we use the static property ServiceProvider in the MainWindowViewModel so that there is no need
        /// for instantiating a ViewModelLocator in the Xaml code
        /// </summary>
        public static MainWindowViewModel MainWindowViewModelStatic
        {
            get
            {
                // Created lazily with no locking, so the first read should come from a single
                // thread.
                if (_mainWindowViewModel == null)
                {
                    // The view model has to exist before the provider, because the provider is
                    // built with a reference to it. Until Setup runs, it has no services.
                    _mainWindowViewModel = new MainWindowViewModel();
                    // Static properties assigned after this point do not reach the already-built
                    // provider.
                    var provider = GTServiceProvider.Create(DialogService, UIDataProvider, Settings, LoggingService, _mainWindowViewModel);
                    _mainWindowViewModel.Setup(provider);
                }
                return _mainWindowViewModel;
            }
        }
    }
}
