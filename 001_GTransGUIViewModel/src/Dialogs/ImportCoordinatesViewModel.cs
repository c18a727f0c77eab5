/*
 * Lets the user pick coordinate files, turns each into coordinate containers through the Lua
 * helper, and lists the accepted containers for a modal import dialog. AddFiles opens the file
 * dialog and passes the chosen files to ReadDataFromFiles. That method sends each file to
 * ReadLuaFile or to ReadPluginFile by its extension, then CheckReadFiles matches the containers
 * against the active coordinate system before AddContainer wraps them as view models. The active
 * system lives in _systemInfo. It is either given to the constructor or chosen during import, and
 * AddContainer and CheckContainer read it, so it must be set before either runs.
 */
using GTransCLR;
using GTransGUI.DomainModel;
using GTransGUI.ViewModel.CommonControls;
using Properties;
using GTransGUI.ViewModel.Utilities;
using MvvmDialogs;
using MvvmDialogs.FrameworkDialogs.OpenFile;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Input;

namespace GTransGUI.ViewModel.Dialogs
{
    /// <summary>
    /// Modal dialog state for importing coordinates. OK is allowed once at least one container has
    /// been accepted.
    /// </summary>
    public class ImportCoordinatesViewModel : ModalDialogBase
    {
        /// <summary>
        /// One file picked for import. Inside this class the name FileInfo means this nested type,
        /// not System.IO.FileInfo, even though System.IO is imported.
        /// </summary>
        public class FileInfo : ViewModelBase
        {
            private string _filename;
            private int _nrContainers;
            private CoordinateContainer[] _containers;
            /// <summary>
            /// Set by ReadDataFromFiles only for files handled by a plugin. It stays null for plain
            /// .lua scripts.
            /// </summary>
            public LuaPluginCoordinates LuaPlugin;
            /// <summary>
            /// Option string handed to the plugin. It starts from the saved user options or the
            /// plugin defaults, and a successful run may replace it.
            /// </summary>
            public string Options;
            public string Path;
            public string Extension;
            public string Filename
            {
                get { return this._filename; }
                set
                {
                    if (this._filename != value)
                    {
                        this._filename = value;
                        this.OnPropertyChanged("Filename");
                    }
                }
            }

            public CoordinateContainer[] Containers
            {
                get { return this._containers; }
                // Keeps NrContainers in step with the array: a null array gives 0 and a
                // three-element array gives 3.
                set
                {
                    if (this._containers != value)
                    {
                        this._containers = value;
                        if (this.Containers != null)
                        {
                            this.NrContainers = this.Containers.Length;
                        }
                        else
                        {
                            this.NrContainers = 0;
                        }
                        this.OnPropertyChanged("Containers");
                    }
                }
            }

            public int NrContainers
            {
                get { return this._nrContainers; }
                set
                {
                    if (this._nrContainers != value)
                    {
                        this._nrContainers = value;
                        this.OnPropertyChanged("NrContainers");
                    }
                }
            }
        }

        IGTServiceProvider _serviceProvider;

        private string _pluginLocation;
        /// <summary>
        /// Import plugins found under the plugin folder at construction time. Their order fixes the
        /// filter order in GenerateFilter and the indices counted by GenerateFilterIndex.
        /// </summary>
        private GTransCLR.LuaPluginCoordinates[] _plugins;

        List<FileFormat> _fileFormats;

        #region Commands

        private RelayCommand _clearFilesCommand;
        private RelayCommand _addFilesCommand;
        private RelayCommand _setCoordinateSystemCommand;

        #endregion

        #region User input
        /// <summary>
        /// Files that were read successfully, kept even when CheckReadFiles later adds none of
        /// their containers.
        /// </summary>
        private ObservableCollection<FileInfo> _readFiles;

        ObservableCollection<CoordinateContainerVM> _containers;
        public ObservableCollection<CoordinateContainerVM> Containers
        {
            get { return this._containers; }
            set
            {
                if (this._containers != value)
                {
                    this._containers = value;
                    this.OnPropertyChanged("Containers");
                }
            }
        }

        CoordinateContainerVM _selectedContainer;
        /// <summary>
        /// Reads through SelectedContainerVM, so it needs a selected container view model.
        /// </summary>
        public CoordinateContainer SelectedContainer
        {
            get
            {
                return this.SelectedContainerVM.Container;
            }
        }
        public CoordinateContainerVM SelectedContainerVM
        {
            get { return this._selectedContainer; }
            set
            {
                if (this._selectedContainer != value)
                {
                    this._selectedContainer = value;
                    this.OnPropertyChanged("SelectedContainerVM");
                }
            }
        }

        bool _useIds;
        bool _useFlags;

