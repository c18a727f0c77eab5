/*
 * Backs the main window: menu and toolbar commands call into a service provider's workspace
 * handler, database handler, dialog service and settings, and the view binds to the flags and
 * properties this class raises. Setup must run after the constructor and before any command or
 * database getter is used, because those read `_serviceProvider` with the null-forgiving operator.
 * Workspace and database handlers push events into the three `Handle` methods, which refresh the
 * selection flags, the active conversion and the active database name. Import and open commands go
 * from a file dialog, through the Lua helper or the TF importer, then through check and review
 * dialogs, and finally to `DatabaseHandler.ChangeConversion`. Each import or open also saves the
 * folder it used in the user settings.
 */
using GTransCLR;
using GTransGUI.ViewModel.Dialogs;
using GTransGUI.ViewModel.Events;
using MvvmDialogs;
using MvvmDialogs.FrameworkDialogs.Folder;
using MvvmDialogs.FrameworkDialogs.OpenFile;
using MvvmDialogs.FrameworkDialogs.SaveFile;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Resources;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Input;

namespace GTransGUI.ViewModel
{
    /// <summary>
    /// MainWindowViewModel - ViewModel for MainWindow.xaml
    /// </summary>
    public class MainWindowViewModel : ViewModelBase, ISubscribeTo<WorkspaceSelectedEvent>, ISubscribeTo<CoordinateConversionsSelectedEvent>, ISubscribeTo<DatabaseChangedEvent>
    {
        #region private fields
        /// <summary>
        /// Workspace last reported by a `WorkspaceSelectedEvent`; only
        /// `Handle(WorkspaceSelectedEvent)` assigns it, and it stays null until the first such
        /// event arrives.
        /// </summary>
        private WorkSpaceBase? _selectedWorkspace;
        /// <summary>
        /// Null until Setup runs; every command body and most getters dereference it with `!`, so
        /// using them earlier throws a NullReferenceException.
        /// </summary>
        private IGTServiceProvider? _serviceProvider;
        /// <summary>
        /// Backing flags for the four `Is...Selected` properties; `Handle(WorkspaceSelectedEvent)`
        /// recomputes them from the type of the new workspace.
        /// </summary>
        private bool _isSelectionSelected = false;
        private bool _isTransformationSelected = false;
        private bool _isCreateSelected = false;
        private bool _isEstimationSelected = false;
        /// <summary>
        /// Conversion view model taken from the last `CoordinateConversionsSelectedEvent`; reset to
        /// null whenever the database changes.
        /// </summary>
        private CoordinateConversionViewModel? _activeConversionVM;
        /// <summary>
        /// Name of the database as read from the database handler on the last
        /// `DatabaseChangedEvent`.
        /// </summary>
        private string? _activeDatabase;
        private EventAggregator? _eventAggregator;

        /// <summary>
        /// Public field set once in Setup from the provider; the import and dialog code reads it
        /// with `Settings!`, so it must not be cleared after Setup.
        /// </summary>
        public GTransSettings.ISettings? Settings;

        // Commands
        private RelayCommand? _selectWorkspaceCommand;
        /// <summary>
        /// Command backing fields are created lazily by their property getters and then reused, so
        /// each property returns the same command instance on every read.
        /// </summary>
        private RelayCommand? _importCoordinateConversionCommand;
        private RelayCommand? _importCoordinateConversionTFCommand;
        private RelayCommand? _clearDatabaseCommand;
        private RelayCommand? _selectDatabaseCommand;
        private RelayCommand? _createDatabaseCommand;
        private RelayCommand? _showSettingsCommand;
        private RelayCommand? _newCommand;
        private RelayCommand? _openCommand;
        private RelayCommand? _closeCommand;
        private RelayCommand? _closeAllCommand;
        private RelayCommand? _closeAllButCurrentCommand;
        private RelayCommand? _exitCommand;
        private RelayCommand? _saveCommand;
        private RelayCommand? _saveAllCommand;
        private RelayCommand? _showReferenceSystemsCommand;
        private RelayCommand? _showCoordinateSystemsCommand;
        private RelayCommand? _showEllipsoidsCommand;
        private RelayCommand? _showGeoidsCommand;
        private RelayCommand? _openExplorerCommand;
        private RelayCommand? _manageBackgroundMapsCommand;
        private RelayCommand? _userGuidelinesCommand;
        private RelayCommand? _versionHistoryCommand;
        private RelayCommand? _aboutCommand;
        #endregion