        string _luaOutput;
        public string LuaOutput
        {
            get { return this._luaOutput; }
            set
            {
                if (this._luaOutput != value)
                {
                    this._luaOutput = value;
                    this.OnPropertyChanged("LuaOutput");
                }
            }
        }

        /// <summary>
        /// Shared Lua helper. Its LuaOutput, LuaLatestErrorMessage and LatestError are read right
        /// after each run to judge that run.
        /// </summary>
        private GTransHelperLuaCLR _luaHelper;

        private bool _useInteractiveMode = false;
        /// <summary>
        /// True when the constructor received a system. ClearFiles then keeps that system instead
        /// of resetting it.
        /// </summary>
        private bool _hasInitialSystemInfo = false;

        /// <summary>
        /// Enabled only while no coordinate system is active, so the user can choose one before
        /// importing.
        /// </summary>
        public ICommand SetCoordinateSystemCommand
        {
            get
            {
                if (this._setCoordinateSystemCommand == null)
                {
                    this._setCoordinateSystemCommand = new RelayCommand(param =>
                    {
                        this.SetCoordinateSystem();
                    }, param =>
                    {
                        return !this.HasSystemInfo;
                    });
                }
                return this._setCoordinateSystemCommand;
            }
        }

        /// <summary>
        /// Makes a system active by writing _systemInfo. With no argument the user chooses the
        /// system in a read-only selection dialog; with an argument that system is wrapped
        /// directly.
        /// </summary>
        private void SetCoordinateSystem(CoordinateSystem system = null)
        {
            GTransViewModelService viewModelService = new GTransViewModelService
            {
                DialogService = this._serviceProvider.DialogService,
                DatabaseHandler = this._serviceProvider.DatabaseHandler,
                Owner = this,
                IsReadOnly = true,
                Settings = this._serviceProvider.Settings
            };

            CoordinateSystemViewModel vmCS = null;
            if (system == null)
            {
                vmCS = UserSelect.SelectCoordinateSystem(viewModelService, true);
            }
            else
            {
                vmCS = new CoordinateSystemViewModel(viewModelService, system);
            }

            // A null view model means the user cancelled the selection, and _systemInfo is left as
            // it was.
            if (vmCS != null)
            {
                // Apply fills _systemInfo through its out parameter, which also turns
                // HasSystemInfo true.
                SetSystemInfo.Apply(vmCS.CoordinateSystem, out this._systemInfo, this._serviceProvider);
                this.OnPropertyChanged("CurrentCoordinateSystemName");
            }
        }

        /// <summary>
        /// All coordinate systems known to the database. ShowAssignCoordinateSystem uses it to spot
        /// container systems that are unknown.
        /// </summary>
        private IEnumerable<CoordinateSystem> _allSystems;

        public bool HasSystemInfo
        {
            get { return this._systemInfo != null; }
        }

        public string CurrentCoordinateSystemName
        {
            get
            {
                if (this._systemInfo == null)
                {
                    return ResourceKeys.NoActiveCoordinateSystem;
                }
                else
                {
                    return this._systemInfo.System.Name;
                }
            }
        }

        private string _assignCoordinateSystemMessage;

        public string AssignCoordinateSystemMessage
        {
            get { return this._assignCoordinateSystemMessage; }
            set
            {
                if (this._assignCoordinateSystemMessage != value)
                {
                    this._assignCoordinateSystemMessage = value;
                    this.OnPropertyChanged("AssignCoordinateSystemMessage");
                }
            }
        }
        
        /// <summary>
        /// Also sets AssignCoordinateSystemMessage as a side effect of being read, so the message
        /// follows the latest evaluation.
        /// </summary>
        public bool ShowAssignCoordinateSystem
        {
            get
            {
                bool show = false;

                // With no containers there is nothing to assign, so the result is false.
                if (this.Containers.Count > 0)
                {
                    if (this.HasSystemInfo)
                    {
                        // With an active system, the result is true as soon as any container names
                        // a different system, matched by name only.
                        if (this.Containers.Any(c => c.SystemName != this._systemInfo.System.Name))
                        {
                            show = true;
                            this.AssignCoordinateSystemMessage = ResourceKeys.AllCoordinateSystemsMustMatch;
                        }
                        else
                        {
                            show = false;
                            this.AssignCoordinateSystemMessage = Resource.AssigningCurrentSystemToAllContainers;
                        }
                    }
                    else
                    {
                        // Without an active system, the result is true when a container names a
                        // system missing from the database list. For example, one container naming
                        // a system that is not in _allSystems is enough.
                        foreach (CoordinateContainerVM cont in this.Containers)
                        {
                            if (!this._allSystems.Any(cs => cs.Name == cont.SystemName))
                            {
                                show = true;
                                break;
                            }
                        }
                    }
                }

                return show;
            }
        }

        private void Setup()
        {

        }

        /// <summary>
        /// OK stays disabled until at least one container has passed CheckReadFiles.
        /// </summary>
        public override bool IsOkEnabled
        {
            get
            {
                return this.Containers.Count > 0;
            }
        }

        #endregion

        #region File handling

        public ICommand ClearFilesCommand
        {
            get
            {
                if (this._clearFilesCommand == null)
                {
                    this._clearFilesCommand = new RelayCommand(param =>
                    {
                        this.ClearFiles();
                    }, param =>
                    {
                        return true;
                    });
                }
                return this._clearFilesCommand;
            }
        }

        private void ClearFiles()
        {
            // A system chosen during import is dropped here so the next batch can choose again. A
            // system given to the constructor survives the clear.
            if (!this._hasInitialSystemInfo)
            {
                this._systemInfo = null;
            }
            this.Containers.Clear();
            this.ReadFiles.Clear();

            // These two depend on the cleared containers and on _systemInfo, so the view is told
            // to read them again.
            this.OnPropertyChanged("ShowAssignCoordinateSystem");
            this.OnPropertyChanged("CurrentCoordinateSystemName");
        }

        public ICommand AddFilesCommand
        {
            get
            {
                if (this._addFilesCommand == null)
                {
                    this._addFilesCommand = new RelayCommand(param =>
                    {
                        this.AddFiles();
                    }, param =>
                    {
                        return true;
                    });
                }
                return this._addFilesCommand;
            }
        }
        /// <summary>
        /// Builds the pipe-separated open-file filter. The first entry is the resource text, then
        /// one name/pattern pair per plugin, then an all-known entry. With plugin extensions csv
        /// and txt, that last pattern is "*.lua;*.csv;*.txt".
        /// </summary>
        private string GenerateFilter()
        {
            string filter = ResourceKeys.ImportConversionsFiles;
            string extensions = "*.lua";
            foreach (LuaPluginCoordinates plugin in this._plugins)
            {
                filter += "|" + plugin.FileType + "-" + ResourceKeys.Files + "|*." + plugin.Extension;
                extensions += ";*." + plugin.Extension;
            }
            filter += "|" + ResourceKeys.AllKnownExtensions + "|" + extensions;
            return filter;
        }

        /// <summary>
        /// Returns the 1-based filter index to preselect from the saved last choice. Nothing saved
        /// gives 1, "all" gives the last entry, and the nth plugin whose "." + extension matches
        /// gives n + 1. With two plugins, ".txt" for the second plugin gives 3.
        /// </summary>
        private int GenerateFilterIndex()
        {
            if (String.IsNullOrEmpty(this._serviceProvider.Settings.UserSettings.LastUsedImportCoordinates))
            {
                return 1;
            }
            else
            {
                if (this._serviceProvider.Settings.UserSettings.LastUsedImportCoordinates == "all")
                {
                    return this.NrFilters;
                }
                else
                {
                    int i = 2;
                    foreach (LuaPluginCoordinates plugin in this._plugins)
                    {
                        if ("." + plugin.Extension == this._serviceProvider.Settings.UserSettings.LastUsedImportCoordinates)
                        {
                            return i;
                        }
                        i++;
                    }
                    // A saved extension that matches no plugin, such as ".lua", falls back to the
                    // first entry.
                    return 1;
                }
            }
        }

        /// <summary>
        /// One leading resource entry, one entry per plugin and the trailing all-known entry. With
        /// two plugins that makes 4, which is the index of the all-known entry.
        /// </summary>
        private int NrFilters
        {
            get
            {
                return 1 + this._plugins.Length + 1;
            }
        }