        #region public
        /// <summary>
        /// Read-only for bindings; changes are announced by an explicit `OnPropertyChanged` at the
        /// end of the workspace event handler.
        /// </summary>
        public WorkSpaceBase? SelectedWorkSpace
        {
            get { return _selectedWorkspace; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindowViewModel"/> class
        /// </summary>
        public MainWindowViewModel()
        {
        }

        /// <summary>
        /// Setup class, has to be called after constructor
        /// </summary>
        /// <param name="serviceProvider">Service provider</param>
        public void Setup(IGTServiceProvider serviceProvider)
        {
            // Uses the `serviceProvider` parameter rather than the field, because
            // `_serviceProvider` is still null at this point.
            serviceProvider.LoggingService.LogMessage(ILoggingService.EntryTypeEnum.Info, "Starting to initialize MainWindowViewModel");
            _serviceProvider = serviceProvider;

            // Settings is copied into the public field before anything else reads it; the database
            // step below depends on it.
            Settings = serviceProvider.Settings;

            // Logs the four configured locations so that path problems can be traced from the log
            // alone.
            _serviceProvider.LoggingService.LogMessage("ApplicationPath: " + _serviceProvider.Settings.AppSettings.ApplicationPath);
            _serviceProvider.LoggingService.LogMessage("DataPath: " + _serviceProvider.Settings.AppSettings.DataPath);
            _serviceProvider.LoggingService.LogMessage("PluginLocation: " + _serviceProvider.Settings.AppSettings.PluginLocation);
            _serviceProvider.LoggingService.LogMessage("LuaPackageLocation: " + _serviceProvider.Settings.AppSettings.LuaPackageLocation);

            // Register for workspace events
            _serviceProvider.WorkspaceHandler.AddSubscriber<WorkspaceSelectedEvent>(this);
            // Subscriptions are added before the initial workspace and database are set, so any
            // workspace or database event those calls raise reaches this instance's `Handle`
            // methods.
            _serviceProvider.WorkspaceHandler.AddSubscriber<CoordinateConversionsSelectedEvent>(this);
            // Register for database events
            _serviceProvider.DatabaseHandler.AddSubscriber<DatabaseChangedEvent>(this);

            // Set initial workspace
            _serviceProvider.WorkspaceHandler.SetWorkspace(WorkspaceHandler.WorkspaceNames.FindConversionWS, this, null);

            // Open user database
            if (!String.IsNullOrEmpty(Settings.UserSettings.DatabaseName))
            {
                // Skipped when no database name is stored, so a first start runs without an open
                // database and every connection-gated command stays disabled.
                serviceProvider.LoggingService.LogMessage(String.Format("Initializing database: {0}/{1}", Settings.UserSettings.DatabaseDirectory, Settings.UserSettings.DatabaseName));
                // Routes through `SetDatabase`, the same entry point the database commands use, so
                // the database handler sees one path for opening at startup and from the menu.
                SetDatabase(Settings.UserSettings.DatabaseDirectory, Settings.UserSettings.DatabaseName);
            }
            // `GTransVersion` reads the database handler, which is reachable only once the
            // provider is stored, so bindings are told to read it again now.
            OnPropertyChanged("GTransVersion");
        }

        /// <summary>
        /// Gets service provider, to be used by contained viewmodels (control)
        /// </summary>
        public IGTServiceProvider? ServiceProvider
        {
            // Returns null before Setup; child view models that read it earlier get nothing to
            // work with.
            get
            {
                return _serviceProvider;
            }
        }

        /// <summary>
        /// Gets version of database interface
        /// </summary>
        public string GTransVersion
        {
            get
            {
                // Throws if read before Setup, since the provider is dereferenced with `!`; the
                // value is rebuilt from the handler on each read.
                string version = _serviceProvider!.DatabaseHandler.Version;
                return "GTransGUI " + version;
            }
        }

        #region ISubscribeTo<WorkspaceSelectedEvent>
        /// <summary>
        /// Triggers when workspace is selected
        /// </summary>
        /// <param name="e">Event</param>
        public void Handle(WorkspaceSelectedEvent e)
        {
            // The log text is built from the event's `ToString`.
            _serviceProvider!.LoggingService.LogMessage("MainWindowViewModel recieved WorkspaceSelectedEvent: " + e.ToString());
            // The field is updated before the flags, so property-changed listeners that read
            // `SelectedWorkSpace` while reacting to a flag already see the new workspace.
            _selectedWorkspace = e.SelectedWorkspace;

            // Each of the four flags is computed on its own from the workspace type. Switching
            // from the transformation workspace to the selection workspace sets
            // IsSelectionSelected from false to true and IsTransformationSelected from true to
            // false, raising two notices; the other two flags do not change and raise nothing.
            if (_selectedWorkspace is WSCoordinateConversionSelectionViewModel)
            {
                IsSelectionSelected = true;
            }
            else
            {
                IsSelectionSelected = false;
            }

            if (_selectedWorkspace is WSTransformCoordinateConversionViewModel)
            {
                IsTransformationSelected = true;
            }
            else
            {
                IsTransformationSelected = false;
            }

            // The create workspace type lives in the `CoordinateConversionCreate` namespace,
            // unlike the other three workspace types tested here.
            if (_selectedWorkspace is CoordinateConversionCreate.WSCreateCoordinateConversionViewModel)
            {
                IsCreateSelected = true;
            }
            else
            {
                IsCreateSelected = false;
            }

            if (_selectedWorkspace is WSTransformationEstimationViewModel)
            {
                IsEstimationSelected = true;
            }
            else
            {
                IsEstimationSelected = false;
            }

            // Raised last, after all flags are settled, because the property has no setter to
            // raise it.
            OnPropertyChanged("SelectedWorkSpace");
        }

        /// <summary>
        /// Gets or sets a value indicating whether find/merge workspace is available
        /// Nb! Property sets a flag that will affect CloseAndDispose for the corresponding workspace viewmodels
        /// </summary>
        public bool IsSelectionSelected
        {
            get
            {
                return _isSelectionSelected;
            }

            set
            {
                // The equality guard keeps notifications to real changes, so the repeated
                // assignments in the workspace handler do not cause redundant UI updates.
                if (_isSelectionSelected != value)
                {
                    _isSelectionSelected = value;
                    OnPropertyChanged("IsSelectionSelected");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether transformation workspace is available.
        /// Nb! Property sets a flag that will affect CloseAndDispose for the corresponding workspace viewmodels
        /// </summary>
        public bool IsTransformationSelected
        {
            get
            {
                return _isTransformationSelected;
            }

            set
            {
                // Same change-only pattern as the other flags; an assignment of the current value
                // does nothing.
                if (_isTransformationSelected != value)
                {
                    _isTransformationSelected = value;
                    OnPropertyChanged("IsTransformationSelected");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether create workspace is available.
        /// Nb! Property sets a flag that will affect CloseAndDispose for the corresponding workspace viewmodels
        /// </summary>
        public bool IsCreateSelected
        {
            get
            {
                return _isCreateSelected;
            }

            set
            {
                // Only a real change raises `IsCreateSelected`.
                if (_isCreateSelected != value)
                {
                    _isCreateSelected = value;
                    OnPropertyChanged("IsCreateSelected");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether estimation workspace is available.
        /// Nb! Property sets a flag that will affect CloseAndDispose for the corresponding workspace viewmodels
        /// </summary>
        public bool IsEstimationSelected
        {
            get
            {
                return _isEstimationSelected;
            }

            set
            {
                // Only a real change raises `IsEstimationSelected`.
                if (_isEstimationSelected != value)
                {
                    _isEstimationSelected = value;
                    OnPropertyChanged("IsEstimationSelected");
                }
            }
        }

        /// <summary>
        /// Set main view semi-workspace
        /// </summary>
        /// <param name="param">Semi-workspace name</param>
        private void SetWorkspace(string param)
        {
            // The command parameter string is parsed by member name, so "CreateConversionWS" maps
            // to `WorkspaceNames.CreateConversionWS`. Enum.Parse is case-sensitive here and throws
            // an ArgumentException for a name that is not a member, so the view's parameter
            // strings must match the enum exactly.
            _serviceProvider!.WorkspaceHandler.SetWorkspace((WorkspaceHandler.WorkspaceNames)Enum.Parse(typeof(WorkspaceHandler.WorkspaceNames), param), this, null);
        }
        #endregion

        #region manage database
        /// <summary>
        /// Select database to open
        /// </summary>
        /// <param name="path">Path to database</param>
        /// <param name="name">name of database</param>
        public void SetDatabase(string path, string name)
        {
            // Only forwards to the database handler; the UI learns about the switch through the
            // `DatabaseChangedEvent` handler, not from this call.
            _serviceProvider!.DatabaseHandler.SetDatabase(path, name);
        }

        /// <summary>
        /// Gets database info - path to database
        /// </summary>
        public string? DatabasePath
        {
            get
            {
                // Read live from the handler on each access; the database event handler raises
                // this property so that bindings refresh.
                return _serviceProvider!.DatabaseHandler.DatabasePath;
            }
        }

        /// <summary>
        /// Gets database info - name of database
        /// </summary>
        public string? DatabaseName
        {
            get
            {
                // Read live from the handler; `ActiveDatabase` holds a copy of this value taken at
                // the last database change.
                return _serviceProvider!.DatabaseHandler.DatabaseName;
            }
        }
        #endregion

        /// <summary>
        /// Gets or sets active coordinate conversion viewmodel
        /// </summary>
        public CoordinateConversionViewModel? ActiveConversionVM
        {
            get
            {
                return _activeConversionVM;
            }

            private set
            {
                // The private setter keeps this property driven only by the conversion selection
                // event and the database change handler.
                if (_activeConversionVM != value)
                {
                    _activeConversionVM = value;
                    OnPropertyChanged("ActiveConversionVM");
                }
            }
        }

        /// <summary>
        /// Gets active database
        /// </summary>
        public string? ActiveDatabase
        {
            get
            {
                return _activeDatabase;
            }

            set
            {
                // Only a changed name raises a notice; this call passes an extra `false` argument,
                // unlike the other properties in this class.
                if (_activeDatabase != value)
                {
                    _activeDatabase = value;
                    OnPropertyChanged("ActiveDatabase", false);
                }
            }
        }

        /// <summary>
        /// Triggers when conversion is selected
        /// </summary>
        /// <param name="e">Event</param>
        public void Handle(CoordinateConversionsSelectedEvent e)
        {
            // The event's conversion is stored as it arrives, including null, and the setter
            // raises a notice only when the value differs.
            ActiveConversionVM = e.SelectedCoordinateConversion;
        }

        /// <summary>
        /// Triggers when active database is changed
        /// </summary>
        /// <param name="e">Event</param>
        public void Handle(DatabaseChangedEvent e)
        {
            // The name is copied from the handler instead of taken from the event, so it matches
            // the handler's current state.
            ActiveDatabase = _serviceProvider!.DatabaseHandler.DatabaseName;
            // The path can change with the name kept, so it is announced on every change.
            OnPropertyChanged("DatabasePath");
            // Any active conversion is dropped on every database change; `ActiveConversionVM` is
            // raised only if one was set.
            ActiveConversionVM = null;
        }
        #endregion

        #region commands, semi-workspaces
        /// <summary>
        /// Gets command for selecting semi-workspace, enable always
        /// </summary>
        public ICommand SelectWorkspaceCommand
        {
            get
            {
                if (_selectWorkspaceCommand == null)
                {
                    // Always enabled; the parameter must be non-null, because `ToString()` on a
                    // null parameter throws before `SetWorkspace` runs.
                    _selectWorkspaceCommand = new(param => SetWorkspace(param.ToString()!), param => true);
                }
                return _selectWorkspaceCommand;
            }
        }
        #endregion

        #region commands, import
        /// <summary>
        /// Import coordinate conversion, enabled when there is a database connection
        /// </summary>
        public ICommand ImportCoordinateConversionCommand
        {
            get
            {
                if (_importCoordinateConversionCommand == null)
                {
                    // Enabled only while the database handler reports a connection, because
                    // imported conversions are written straight into the database.
                    _importCoordinateConversionCommand = new(param => ImportCoordinateConversion(), param => _serviceProvider!.DatabaseHandler.HasDatabaseConnection);
                }

                return _importCoordinateConversionCommand;
            }
        }

        /// <summary>
        /// Add coordinate conversions to database (overwrite if it exists)
        /// </summary>
        /// <param name="conversions">Conversions to add to database</param>
        private void AddConversionsToDB(List<CoordinateConversion> conversions)
        {
            // Continues only when the checksum and duplicate checks pass; a rejected checksum
            // warning leaves the database untouched.
            if (CheckImportedConversions(conversions, out List<CoordinateConversion>? checkedConversions))
            {
                // The review dialog gets only settings and the dialog service, with no database
                // handler, so it cannot write to the database itself.
                GTransViewModelService viewModelService = new()
                {
                    Settings = _serviceProvider!.Settings,
                    DialogService = _serviceProvider!.DialogService
                };

                // The list passed here is the de-duplicated result of the check, not the raw
                // import.
                ReviewAndStoreImportedConversionsViewModel vm = new (checkedConversions!, viewModelService);

                // Only an explicit OK counts; Cancel (false) and a closed dialog (null) both skip
                // saving.
                bool? yes = _serviceProvider!.DialogService.ShowDialog(this, vm);
                if (yes is true)
                {
                    // Saves the dialog's `CoordinateConversions` collection, so edits or removals
                    // made during review are what get stored.
                    foreach (CoordinateConversion container in vm.CoordinateConversions)
                    {
                        // Each conversion is stored as new on its own; a failure shows one message
                        // naming that conversion, and the loop goes on with the rest.
                        if (!_serviceProvider!.DatabaseHandler.ChangeConversion(container, DomainModel.ChangeObject.New))
                        {
                            GTransMessageBoxViewModel errorViewModel = new()
                            {
                                Caption = Properties.ResourceKeys.ErrorDatabase,
                                OkOnly = true,
                                Message = String.Format(Properties.Resource.ErrorCouldNotSaveConversions, container.Name),
                                Header = Properties.ResourceKeys.Message,
                            };
                            _serviceProvider.DialogService.ShowDialog(this, errorViewModel);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Import coordinate conversion lua script
        /// </summary>
        private void ImportCoordinateConversion()
        {
            // Several Lua scripts can be picked at once; the dialog opens in the folder remembered
            // from the last import.
            OpenFileDialogSettings dialogSettings = new ()
            {
                Multiselect = true,
                Title = Properties.ResourceKeys.ImportConversions,
                Filter = Properties.ResourceKeys.ImportConversionsFiles,
                DefaultExt = ".lua",
                InitialDirectory = Settings!.UserSettings.ConversionDirectory,
            };

            // Only an OK result continues; a cancelled dialog leaves the settings and the current
            // directory unchanged.
            bool ? result = _serviceProvider!.DialogService.ShowOpenFileDialog(this, dialogSettings);
            if (result is true)
            {
                var fileNames = dialogSettings.FileNames;
                // Guards against an OK result with no files, which would otherwise fail on
                // `fileNames[0]`.
                if (fileNames.Length > 0)
                {
                    // The folder of the first file is used for the whole batch, both as the
                    // working directory and as the remembered folder.
                    string luaFilesDirectory = Path.GetDirectoryName(fileNames[0])!;
                    string current = Directory.GetCurrentDirectory();
                    // The process working directory is switched for the duration of the loop, so
                    // relative paths opened while the scripts run resolve against the scripts'
                    // folder. The previous directory is restored after the loop.
                    Directory.SetCurrentDirectory(luaFilesDirectory);

                    List<CoordinateConversion> conversions = new();
                    foreach (string fileName in fileNames)
                    {
                        // A fresh helper is built for each file, so error text read after a script
                        // belongs to that script alone.
                        GTransHelperLuaCLR luaHelper = new (Settings.AppSettings.DataPath);
                        luaHelper.OpenExtendedLuaLibs();
                        // Results are collected before the error check, so whatever a script
                        // produced is still imported even when an error is reported for it.
                        conversions.AddRange(luaHelper.GetCoordinateConversionsFromLuaScript(fileName));
                        // A parse error message takes precedence: when both error texts are set,
                        // only the parse error is shown, so each file yields at most one message.
                        if (!String.IsNullOrEmpty(luaHelper.LuaLatestErrorMessage))
                        {
                            GTransMessageBoxViewModel messageBoxViewModel = new()
                            {
                                Caption = Properties.ResourceKeys.ErrorLua,
                                OkOnly = true,
                                Message = String.Format(Properties.Resource.ErrorLuaFileParse, fileName, luaHelper.LuaLatestErrorMessage),
                                Header = Properties.ResourceKeys.Message,
                            };
                            _serviceProvider.DialogService.ShowDialog(this, messageBoxViewModel);
                        }
                        else
                        {
                            // A script that parsed but failed while running is reported with the
                            // runtime error text and the file name.
                            if (!String.IsNullOrEmpty(luaHelper.LatestError))
                            {
                                GTransMessageBoxViewModel messageBoxViewModel = new()
                                {
                                    Caption = Properties.ResourceKeys.ErrorLua,
                                    OkOnly = true,
                                    Message = String.Format(Properties.Resource.ErrorLuaFileRun, fileName, luaHelper.LatestError),
                                    Header = Properties.ResourceKeys.Message,
                                };
                                _serviceProvider.DialogService.ShowDialog(this, messageBoxViewModel);
                            }
                        }
                    }
                    // Restores the working directory that was current before the batch, before
                    // settings are saved and dialogs are shown.
                    Directory.SetCurrentDirectory(current);

                    // The batch folder is remembered and saved even when no conversions were read.
                    Settings.UserSettings.ConversionDirectory = luaFilesDirectory;
                    Settings.Save();

                    // An empty result from every file leads to a single warning instead of an
                    // empty review dialog.
                    if (conversions.Count > 0)
                    {
                        // Non-empty results go through the checksum and duplicate checks and then
                        // the review dialog.
                        AddConversionsToDB(conversions);
                    }
                    else
                    {
                        GTransMessageBoxViewModel messageBoxViewModel = new()
                        {
                            Caption = Properties.ResourceKeys.Warning,
                            OkOnly = true,
                            Message = Properties.Resource.WarningNoConversionsRead,
                            Header = Properties.ResourceKeys.Message,
                        };
                        _serviceProvider.DialogService.ShowDialog(this, messageBoxViewModel);
                    }
                }
            }
        }

        /// <summary>
        /// Import coordinate conversion - old TF transformation
        /// </summary>
        public ICommand ImportCoordinateConversionTFCommand
        {
            get
            {
                if (_importCoordinateConversionTFCommand == null)
                {
                    // Gated on a database connection like the Lua import, since accepted TF
                    // conversions are saved immediately.
                    _importCoordinateConversionTFCommand = new (param => ImportCoordinateConversionTF(), param => _serviceProvider!.DatabaseHandler.HasDatabaseConnection);
                }

                return _importCoordinateConversionTFCommand;
            }
        }

        /// <summary>
        /// Import coordinate conversion TF file
        /// </summary>
        private void ImportCoordinateConversionTF()
        {
            // Multiselect is not set here, unlike the Lua import, so the file list normally holds
            // one entry.
            OpenFileDialogSettings dialogSettings = new ()
            {
                Title = Properties.ResourceKeys.ImportConversionsTF,
                Filter = Properties.ResourceKeys.ImportConversionsFilesTF,
                DefaultExt = "*.tf;*.tfi",
                InitialDirectory = Settings!.UserSettings.ConversionTFDirectory,
            };

            bool ? result = _serviceProvider!.DialogService.ShowOpenFileDialog(this, dialogSettings);
            if (result is true)
            {
                var fileNames = dialogSettings.FileNames;
                if (fileNames.Length > 0)
                {
                    // The folder of the first file is used as the working directory while
                    // importing and is saved as the remembered TF folder.
                    string conversionFilesDirectory = Path.GetDirectoryName(fileNames[0])!;
                    string current = Directory.GetCurrentDirectory();
                    Directory.SetCurrentDirectory(conversionFilesDirectory);
                    List<CoordinateConversion> conversions = new();
                    foreach (string fileName in fileNames)
                    {
                        FileInfo file = new(fileName);

                        // Lower-casing makes ".TF" and ".Tfi" match too; files with other
                        // extensions are skipped without a message.
                        string extension = file.Extension.ToLower();
                        if ((extension == ".tf") || (extension == ".tfi"))
                        {
                            // The importer appends into the shared list, so a single file can add
                            // more than one conversion.
                            DomainModel.UIDataProvider.ImportOldTfFile(fileName, conversions);
                        }
                    }
                    // The working directory is restored once every file has been read.
                    Directory.SetCurrentDirectory(current);

                    Settings.UserSettings.ConversionTFDirectory = conversionFilesDirectory;
                    Settings.Save();

                    if (conversions.Count > 0)
                    {
                        // TF imports skip the checksum and duplicate checks; instead each
                        // conversion gets its own review dialog and is saved alone.
                        foreach (CoordinateConversion rawimport in conversions)
                        {
                            ReviewTFImportedFileViewModel viewModel = new(_serviceProvider!, rawimport);
                            // Cancelling one review skips only that conversion; the loop continues
                            // with the next one.
                            bool? yes = _serviceProvider!.DialogService.ShowDialog(this, viewModel);
                            if (yes is true)
                            {
                                // Saves what the review dialog produced, not the raw imported
                                // object.
                                CoordinateConversion conversion = viewModel.GetConversion();
                                if (!_serviceProvider.DatabaseHandler.ChangeConversion(conversion, DomainModel.ChangeObject.New))
                                {
                                    GTransMessageBoxViewModel errorViewModel = new()
                                    {
                                        Caption = Properties.ResourceKeys.ErrorDatabase,
                                        OkOnly = true,
                                        Message = String.Format(Properties.Resource.ErrorCouldNotSaveConversions, conversion.Name),
                                        Header = Properties.ResourceKeys.Message,
                                    };
                                    _serviceProvider.DialogService.ShowDialog(this, errorViewModel);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Shown when no file produced a conversion, including when every chosen
                        // file had an unrecognised extension.
                        GTransMessageBoxViewModel messageBoxViewModel = new()
                        {
                            Caption = Properties.ResourceKeys.Warning,
                            OkOnly = true,
                            Message = Properties.Resource.WarningNoConversionsRead,
                            Header = Properties.ResourceKeys.Message,
                        };
                        _serviceProvider.DialogService.ShowDialog(this, messageBoxViewModel);
                    }
                }
            }
        }

        /// <summary>
        /// Check checksums of imported conversions and merge conversions with the same name
        /// </summary>
        /// <param name="conversions">Imported conversions</param>
        /// <param name="checkedContainers">Conversions that passed the check</param>
        /// <returns>True if the checked conversions may be stored</returns>
        private bool CheckImportedConversions(List<CoordinateConversion>? conversions, out List<CoordinateConversion>? checkedContainers)
        {
            // Set to null first, so every false return hands back null to the caller.
            checkedContainers = null;
            if (conversions == null)
            {
                return false;
            }

            foreach (CoordinateConversion conversion in conversions)
            {
                conversion.CalculateChecksum();
                // Any conversion whose stored Checksum differs from a freshly calculated one
                // triggers a yes/no warning. Yes refreshes the stored checksum with
                // `RefreshCheckum`. No aborts the whole import, including conversions that passed.
                if (conversion.Checksum != conversion.CalculateChecksum())
                {
                    GTransMessageBoxViewModel messageBoxViewModel = new()
                    {
                        Caption = Properties.ResourceKeys.Warning,
                        Message = Properties.Resource.ConversionChecksumMismatch,
                        Header = Properties.ResourceKeys.Message,
                    };

                    bool? yes = _serviceProvider!.DialogService.ShowDialog(this, messageBoxViewModel);
                    if (yes is true)
                    {
                        conversion.RefreshCheckum();
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            // With zero or one conversion there is nothing to merge, so the input list itself is
            // returned.
            if (conversions.Count < 2)
            {
                checkedContainers = conversions;
                return true;
            }

            // Duplicates are keyed by Name, and the first conversion with a given name is kept.
            // For the input A(c1), B, A(c2), one checksum error is shown and the result holds
            // A(c1) and B. A later duplicate with the same checksum is dropped silently. A null
            // Name throws from the dictionary lookup.
            Dictionary<string, CoordinateConversion> uniqueConversions = new();
            foreach (CoordinateConversion conversion in conversions)
            {
                if (uniqueConversions.ContainsKey(conversion.Name))
                {
                    // Reports a clash between same-named conversions; the later one is still
                    // dropped and the method still returns true.
                    if (conversion.Checksum != uniqueConversions[conversion.Name].Checksum)
                    {
                        GTransMessageBoxViewModel errorViewModel = new()
                        {
                            Caption = Properties.ResourceKeys.Error,
                            OkOnly = true,
                            Message = "Checksum mismatch in coordinat containers",
                            Header = Properties.ResourceKeys.Message,
                        };
                        _serviceProvider!.DialogService.ShowDialog(this, errorViewModel);
                    }
                }
                else
                {
                    uniqueConversions.Add(conversion.Name, conversion);
                }
            }

            // The result is a new list built from the kept conversions.
            checkedContainers = uniqueConversions.Values.ToList();
            return true;
        }
        #endregion

        #region commands, database

        /// <summary>
        /// Clear database for conversions
        /// </summary>
        public ICommand ClearDatabaseCommand
        {
            get
            {
                if (_clearDatabaseCommand == null)
                {
                    // Enabled only with a database connection.
                    _clearDatabaseCommand = new (param => ClearDatabase(), param => _serviceProvider!.DatabaseHandler.HasDatabaseConnection);
                }

                return _clearDatabaseCommand;
            }
        }

        /// <summary>
        /// Clear database of conversions that are not opened (as it would otherwise cause inconsitencies)
        /// </summary>
        private void ClearDatabase()
        {
            // All open conversions are closed first, because clearing underneath them would leave
            // open views out of step with the database.
            if (!_serviceProvider!.WorkspaceHandler.CloseCoordinateConversions(ConversionSelectionEnum.All, this, false))
            {
                return; // User canceled
            }

            GTransMessageBoxViewModel messageBoxViewModel = new()
            {
                Caption = Properties.ResourceKeys.Warning,
                Message = Properties.Resource.WarningClearDatabase,
                Header = Properties.ResourceKeys.Message,
            };

            // A second, explicit confirmation is needed before the destructive clear.
            bool? yes = _serviceProvider.DialogService.ShowDialog(this, messageBoxViewModel);
            if (yes is true)
            {
                _serviceProvider.DatabaseHandler.ClearDatabase();
                // After clearing, the view returns to the find workspace, the same one Setup
                // starts with.
                _serviceProvider.WorkspaceHandler.SetWorkspace(WorkspaceHandler.WorkspaceNames.FindConversionWS, this, null);
            }
        }

        /// <summary>
        /// Create new database for use
        /// </summary>
        public ICommand CreateDatabaseCommand
        {
            get
            {
                if (_createDatabaseCommand == null)
                {
                    // Always enabled, since creating a database does not need an existing
                    // connection.
                    _createDatabaseCommand = new (param => CreateDatabase(), param => true);
                }

                return _createDatabaseCommand;
            }
        }

        /// <summary>
        /// Open dialog to create new database
        /// </summary>
        private void CreateDatabase()
        {
            // Closes every open conversion before switching databases; the method stops if closing
            // does not go ahead.
            if (!_serviceProvider!.WorkspaceHandler.CloseCoordinateConversions(ConversionSelectionEnum.All, this, false))
            {
                return; // User canceled
            }

            SaveFileDialogSettings dialogSettings = new()
            {
                Title = Properties.ResourceKeys.DatabaseCreateTitle,
                Filter = Properties.ResourceKeys.DatabaseFiles,
                DefaultExt = ".gdb",
                OverwritePrompt = true,
                CheckFileExists = false,
            };

            // Falls back to the application data folder when the remembered database folder no
            // longer exists.
            if (Directory.Exists(Settings!.UserSettings.DatabaseDirectory))
            {
                dialogSettings.InitialDirectory = Settings!.UserSettings.DatabaseDirectory;
            }
            else
            {
                dialogSettings.InitialDirectory = Settings!.AppSettings.DataPath;
            }

            // The overwrite prompt only asks the user; no file is created or replaced by the
            // dialog itself.
            bool ? result = _serviceProvider.DialogService.ShowSaveFileDialog(this, dialogSettings);
            if (result is true)
            {
                string fileName = dialogSettings.FileName;

                // The chosen file is opened as the active database and then cleared. Picking an
                // existing file and confirming the overwrite therefore empties it in place rather
                // than replacing it.
                SetDatabase(System.IO.Path.GetDirectoryName(fileName)!, System.IO.Path.GetFileName(fileName));
                _serviceProvider.DatabaseHandler.ClearDatabase();
            }
        }

        /// <summary>
        /// Select database for use
        /// </summary>
        public ICommand SelectDatabaseCommand
        {
            get
            {
                if (_selectDatabaseCommand == null)
                {
                    // Always enabled, so a database can be chosen when none is open.
                    _selectDatabaseCommand = new (param => SelectDatabase(), param => true);
                }

                return _selectDatabaseCommand;
            }
        }

        /// <summary>
        /// Open dialog to select database, older databases are updated after a backup copy has been made
        /// </summary>
        private void SelectDatabase()
        {
            // Open conversions are closed before another database can be chosen.
            if (!_serviceProvider!.WorkspaceHandler.CloseCoordinateConversions(ConversionSelectionEnum.All, this, false))
            {
                return; // User canceled
            }

            OpenFileDialogSettings dialogSettings = new()
            {
                Multiselect = false,
                Title = Properties.ResourceKeys.DatabaseOpenTitle,
                Filter = Properties.ResourceKeys.DatabaseFiles,
                DefaultExt = ".gdb",
                InitialDirectory = Settings!.UserSettings.DatabaseDirectory,
            };

            bool? result = _serviceProvider.DialogService.ShowOpenFileDialog(this, dialogSettings);
            if (result is true)
            {
                // Single selection, so the first entry is the chosen file.
                string fileName = dialogSettings.FileNames[0];

                // Databases reporting a version below 2 need an upgrade before they are opened;
                // the second out value is discarded.
                if (DomainModel.DatabaseServices.GetDatabaseVersion(fileName, out bool _) < 2)
                {
                    string databaseDirectory = Path.GetDirectoryName(fileName)!;
                    // The backup name is the database's base name followed by "_backup_", a local
                    // timestamp in yyyyMMdd_HHmmss form and ".gdb", stored in a "backups" folder
                    // next to the database.
                    string backupFileName = Path.GetFileNameWithoutExtension(fileName) + "_backup_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".gdb";
                    string backupDirectory = Path.Combine(databaseDirectory, "backups");
                    string backupPath = Path.Combine(backupDirectory, backupFileName);

                    GTransMessageBoxViewModel questionViewModel = new()
                    {
                        Caption = Properties.ResourceKeys.Warning,
                        Message = string.Format(Properties.Resource.DatabaseUpdateQuestion, backupPath),
                        Header = Properties.ResourceKeys.Message,
                    };

                    // Declining the upgrade leaves the previously open database in place, although
                    // its conversions have already been closed.
                    bool? yes = _serviceProvider.DialogService.ShowDialog(this, questionViewModel);
                    if (yes is true)
                    {
                        try
                        {
                            // The backup folder is created on first use.
                            if (!Directory.Exists(backupDirectory))
                            {
                                Directory.CreateDirectory(backupDirectory);
                            }

                            // The copy does not overwrite, so a backup with the same name throws.
                            // The catch below reports it, and the update does not run.
                            File.Copy(fileName, backupPath);

                            // The database is opened only after a successful update; on failure
                            // the message points to the backup path.
                            if (!DomainModel.DatabaseServices.UpdateDatabase(fileName))
                            {
                                GTransMessageBoxViewModel errorViewModel = new()
                                {
                                    Caption = Properties.ResourceKeys.Warning,
                                    OkOnly = true,
                                    Message = string.Format(Properties.Resource.DatabaseUpdateError, backupPath),
                                    Header = Properties.ResourceKeys.Message,
                                };
                                _serviceProvider.DialogService.ShowDialog(this, errorViewModel);
                            }
                            else
                            {
                                SetDatabase(Path.GetDirectoryName(fileName)!, Path.GetFileName(fileName));
                            }
                        }
                        catch (Exception ex)
                        {
                            GTransMessageBoxViewModel errorViewModel = new()
                            {
                                Caption = Properties.ResourceKeys.Warning,
                                OkOnly = true,
                                Message = string.Format(Properties.Resource.DatabaseUpdateError, backupPath) + "\n" + ex.Message,
                                Header = Properties.ResourceKeys.Message,
                            };
                            _serviceProvider.DialogService.ShowDialog(this, errorViewModel);
                        }
                    }
                }
                else
                {
                    // Databases at version 2 or later open directly, without a backup.
                    SetDatabase(Path.GetDirectoryName(fileName)!, Path.GetFileName(fileName));
                }
            }
        }

        /// <summary>
        /// Show settings
        /// </summary>
        public ICommand ShowSettingsCommand
        {
            get
            {
                if (_showSettingsCommand == null)
                {
                    _showSettingsCommand = new (param => ShowSettings(), param => true);
                }

                return _showSettingsCommand;
            }
        }

        /// <summary>
        /// Open settings dialog
        /// </summary>
        private void ShowSettings()
        {
            // The dialog works on its own view model; settings change only on OK.
            SettingsDialogViewModel viewModel = new(_serviceProvider!);
            bool? yes = _serviceProvider!.DialogService.ShowDialog(this, viewModel);
            if (yes is true)
            {
                // Each edited value is copied back into the user settings and then saved once, so
                // a cancelled dialog leaves both memory and disk unchanged.
                _serviceProvider.Settings.UserSettings.ExtraPrecisionLatLong = viewModel.ExtraPrecisionLatLong;
                _serviceProvider.Settings.UserSettings.ExtraPrecisionHeight = viewModel.ExtraPrecisionHeight;
                _serviceProvider.Settings.UserSettings.ExtraPrecisionPlane = viewModel.ExtraPrecisionPlane;
                _serviceProvider.Settings.UserSettings.ExtraPrecisionCart = viewModel.ExtraPrecisionCart;
                _serviceProvider.Settings.UserSettings.ExtraPrecisionOthers = viewModel.ExtraPrecisionOthers;
                _serviceProvider.Settings.UserSettings.LatLongPresentation = viewModel.LatLongPresentation;
                _serviceProvider.Settings.UserSettings.MapCoordinateSize = viewModel.MapCoordinateSize;
                _serviceProvider.Settings.UserSettings.MapTextSize = viewModel.MapTextSize;
                _serviceProvider.Settings.UserSettings.EstimationPlaneMaxNrIterations = viewModel.MaxNrIterationsEstimationPlane;
                _serviceProvider.Settings.UserSettings.EstimationPlaneNormalizedResidualsWarning = viewModel.NormalizedResidualsWarning;

                _serviceProvider.Settings.Save();
            }
        }

        /// <summary>
        /// Shows reference systems that are currently in database
        /// </summary>
        public ICommand ShowReferenceSystemsCommand
        {
            get
            {
                if (_showReferenceSystemsCommand == null)
                {
                    // Enabled only with a database connection and no conversion selected in the
                    // workspace handler; the same condition gates the ellipsoid, coordinate system
                    // and geoid browsers.
                    _showReferenceSystemsCommand = new (param => ShowReferenceSystems(), param => _serviceProvider!.DatabaseHandler.HasDatabaseConnection && (_serviceProvider!.WorkspaceHandler.SelectedCoordinateConversionVM == null));
                }

                return _showReferenceSystemsCommand;
            }
        }

        /// <summary>
        /// Shows reference systems that are currently in database
        /// </summary>
        private void ShowReferenceSystems()
        {
            // The service is set to read-only with unique edit mode, so the selector serves as a
            // browser; its return value is ignored.
            GTransViewModelService viewModelService = new()
            {
                DialogService = _serviceProvider!.DialogService,
                DatabaseHandler = _serviceProvider!.DatabaseHandler,
                Owner = this,
                Settings = Settings!,
                IsReadOnly = true,
                UniqueEditMode = true,
            };

            UserSelect.SelectReferenceSystem(viewModelService, false);
        }

        /// <summary>
        /// Shows coordinate systems that are currently in database
        /// </summary>
        public ICommand ShowCoordinateSystemsCommand
        {
            get
            {
                if (_showCoordinateSystemsCommand == null)
                {
                    // Same gating as the reference system browser.
                    _showCoordinateSystemsCommand = new (param => ShowCoordinateSystems(), param => _serviceProvider!.DatabaseHandler.HasDatabaseConnection && (_serviceProvider!.WorkspaceHandler.SelectedCoordinateConversionVM == null));
                }

                return _showCoordinateSystemsCommand;
            }
        }

        /// <summary>
        /// Shows coordinate systems that are currently in database
        /// </summary>
        private void ShowCoordinateSystems()
        {
            // Read-only browsing of coordinate systems; any selection result is discarded.
            GTransViewModelService viewModelService = new()
            {
                DialogService = _serviceProvider!.DialogService,
                DatabaseHandler = _serviceProvider!.DatabaseHandler,
                Owner = this,
                Settings = Settings!,
                IsReadOnly = true,
                UniqueEditMode = true,
            };

            UserSelect.SelectCoordinateSystem(viewModelService, false);
        }

        /// <summary>
        /// Shows ellipsoids that are currently in database
        /// </summary>
        public ICommand ShowEllipsoidsCommand
        {
            get
            {
                if (_showEllipsoidsCommand == null)
                {
                    // Same gating as the other database browsers.
                    _showEllipsoidsCommand = new (param => ShowEllipsoids(), param => _serviceProvider!.DatabaseHandler.HasDatabaseConnection && (_serviceProvider!.WorkspaceHandler.SelectedCoordinateConversionVM == null));
                }

                return _showEllipsoidsCommand;
            }
        }

        /// <summary>
        /// Shows ellipsoids that are currently in database
        /// </summary>
        private void ShowEllipsoids()
        {
            // Read-only ellipsoid browser built like the other three.
            GTransViewModelService viewModelService = new()
            {
                DialogService = _serviceProvider!.DialogService,
                DatabaseHandler = _serviceProvider!.DatabaseHandler,
                Owner = this,
                Settings = Settings!,
                IsReadOnly = true,
                UniqueEditMode = true,
            };

            UserSelect.SelectEllipsoid(viewModelService, false);
        }

        /// <summary>
        /// Shows geoid models that are currently in database
        /// </summary>
        public ICommand ShowGeoidsCommand
        {
            get
            {
                if (_showGeoidsCommand == null)
                {
                    // Same gating as the other database browsers.
                    _showGeoidsCommand = new (param => ShowGeoids(), param => _serviceProvider!.DatabaseHandler.HasDatabaseConnection && (_serviceProvider!.WorkspaceHandler.SelectedCoordinateConversionVM == null));
                }

                return _showGeoidsCommand;
            }
        }

        /// <summary>
        /// Shows geoids that are currently in database
        /// </summary>
        private void ShowGeoids()
        {
            // Read-only geoid model browser; the selection result is ignored.
            GTransViewModelService viewModelService = new()
            {
                DialogService = _serviceProvider!.DialogService,
                DatabaseHandler = _serviceProvider!.DatabaseHandler,
                Owner = this,
                Settings = Settings!,
                IsReadOnly = true,
                UniqueEditMode = true,
            };

            UserSelect.SelectGeoidModel(viewModelService, false);
        }
        #endregion

        #region commands, file
        /// <summary>
        /// Gets command for new conversion, enable always
        /// </summary>
        public ICommand NewCommand
        {
            get
            {
                if (_newCommand == null)
                {
                    // Always enabled; no database connection is needed to start a conversion.
                    _newCommand = new(param => NewConversion(), param => true);
                }
                return _newCommand;
            }
        }

        /// <summary>
        /// Initialize a new conversion
        /// </summary>
        private void NewConversion()
        {
            GTransViewModelService viewModelService = new()
            {
                DialogService = _serviceProvider!.DialogService,
                DatabaseHandler = _serviceProvider!.DatabaseHandler,
                Owner = this,
                Settings = Settings!,
            };

            // A blank conversion is built here and wrapped in a view model for the create
            // workspace.
            CoordinateConversion container = new("", "", "", false, null, new Uuid(0L, 0L));

            // The `as` cast gives null if `Apply` returns a different view model type, and that
            // null is passed on to the workspace switch.
            CoordinateConversionViewModel? viewModel = GenerateViewModels.Apply(container, viewModelService, null) as CoordinateConversionViewModel;
            // The workspace switch result is discarded.
            bool _ = _serviceProvider!.WorkspaceHandler.SetWorkspace(WorkspaceHandler.WorkspaceNames.CreateConversionWS, this, viewModel);
        }

        /// <summary>
        /// Gets command for open conversion, enable always
        /// </summary>
        public ICommand OpenCommand
        {
            get
            {
                if (_openCommand == null)
                {
                    // Always enabled; opening reads files and does not touch the database.
                    _openCommand = new(param => OpenSelectedConversion(), param => true);
                }
                return _openCommand;
            }
        }

        /// <summary>
        /// Open selected conversions
        /// </summary>
        private void OpenSelectedConversion()
        {
            // Uses the Lua filter and the remembered conversion folder, although the loop below
            // also accepts TF files.
            OpenFileDialogSettings dialogSettings = new()
            {
                Multiselect = true,
                Title = Properties.ResourceKeys.OpenConversionTitle,
                Filter = Properties.ResourceKeys.ImportConversionsFiles,
                DefaultExt = ".lua",
                InitialDirectory = Settings!.UserSettings.ConversionDirectory,
            };

            bool? result = _serviceProvider!.DialogService.ShowOpenFileDialog(this, dialogSettings);
            if (result is true)
            {
                var fileNames = dialogSettings.FileNames;
                if (fileNames.Length > 0)
                {
                    string luaFilesDirectory = Path.GetDirectoryName(fileNames[0])!;
                    string current = Directory.GetCurrentDirectory();
                    // The working directory is switched to the first file's folder while reading,
                    // then restored, as in the import commands.
                    Directory.SetCurrentDirectory(luaFilesDirectory);
                    List<CoordinateConversion> conversions = new();
                    foreach (string fileName in fileNames)
                    {
                        FileInfo file = new(fileName);
                        string extension = file.Extension.ToLower();
                        // Unknown extensions are ignored without a message.
                        if ((extension == ".tf") || (extension == ".tfi"))
                        {
                            // TF files are parsed into the shared list without a review dialog.
                            DomainModel.UIDataProvider.ImportOldTfFile(fileName, conversions);
                        }
                        else if (extension == ".lua")
                        {
                            GTransHelperLuaCLR luaHelper = new (Settings.AppSettings.DataPath);
                            luaHelper.OpenExtendedLuaLibs();
                            // Lua results are added without checking the helper's error texts, so
                            // a failing script adds what it produced and reports nothing.
                            conversions.AddRange(luaHelper.GetCoordinateConversionsFromLuaScript(fileName));
                        }
                    }
                    Directory.SetCurrentDirectory(current);

                    // The conversion folder setting is updated even when TF files were chosen.
                    Settings.UserSettings.ConversionDirectory = luaFilesDirectory;
                    Settings.Save();

                    if (conversions.Count > 0)
                    {
                        GTransViewModelService viewModelService = new()
                        {
                            DialogService = _serviceProvider!.DialogService,
                            DatabaseHandler = _serviceProvider!.DatabaseHandler,
                            Owner = this,
                            Settings = _serviceProvider.Settings,
                        };

                        // Each conversion gets its own view model and is opened in the workspace
                        // handler; nothing is saved to the database here.
                        foreach (CoordinateConversion convert in conversions)
                        {
                            CoordinateConversionViewModel? viewModel = GenerateViewModels.Apply(convert, viewModelService, null) as CoordinateConversionViewModel;
                            _serviceProvider!.WorkspaceHandler.OpenCoordinateConversion(viewModel!, this, true);
                        }
                    }
                    else
                    {
                        // A single warning when no file produced a conversion.
                        GTransMessageBoxViewModel messageBoxViewModel = new()
                        {
                            Caption = Properties.ResourceKeys.Warning,
                            Message = Properties.Resource.WarningNoConversionsRead,
                            Header = Properties.ResourceKeys.Message,
                        };
                        _serviceProvider.DialogService.ShowDialog(this, messageBoxViewModel);
                    }
                }
            }
        }

        /// <summary>
        /// Gets command for exit program, enable always
        /// </summary>
        public ICommand ExitCommand
        {
            get
            {
                if (_exitCommand == null)
                {
                    _exitCommand = new (param => ExitProgram(), param => true);
                }
                return _exitCommand;
            }
        }

        /// <summary>
        /// Save and exit transformation
        /// </summary>
        private void ExitProgram()
        {
            // Exits by closing the main window, so the window's normal closing handling runs
            // before the application ends.
            System.Windows.Application.Current.MainWindow.Close();
        }

        /// <summary>
        /// Gets command for close conversion, enable always
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                {
                    // Enabled only while a conversion is selected in the workspace handler; both
                    // other close commands use the same condition.
                    _closeCommand = new (param => CloseCurrent(), param => _serviceProvider!.WorkspaceHandler.SelectedCoordinateConversionVM != null);
                }
                return _closeCommand;
            }
        }

        /// <summary>
        /// Close current coordinate conversion
        /// </summary>
        private void CloseCurrent()
        {
            // The three close commands differ only in the selection passed: Current, All or
            // AllButCurrent.
            _serviceProvider!.WorkspaceHandler.CloseCoordinateConversions(ConversionSelectionEnum.Current, this, false);
        }

        /// <summary>
        /// Gets command for close all conversion, enable always
        /// </summary>
        public ICommand CloseAllCommand
        {
            get
            {
                if (_closeAllCommand == null)
                {
                    // Shares the selected-conversion gate with the single close command.
                    _closeAllCommand = new (param => CloseAll(), param => _serviceProvider!.WorkspaceHandler.SelectedCoordinateConversionVM != null);
                }
                return _closeAllCommand;
            }
        }

        /// <summary>
        /// Close all coordinate conversion
        /// </summary>
        private void CloseAll()
        {
            // Closes every open conversion, the same call the database commands make before
            // switching databases.
            _serviceProvider!.WorkspaceHandler.CloseCoordinateConversions(ConversionSelectionEnum.All, this, false);
        }

        /// <summary>
        /// Gets command for close all but current conversion, enable always
        /// </summary>
        public ICommand CloseAllButCurrentCommand
        {
            get
            {
                if (_closeAllButCurrentCommand == null)
                {
                    // Also requires a selected conversion, which this variant keeps open.
                    _closeAllButCurrentCommand = new (param => CloseAllButCurrent(), param => _serviceProvider!.WorkspaceHandler.SelectedCoordinateConversionVM != null);
                }
                return _closeAllButCurrentCommand;
            }
        }

        /// <summary>
        /// Close all except selected coordinate conversion
        /// </summary>
        private void CloseAllButCurrent()
        {
            // Keeps the selected conversion open and closes the rest.
            _serviceProvider!.WorkspaceHandler.CloseCoordinateConversions(ConversionSelectionEnum.AllButCurrent, this, false);
        }

        /// <summary>
        /// Gets command for saving conversion
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                if (_saveCommand == null)
                {
                    // Enabled only when the current conversion is modified and a database is
                    // connected.
                    _saveCommand = new RelayCommand(param => SaveSelectedConversion(), param => _serviceProvider!.WorkspaceHandler.CurrentConversionModified && _serviceProvider!.DatabaseHandler.HasDatabaseConnection);
                }
                return _saveCommand;
            }
        }

        /// <summary>
        /// Save selected conversion
        /// </summary>
        private void SaveSelectedConversion()
        {
            // Saving is delegated to the workspace handler, which writes only the current
            // conversion.
            _serviceProvider!.WorkspaceHandler.SaveCoordinateConversions(ConversionSelectionEnum.Current);
        }

        /// <summary>
        /// Gets command for saving all conversion
        /// </summary>
        public ICommand SaveAllCommand
        {
            get
            {
                if (_saveAllCommand == null)
                {
                    // Enabled when any open conversion is modified and a database is connected.
                    _saveAllCommand = new RelayCommand(param => SaveAllConversions(), param => _serviceProvider!.WorkspaceHandler.HasModifiedConversions && _serviceProvider!.DatabaseHandler.HasDatabaseConnection);
                }
                return _saveAllCommand;
            }
        }

        /// <summary>
        /// Save all conversion
        /// </summary>
        private void SaveAllConversions()
        {
            // Saves every open conversion through the workspace handler.
            _serviceProvider!.WorkspaceHandler.SaveCoordinateConversions(ConversionSelectionEnum.All);
        }
        #endregion

        #region commands, other
        /// <summary>
        /// Open explorer at data path
        /// </summary>
        public ICommand OpenExplorerCommand
        {
            get
            {
                if (_openExplorerCommand == null)
                {
                    _openExplorerCommand = new RelayCommand(param => OpenExplorer(), param => true);
                }
                return _openExplorerCommand;
            }
        }

        /// <summary>
        /// Open explorer at data path
        /// </summary>
        private void OpenExplorer()
        {
            // The target folder is logged before the attempt, so a failure can be matched to the
            // path.
            _serviceProvider!.LoggingService.LogMessage(ILoggingService.EntryTypeEnum.Info, "Open explorer at: " + _serviceProvider!.Settings.AppSettings.DataPath);
            try
            {
                // A failure to start is only logged; the user sees no dialog.
                Process.Start(_serviceProvider!.Settings.AppSettings.DataPath);
            }
            catch (Exception ex)
            {
                _serviceProvider.LoggingService.LogMessage(ILoggingService.EntryTypeEnum.Error, "Failed to open explorer: " + ex.Message);
            }
        }
        
        /// <summary>
        /// Manage background maps
        /// </summary>
        public ICommand ManageBackgroundMapsCommand
        {
            get
            {
                if (_manageBackgroundMapsCommand == null)
                {
                    _manageBackgroundMapsCommand = new RelayCommand(param => ManageBackgroundMaps(), param => true);
                }
                return _manageBackgroundMapsCommand;
            }
        }

        /// <summary>
        /// Handle background maps
        /// </summary>
        private void ManageBackgroundMaps()
        {
            // The dialog gets the provider's background maps handler; changes apply only on OK.
            ManageBackgroundMapsViewModel viewModel = new (_serviceProvider!, _serviceProvider!.BackgroundMapsHandler);
            bool? yes =_serviceProvider!.DialogService.ShowDialog(this, viewModel);
            if (yes is true)
            {
                // Changes made in the dialog are committed only by this call.
                viewModel.ApplyChanges();
            }
        }

        /// <summary>
        /// Open user guidelines
        /// </summary>
        public ICommand UserGuidelinesCommand
        {
            get
            {
                if (_userGuidelinesCommand == null)
                {
                    _userGuidelinesCommand = new RelayCommand(param => UserGuidelines(), param => true);
                }
                return _userGuidelinesCommand;
            }
        }

        /// <summary>
        /// Open guidelines document
        /// </summary>
        private void UserGuidelines()
        {
            // The document path is built by joining the data path, a "Docs" folder and a file name
            // from the resources, with backslash separators.
            string pdfFile = _serviceProvider!.Settings.AppSettings.DataPath + "\\Docs\\" + Properties.ResourceKeys.UserGuidelinesFile;

            _serviceProvider!.LoggingService.LogMessage(ILoggingService.EntryTypeEnum.Info, "Open user guide lines: " + pdfFile);
            try
            {
                // Errors from starting the document viewer are logged, not shown.
                Process.Start(pdfFile);
            }
            catch (Exception ex)
            {
                _serviceProvider.LoggingService.LogMessage(ILoggingService.EntryTypeEnum.Error, "Failed to open user guidelines: " + ex.Message);
            }
        }

        /// <summary>
        /// Open version history document
        /// </summary>
        public ICommand VersionHistoryCommand
        {
            get
            {
                if (_versionHistoryCommand == null)
                {
                    _versionHistoryCommand = new RelayCommand(param => VersionHistory(), param => true);
                }
                return _versionHistoryCommand;
            }
        }

        /// <summary>
        /// Open version history document
        /// </summary>
        private void VersionHistory()
        {
            // Built the same way as the user guidelines path, with the version history file name
            // from the resources.
            string pdfFile = _serviceProvider!.Settings.AppSettings.DataPath + "\\Docs\\" + Properties.ResourceKeys.VersionHistoryFile;
            _serviceProvider!.LoggingService.LogMessage(ILoggingService.EntryTypeEnum.Info, "Open version history: " + pdfFile);
            try
            {
                // As with the user guidelines, a failure to start is only logged.
                Process.Start(pdfFile);
            }
            catch (Exception ex)
            {
                _serviceProvider.LoggingService.LogMessage(ILoggingService.EntryTypeEnum.Error, "Failed to open user guidelines: " + ex.Message);
            }
        }

        /// <summary>
        /// Gets or sets about command
        /// </summary>
        public ICommand AboutCommand
        {
            get
            {
                if (_aboutCommand == null)
                {
                    // Always enabled.
                    _aboutCommand = new RelayCommand(param => ShowAbout(), param => true);
                }
                return _aboutCommand;
            }
        }

        /// <summary>
        /// Show about dialog
        /// </summary>
        private void ShowAbout()
        {
            GTransAboutViewModel viewModel = new (_serviceProvider!);
            // The dialog result is ignored; the About dialog has no effect on state.
            bool? _ = _serviceProvider!.DialogService.ShowDialog(this, viewModel);
        }
        #endregion
    }
}