        /// <summary>
        /// Shows the multi-select open-file dialog, remembers the folder and the filter choice in
        /// the user settings, and passes all chosen files to ReadDataFromFiles in one batch.
        /// </summary>
        private void AddFiles()
        {
            OpenFileDialogSettings settings = new OpenFileDialogSettings();
            settings.Multiselect = true;
            settings.Title = ResourceKeys.AddFiles;
            settings.Filter = this.GenerateFilter();
            settings.FilterIndex = this.GenerateFilterIndex();
            settings.InitialDirectory = this._serviceProvider.Settings.UserSettings.CoordinatesDirectory;

            bool? result = this._serviceProvider.DialogService.ShowOpenFileDialog(this, settings);
            // A cancelled or dismissed dialog returns false or null, and nothing is read.
            if (result.HasValue && result.Value)
            {
                List<FileInfo> files = new List<FileInfo>();
                if (settings.FileNames.Length > 0)
                {
                    // The folder of the first chosen file becomes the starting folder for the next
                    // dialog.
                    this._serviceProvider.Settings.UserSettings.CoordinatesDirectory = Path.GetDirectoryName(settings.FileNames.First());
                    this._serviceProvider.Settings.Save();
                }
                foreach (string filename in settings.FileNames)
                {
                    FileInfo fileInfo = new FileInfo
                    {
                        Path = filename,
                        Filename = Path.GetFileName(filename),
                        Extension = Path.GetExtension(filename)
                    };
                    // Remembers either "all" or the lowercased extension of the file. Because this
                    // runs for each file, the last file's extension is the one kept.
                    if (this.NrFilters == settings.FilterIndex)
                    {
                        this._serviceProvider.Settings.UserSettings.LastUsedImportCoordinates = "all";
                    }
                    else
                    {
                        this._serviceProvider.Settings.UserSettings.LastUsedImportCoordinates = fileInfo.Extension.ToLower();
                    }
                    this._serviceProvider.Settings.Save();
                    files.Add(fileInfo);
                }
                ReadDataFromFiles(files);
            }
        }

        /// <summary>
        /// Bound list of files read so far, appended to by ReadDataFromFiles and emptied by
        /// ClearFiles.
        /// </summary>
        public ObservableCollection<FileInfo> ReadFiles { get { return this._readFiles; } }

        /// <summary>
        /// Reads each file into containers, stamps each container's Source with the file name,
        /// records the files that succeeded and then hands them to CheckReadFiles. If no file
        /// succeeds, nothing else changes.
        /// </summary>
        private void ReadDataFromFiles(IEnumerable<FileInfo> files)
        {
            if (this.SelectedContainerVM != null)
            {
                string selCont = this.SelectedContainerVM.Container.Name;
            }

            List<FileInfo> filesFailedRead = new List<FileInfo>();
            List<FileInfo> filesSuccessfulRead = new List<FileInfo>();

            foreach (FileInfo f in files)
            {
                // ".lua" files run as scripts, compared without regard to case. Other extensions
                // go to every plugin whose extension matches case-insensitively, and a file
                // matching no plugin is neither read nor reported.
                if (f.Extension.ToLower() == ".lua")
                {
                    if (this.ReadLuaFile(f))
                    {
                        filesSuccessfulRead.Add(f);
                    }
                    else
                    {
                        filesFailedRead.Add(f);
                    }
                }
                else
                {
                    foreach (LuaPluginCoordinates plugin in this._plugins)
                    {
                        if (f.Extension.ToLower() == "." + plugin.Extension.ToLower())
                        {
                            f.LuaPlugin = plugin;
                            // Saved options for this plugin win only when they are non-empty;
                            // otherwise the plugin's own defaults are used.
                            if (this._serviceProvider.Settings.UserSettings.PluginOptions.ContainsKey(plugin.PluginFile) && !String.IsNullOrEmpty(this._serviceProvider.Settings.UserSettings.PluginOptions[plugin.PluginFile]))
                            {
                                f.Options = this._serviceProvider.Settings.UserSettings.PluginOptions[plugin.PluginFile];
                            }
                            else
                            {
                                f.Options = plugin.Options;
                            }
                            if (this.ReadPluginFile(f))
                            {
                                filesSuccessfulRead.Add(f);
                                // After a successful read the file's options, which the plugin may
                                // have changed, are stored under the plugin file and the settings
                                // are saved.
                                if (this._serviceProvider.Settings.UserSettings.PluginOptions.ContainsKey(plugin.PluginFile))
                                {
                                    this._serviceProvider.Settings.UserSettings.PluginOptions[plugin.PluginFile] = f.Options;
                                }
                                else
                                {
                                    this._serviceProvider.Settings.UserSettings.PluginOptions.Add(plugin.PluginFile, f.Options);
                                }
                                this._serviceProvider.Settings.Save();
                            }
                            else
                            {
                                filesFailedRead.Add(f);
                            }
                        }
                    }
                }
            }

            // With no successful reads, ReadFiles, the containers and the selection stay as they
            // were.
            if (filesSuccessfulRead.Count == 0)
            {
                return;
            }

            foreach (FileInfo f in filesSuccessfulRead)
            {
                foreach (CoordinateContainer container in f.Containers)
                {
                    // Source records which file each container came from.
                    container.Source = f.Filename;
                }

                this.ReadFiles.Add(f);
            }

            // Checking happens for the batch as a whole, so the prompts about coordinate systems
            // appear at most once per import.
            this.CheckReadFiles(filesSuccessfulRead);

            // Selects the last container only when nothing is selected yet, so an existing
            // selection is kept.
            if (this.SelectedContainerVM == null && this.Containers.Count > 0)
            {
                this.SelectedContainerVM = this.Containers[this.Containers.Count - 1];
            }
        }

        /// <summary>
        /// Checks that the container holds every coordinate part the active system shows (X, Y, Z,
        /// TIn, TOut) and names the missing ones in one error box. For example, a system showing Z
        /// and TIn with both missing gives "Z, TIn" in the message. Needs _systemInfo to be set.
        /// </summary>
        private bool CheckContainer(CoordinateContainer container)
        {
            bool hasError = false;

            List<string> missingHeaders = new List<string>();
            if ((this._systemInfo.ShowXHeader) && (!container.HasCoordinatesX))
            {
                hasError = true;
                missingHeaders.Add(this._systemInfo.XHeader);
            }
            if ((this._systemInfo.ShowYHeader) && (!container.HasCoordinatesY))
            {
                hasError = true;
                missingHeaders.Add(this._systemInfo.YHeader);
            }
            if ((this._systemInfo.ShowZHeader) && (!container.HasCoordinatesZ))
            {
                hasError = true;
                missingHeaders.Add(this._systemInfo.ZHeader);
            }
            if ((this._systemInfo.ShowTInHeader) && (!container.HasCoordinatesTIn))
            {
                hasError = true;
                missingHeaders.Add(this._systemInfo.TInHeader);
            }
            if ((this._systemInfo.ShowTOutHeader) && (!container.HasCoordinatesTOut))
            {
                hasError = true;
                missingHeaders.Add(this._systemInfo.TOutHeader);
            }
            // The listed names are the system's header texts, so the message uses the same labels
            // as the grid.
            if (hasError)
            {
                string missingString = String.Join(", ", missingHeaders);
                var vm = new GTransMessageBoxViewModel
                {
                    Caption = ResourceKeys.Error,
                    OkOnly = true,
                    Message = String.Format(Resource.ErrorContainerMissingParts, container.Name, missingString),
                    Header = ResourceKeys.Message
                };
                this._serviceProvider.DialogService.ShowDialog(this, vm);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Decides which containers of the newly read files get added, depending on whether a
        /// system is already active. It may prompt the user to assign or select a system, and it
        /// reports systems that conflict.
        /// </summary>
        private void CheckReadFiles(IEnumerable<FileInfo> readFiles)
        {
            // With an active system, every new container is checked first. The first one that
            // fails stops the whole batch, so none of its containers are added.
            if (HasSystemInfo)
            {
                foreach (FileInfo file in readFiles)
                {
                    foreach (CoordinateContainer newCont in file.Containers)
                    {
                        if (!CheckContainer(newCont))
                        {
                            return;
                        }
                    }
                }
                
                // Containers naming another system are only reported here; none of them are added.
                IEnumerable<CoordinateContainer> containersWithDifferentWrongSystem = readFiles.SelectMany(f => f.Containers).Where(c => c.InCoordinateSystem != null && c.InCoordinateSystem.Name != this._systemInfo.System.Name);
                if (containersWithDifferentWrongSystem.Count() > 0)
                {
                    string inSystems = "";
                    foreach (CoordinateContainer cont in containersWithDifferentWrongSystem)
                    {
                        inSystems += "\n  • " + cont.Name + " (" + cont.InCoordinateSystem.Name + ")";
                    }
                    var vm = new GTransMessageBoxViewModel
                    {
                        Caption = ResourceKeys.Error,
                        OkOnly = true,
                        Message = String.Format(Resource.WarningCoordinateSystemMismatchContainersError, this._systemInfo.System.Name, inSystems),
                        Header = ResourceKeys.Message
                    };
                    this._serviceProvider.DialogService.ShowDialog(this, vm);
                }

                // The query is deferred. After the user agrees and the loop assigns the system,
                // the AddContainers call below evaluates it again and finds no null systems, so
                // these containers are picked up by the same-system query that follows.
                IEnumerable<CoordinateContainer> containersWithoutSystem = readFiles.SelectMany(f => f.Containers).Where(c => c.InCoordinateSystem == null);
                if (containersWithoutSystem.Count() > 0)
                {
                    string inSystems = "";
                    foreach (CoordinateContainer cont in containersWithoutSystem)
                    {
                        inSystems += "\n  • " + cont.Name;
                    }
                    var vm = new GTransMessageBoxViewModel
                    {
                        Caption = ResourceKeys.Warning,
                        Message = String.Format(Resource.WarningCoordinateSystemMismatchContainersAssign, inSystems, this._systemInfo.System.Name),
                        Header = ResourceKeys.Message
                    };
                    bool? answer = this._serviceProvider.DialogService.ShowDialog(this, vm);
                    if (answer.HasValue && answer.Value == true)
                    {
                        foreach (CoordinateContainer cont in containersWithoutSystem)
                        {
                            cont.InCoordinateSystem = this._systemInfo.System;
                        }
                        this.AddContainers(containersWithoutSystem);
                    }
                }

                // Adds every container whose system name now equals the active one, including the
                // ones assigned just above.
                IEnumerable<CoordinateContainer> containerSameSystem = readFiles.SelectMany(f => f.Containers).Where(c => c.InCoordinateSystem != null && c.InCoordinateSystem.Name == this._systemInfo.System.Name);
                if (containerSameSystem.Count() > 0)
                {
                    this.AddContainers(containerSameSystem);
                }
            }
            else
            {
                // Without an active system, the first container that names a system serves as the
                // reference. If none names one, the user is asked to choose a system for the whole
                // batch.
                CoordinateContainer firstAssignedContainer = readFiles.SelectMany(f => f.Containers).FirstOrDefault(c => c.InCoordinateSystem != null);

                if (firstAssignedContainer == null)
                {
                    var vm = new GTransMessageBoxViewModel
                    {
                        Caption = ResourceKeys.Warning,
                        Message = Resource.WarningCoordinateSystemMismatchContainersSelect,
                        Header = ResourceKeys.Message
                    };
                    bool? answer = this._serviceProvider.DialogService.ShowDialog(this, vm);
                    if (answer.HasValue && answer.Value == true)
                    {
                        // A cancelled selection leaves _systemInfo null, and nothing from the
                        // batch is added.
                        this.SetCoordinateSystem();
                        if (this._systemInfo != null)
                        {
                            foreach (CoordinateContainer cont in readFiles.SelectMany(f => f.Containers).Where(c => c.InCoordinateSystem == null))
                            {
                                cont.InCoordinateSystem = this._systemInfo.System;
                            }
                            var assignedContainers = readFiles.SelectMany(f => f.Containers);
                            this.AddContainers(assignedContainers);
                        }
                    }
                }
                else if (readFiles.SelectMany(f => f.Containers).Where(c => c.InCoordinateSystem != null && c.InCoordinateSystem.Name != firstAssignedContainer.InCoordinateSystem.Name).Count() > 0)
                {
                    // Containers from this batch name different systems, so an error is shown and
                    // none are added.
                    var vm = new GTransMessageBoxViewModel
                    {
                        Caption = ResourceKeys.Error,
                        OkOnly = true,
                        Message = Resource.ErrorCoordinateSystemsMismatchContainers,
                        Header = ResourceKeys.Message
                    };
                    this._serviceProvider.DialogService.ShowDialog(this, vm);
                }
                else
                {
                    // All named systems match the reference, so only the unassigned containers
                    // need the user's consent before the reference system is applied to them.
                    IEnumerable<CoordinateContainer> containersWithoutSystem = readFiles.SelectMany(f => f.Containers).Where(c => c.InCoordinateSystem == null);
                    if (containersWithoutSystem.Count() > 0)
                    {
                        string inSystems = "";
                        foreach (CoordinateContainer cont in containersWithoutSystem)
                        {
                            inSystems += "\n  • " + cont.Name;
                        }
                        var vm = new GTransMessageBoxViewModel
                        {
                            Caption = ResourceKeys.Warning,
                            Message = String.Format(Resource.WarningCoordinateSystemMismatchContainersAssign, inSystems),
                            Header = ResourceKeys.Message
                        };
                        bool? answer = this._serviceProvider.DialogService.ShowDialog(this, vm);
                        if (answer.HasValue && answer.Value == true)
                        {
                            // The system the files name becomes the active one first, as
                            // AddContainer reads _systemInfo; then every container is added.
                            this.SetCoordinateSystem(firstAssignedContainer.InCoordinateSystem);
                            foreach (CoordinateContainer cont in containersWithoutSystem)
                            {
                                cont.InCoordinateSystem = this._systemInfo.System;
                            }
                            foreach (FileInfo file in readFiles)
                            {
                                this.AddContainers(file.Containers);
                            }
                        }
                    }
                    else
                    {
                        // Every container names a system. The first container's system becomes
                        // active and all containers are added.
                        IEnumerable<string> withSystem = readFiles.SelectMany(f => f.Containers).Where(c => c.InCoordinateSystem != null).Select(c => c.InCoordinateSystem.Name);
                        if (new HashSet<string>(withSystem).Count() > 1)
                        {
                            var vm = new GTransMessageBoxViewModel
                            {
                                Caption = ResourceKeys.Error,
                                OkOnly = true,
                                Message = Resource.ErrorCoordinateSystemsMismatchContainers,
                                Header = ResourceKeys.Message
                            };
                            this._serviceProvider.DialogService.ShowDialog(this, vm);
                            return;
                        }
                        CoordinateSystem sys = readFiles.SelectMany(f => f.Containers).Where(c => c.InCoordinateSystem != null).Select(c => c.InCoordinateSystem).First();
                        this.SetCoordinateSystem(sys);
                        foreach (FileInfo file in readFiles)
                        {
                            this.AddContainers(file.Containers);
                        }
                    }
                }
                IEnumerable<CoordinateContainer> containersWithUnknownSystem = readFiles.SelectMany(f => f.Containers).Where(c => c.InCoordinateSystem == null);
                if (containersWithUnknownSystem.Count() > 0)
                {
                    var vm = new GTransMessageBoxViewModel
                    {
                        Caption = ResourceKeys.Warning,
                        Message = String.Format(Resource.WarningUnknownSystemsInContainers, containersWithUnknownSystem),
                        Header = ResourceKeys.Message
                    };
                }
            }
        }

        /// <summary>
        /// Runs the file as a Lua script to produce containers. The script's printed output
        /// replaces LuaOutput. A runtime error is reported before a parse error, and either one
        /// means false with the file's containers left unset.
        /// </summary>
        private bool ReadLuaFile(FileInfo fileInfo)
        {
            string filename = fileInfo.Path;
            // The helper's error properties are read after this call to decide whether it
            // succeeded, so they must belong to this run.
            CoordinateContainer[] newContainers = this._luaHelper.GetCoordinateContainersFromLuaScript(filename);

            string[] luaOutput = this._luaHelper.LuaOutput;
            string luaOut = String.Join("\n", luaOutput);
            this.LuaOutput = luaOut;

            if (!String.IsNullOrEmpty(this._luaHelper.LuaLatestErrorMessage))
            {
                var vm = new GTransMessageBoxViewModel
                {
                    Caption = ResourceKeys.ErrorLua,
                    OkOnly = true,
                    Message = String.Format(Resource.ErrorLuaFileRun, filename, this._luaHelper.LuaLatestErrorMessage),
                    Header = ResourceKeys.Error
                };
                this._serviceProvider.DialogService.ShowDialog(this, vm);
                return false;
            }
            else if (!String.IsNullOrEmpty(this._luaHelper.LatestError))
            {
                var vm = new GTransMessageBoxViewModel
                {
                    Caption = ResourceKeys.ErrorLua,
                    OkOnly = true,
                    Message = String.Format(Resource.ErrorLuaFileParse, filename, this._luaHelper.LatestError),
                    Header = ResourceKeys.Error
                };
                this._serviceProvider.DialogService.ShowDialog(this, vm);
                return false;
            }

            fileInfo.Containers = newContainers;

            return true;
        }

        /// <summary>
        /// Runs the matching import plugin on the file. It passes the active system and its
        /// component count (null and 0 when none is active), the options, the culture, the window
        /// handle and the interactive flag. Output is appended to LuaOutput.
        /// </summary>
        private bool ReadPluginFile(FileInfo fileInfo)
        {
            string filename = fileInfo.Path;
            // Plugins can run before any system is chosen, so a missing system is passed as null
            // rather than treated as an error.
            CoordinateSystem system = this._systemInfo?.System;
            int nrComponets = this._systemInfo == null ? 0 : this._systemInfo.NumberOfComponents;

            LuaPluginImportUserInfo userInfo = new LuaPluginImportUserInfo
            {
                Filename = filename,
                CoordinateSystem = system,
                NrComponents = nrComponets,
                Options = fileInfo.Options,
                CultureInfo = this._serviceProvider.Settings.AppSettings.CultureInfo,
                WindowsHwnd = this.Hwnd,
                InteractiveMode = this.UseInteractiveMode
            };

            // Clearing first keeps only this run's output, which is then appended so that a batch
            // of files shows all its plugin output together.
            this._luaHelper.ClearLuaOutput();
            CoordinateContainer[] newContainers = this._luaHelper.RunCoordinatesImportPlugin(fileInfo.LuaPlugin, userInfo);

            string[] luaOutput = this._luaHelper.LuaOutput;
            string luaOut = String.Join("\n", luaOutput);
            this.LuaOutput += luaOut + "\n";

            if (!String.IsNullOrEmpty(this._luaHelper.LuaLatestErrorMessage))
            {
                var vm = new GTransMessageBoxViewModel
                {
                    Caption = ResourceKeys.ErrorLuaPlugin,
                    OkOnly = true,
                    Message = String.Format(Resource.ErrorLuaPluginImportFileRun, fileInfo.LuaPlugin.FileType, filename, this._luaHelper.LuaLatestErrorMessage),
                    Header = ResourceKeys.Error
                };
                this._serviceProvider.DialogService.ShowDialog(this, vm);
                return false;
            }
            else if (!String.IsNullOrEmpty(this._luaHelper.LatestError))
            {
                var vm = new GTransMessageBoxViewModel
                {
                    Caption = ResourceKeys.ErrorLuaPlugin,
                    OkOnly = true,
                    Message = String.Format(Resource.ErrorLuaFileParse, filename, this._luaHelper.LatestError),
                    Header = ResourceKeys.Error
                };
                this._serviceProvider.DialogService.ShowDialog(this, vm);
                return false;
            }

            // The plugin may write new options into the info object. Non-empty ones are kept on
            // the file and later saved by ReadDataFromFiles.
            if (!String.IsNullOrEmpty(userInfo.Options))
            {
                fileInfo.Options = userInfo.Options;
            }

            // Containers are set only on success, which also updates NrContainers.
            fileInfo.Containers = newContainers;

            return true;
        }

        /// <summary>
        /// Adds each container in the order given. A deferred query passed in here is evaluated at
        /// this point.
        /// </summary>
        private void AddContainers(IEnumerable<CoordinateContainer> containers)
        {
            foreach (CoordinateContainer container in containers)
            {
                this.AddContainer(container);
            }
        }

        /// <summary>
        /// Strips the coordinate parts the active system does not show, wraps the container in a
        /// view model and appends it to Containers. Needs _systemInfo to be set.
        /// </summary>
        private void AddContainer(CoordinateContainer container)
        {
            CoordinateSystemInfo systemInfo = this._systemInfo;
            
            // Only Z, TIn and TOut are dropped when hidden; X and Y are always kept.
            if ((!systemInfo.ShowZHeader) && (container.HasCoordinatesZ))
            {
                container.Z = null;
            }
            if ((!systemInfo.ShowTInHeader) && (container.HasCoordinatesTIn))
            {
                container.TIn = null;
            }
            if ((!systemInfo.ShowTOutHeader) && (container.HasCoordinatesTOut))
            {
                container.TOut = null;
            }

            CoordinateContainerVM vm = new CoordinateContainerVM(this._serviceProvider, container, systemInfo, 10);
            this.Containers.Add(vm);
            // A new container can change the result of ShowAssignCoordinateSystem, so the view is
            // told to read it again.
            this.OnPropertyChanged("ShowAssignCoordinateSystem");
        }

        #endregion

        #region IGTEditor
        /// <summary>
        /// Window handle passed to plugins as WindowsHwnd; it stays 0 unless the owner sets it.
        /// </summary>
        public int Hwnd;
        #endregion

        /// <summary>
        /// Active coordinate system for the import. It is null until given or chosen, and
        /// ClearFiles may reset it.
        /// </summary>
        private CoordinateSystemInfo _systemInfo;

        /// <summary>
        /// A null systemInfo starts the dialog without an active system. The plugins are looked up
        /// once here, so plugins added later are not seen until a new dialog is created.
        /// </summary>
        public ImportCoordinatesViewModel(IGTServiceProvider serviceProvider, GTransHelperLuaCLR luaHelper, CoordinateSystemInfo systemInfo)
        {
            this._serviceProvider = serviceProvider;
            this._systemInfo = systemInfo;
            this._hasInitialSystemInfo = this._systemInfo != null;
            this._allSystems = this._serviceProvider.DatabaseHandler.CoordinateSystems;
            this._luaHelper = luaHelper;
            // Plugins are looked up in the Coordinates/Import subfolder of the configured plugin
            // location.
            this._pluginLocation = serviceProvider.Settings.AppSettings.PluginLocation + "/Coordinates/Import";
            this._plugins = UIDataProvider.CoordinatesImportPlugins(this._luaHelper, this._pluginLocation);
            this._readFiles = new ObservableCollection<FileInfo>();
            this._containers = new ObservableCollection<CoordinateContainerVM>();
            // Plugins run in interactive mode by default.
            this.UseInteractiveMode = true;
        }

        /// <summary>
        /// Passed to every plugin run as InteractiveMode.
        /// </summary>
        public bool UseInteractiveMode
        {
            get
            {
                return this._useInteractiveMode;
            }
            set
            {
                if (this._useInteractiveMode != value)
                {
                    this._useInteractiveMode = value;
                    this.OnPropertyChanged("UseInteractiveMode");
                }
            }
        }
    }
}
