/*
 * Workspace view model for choosing coordinate conversions and keeping each opened conversion in a
 * tool. A conversion picked in the selection is loaded through the database handler, either
 * directly or resolved from a chain, and wrapped by GenerateViewModels in a
 * CoordinateConversionViewModel. OpenTool then shows it, reusing an existing tool that holds the
 * same view model. SelectedTool keeps a most-recently-used list of tools and tells the workspace
 * handler which conversion is current, so closing a tool can fall back to the one used before it.
 * Registering with the workspace handler in the constructor lets
 * CoordinateConversionsSelectedEvent reach Handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GTransGUI.ViewModel.CoordinateConversionSelection;
using GTransGUI.ViewModel.Dialogs;
using System.Collections.ObjectModel;
using GTransGUI.ViewModel.Events;

namespace GTransGUI.ViewModel
{
    public class WSCoordinateConversionSelectionViewModel : WorkSpaceBase, ISubscribeTo<CoordinateConversionsSelectedEvent>
    {
        #region Fields

        private RelayCommand _showDetailsCommand;
        private RelayCommand _transformButtonCommand;

        private CoordinateConversionToolViewModel _selectedTool;
        /// <summary>
        /// Most-recently-used order of tools, newest at index 0; SelectedTool maintains it and
        /// CloseCoordinateConversion reads it.
        /// </summary>
        private List<CoordinateConversionToolViewModel> _coordinateConversionToolUsage;
        private ConversionMetaData _selectedCoordinateConversion;
        private readonly ObservableCollection<CoordinateConversionToolViewModel> _tools;

        private IGTServiceProvider _serviceProvider;
        
        #endregion Fields

        #region Constructors

        /// <summary>
        /// _serviceProvider has to be assigned first, because the details view model and the
        /// subscription below both read it.
        /// </summary>
        public WSCoordinateConversionSelectionViewModel(IGTServiceProvider serviceProvider)
        {

            _serviceProvider = serviceProvider;
            CoordinateConversionSelectionDetails = new CoordinateConversionSelectionDetailsVM(_serviceProvider.DatabaseHandler);
            _tools = new ObservableCollection<CoordinateConversionToolViewModel>();
            _coordinateConversionToolUsage = new List<CoordinateConversionToolViewModel>();
            
            // This subscription is how CoordinateConversionsSelectedEvent reaches Handle.
            _serviceProvider.WorkspaceHandler.AddSubscriber(this);

        }

        #endregion Constructors

        #region Public properties

        public IWorkspaceHandler WorkspaceHandler 
        {
            get => _serviceProvider.WorkspaceHandler;
        }

        public IDatabaseHandler DatabaseHandler 
        {
            get => _serviceProvider.DatabaseHandler;
        }

        public CoordinateConversionSelectionDetailsVM CoordinateConversionSelectionDetails { get; set; }

        public override string Name 
        {
            get => "Select"; 
        }

        /// <summary>
        /// Only IsCoordinateConversionSelected is raised on change, because that is what depends on
        /// this value.
        /// </summary>
        public ConversionMetaData SelectedCoordinateConversion 
        { 
            get => _selectedCoordinateConversion;
            set 
            {
                if (_selectedCoordinateConversion != value)
                {
                    _selectedCoordinateConversion = value;
                    OnPropertyChanged(nameof(IsCoordinateConversionSelected));
                }
            }
        }
            
        public bool IsCoordinateConversionSelected
        {
            get => SelectedCoordinateConversion != null;
        }

        /// <summary>
        /// Projected anew from Tools on every enumeration, so it always reflects the current tool
        /// list.
        /// </summary>
        public IEnumerable<CoordinateConversionViewModel> OpenConversions 
        {
            get => _tools.Select(s => s.CoordinateConversionVM);
        }

        public ObservableCollection<CoordinateConversionToolViewModel> Tools
        {
            get => _tools;
        }

        /// <summary>
        /// Moves the chosen tool to the front of the usage list; with usage [A, B, C], selecting C
        /// gives [C, A, B]. It then asks the workspace handler to open the tool's conversion only
        /// if that is not already its selected one, and opens null when there is no tool or the
        /// tool has no view model.
        /// </summary>
        public CoordinateConversionToolViewModel SelectedTool
        {
            get => _selectedTool;
            set
            {
                if (_selectedTool != value)
                {
                    _selectedTool = value;
                    
                    if (_selectedTool != null)
                    {
                        if (_coordinateConversionToolUsage.Contains(_selectedTool))
                        {
                            _coordinateConversionToolUsage.Remove(_selectedTool);
                        }
                        _coordinateConversionToolUsage.Insert(0, _selectedTool);
                    }

                    if (_selectedTool?.CoordinateConversionVM != null)
                    {
                        if (_serviceProvider.WorkspaceHandler.SelectedCoordinateConversionVM
                            != _selectedTool?.CoordinateConversionVM)
                        {
                            _serviceProvider.WorkspaceHandler.OpenCoordinateConversion(_selectedTool?.CoordinateConversionVM);
                        }
                    }
                    else if (_selectedTool?.CoordinateConversionVM == null)
                    {
                        _serviceProvider.WorkspaceHandler.OpenCoordinateConversion(null);
                    }

                    
                    OnPropertyChanged(nameof(SelectedTool));
                }
            }
        }

        /// <summary>
        /// Tools are matched by view model reference. A new tool is added and hooked to its closed
        /// event, so closing it later goes through ClosedCoordinateConversionEventHandler;
        /// selecting the tool then updates the usage order and the workspace handler.
        /// </summary>
        public void OpenTool(CoordinateConversionViewModel conversionVM)
        {
            if (conversionVM == null)
                return;

            var tool = Tools.FirstOrDefault(cs => cs.CoordinateConversionVM == conversionVM);

            if (tool == null)
            {
                tool = new CoordinateConversionToolViewModel(_serviceProvider, conversionVM);
                Tools.Add(tool);
                tool.ClosedCoordinateConversionEvent += ClosedCoordinateConversionEventHandler;
            }

            SelectedTool = tool;
        }        

        /// <summary>
        /// Returns the dialog's nullable bool; callers refresh checksums only when it is true.
        /// </summary>
        bool? AskRefreshChecksums()
        {
            var vm = new GTransMessageBoxViewModel 
            { 
                Caption = "Warning", 
                Message = "Refresh checksum for this conversion", 
                Header = "Message" 
            };

            return _serviceProvider.DialogService.ShowDialog(this, vm);
        }

        /// <summary>
        /// Throws when nothing is selected, which ShowDetailsCommand prevents by disabling itself.
        /// If a tool whose conversion has the same name is already open, it is just selected.
        /// Otherwise the conversion is loaded, with a second load that ignores checksums when the
        /// first fails with a checksum error; after that second load the user is asked whether to
        /// refresh the stored checksums. The result is tagged Database, DatabaseLocked or Chain
        /// before being opened as a tool.
        /// </summary>
        public void OpenConversion()
        {
            var currentStatus = CoordinateConversionViewModel.ObjectStatus.Database;
            if(SelectedCoordinateConversion == null)
                throw new InvalidOperationException("Selected CoordinateConversion can't be null");
            

            var tool = GetCoordinateConversionDetailsTool(SelectedCoordinateConversion.Name);
            if (tool == null)
            {
                GTransCLR.CoordinateConversion gtransConversion = null;

                // Plain conversion metadata is loaded by name; anything else is treated as a
                // chain.
                if (SelectedCoordinateConversion.Conversion is GTransCLR.CoordinateConversionMetaData)
                {
                    
                    var ci = GTransCLR.ConversionInformation.MakeConversionInformation();

                    gtransConversion = _serviceProvider.DatabaseHandler.GetCoordinateConversion(ci, SelectedCoordinateConversion.Name);

                    if (gtransConversion==null)
                    {
                        // Only a checksum error triggers the retry; any other failure leaves
                        // gtransConversion null, and no tool is opened.
                        if (ci.HasError && ci.Error.Error == "GTransSQLiteChecksumError")
                        {
                            ci.IgnoreChecksums = true;

                            gtransConversion = _serviceProvider.DatabaseHandler.GetCoordinateConversion(ci, SelectedCoordinateConversion.Name);

                            var refreshChecksums = AskRefreshChecksums();

                            if(refreshChecksums.HasValue && refreshChecksums.Value == true && gtransConversion != null)
                            {
                                //using somewhat lengthy maneuver considering we are dealing with only one object - but same for CoordinateConversionChain -

                                var tempForResfreshList = new List<string> { gtransConversion.Name } as IEnumerable<string>;
                                // The retry can still return null, so the refresh only runs
                                // when the second load succeeded.
                                _serviceProvider.DatabaseHandler.RefreshChecksums(tempForResfreshList);
                            }

                            
                        }
                    }
                    
                    // A locked conversion is marked so its view model starts in the DatabaseLocked
                    // state instead of Database.
                    if(gtransConversion!=null && gtransConversion.IsLocked)
                        currentStatus = CoordinateConversionViewModel.ObjectStatus.DatabaseLocked;
                }
                else //its a chain
                {
                    // If Conversion is neither metadata nor a chain, the cast gives null, nothing
                    // is loaded and no tool opens.
                    GTransCLR.CoordinateConversionChain chain = SelectedCoordinateConversion.Conversion as GTransCLR.CoordinateConversionChain;

                    if (chain != null)
                    {

                        var ci = GTransCLR.ConversionInformation.MakeConversionInformation();
                        gtransConversion = _serviceProvider.DatabaseHandler.GetConversionFromChain(ci, chain);

                        if(gtransConversion==null)
                        {
                            if (ci.HasError && ci.Error != null && ci.Error.Error == "GTransSQLiteChecksumError")
                            {
                                ci.IgnoreChecksums = true;

                                gtransConversion = _serviceProvider.DatabaseHandler.GetConversionFromChain(ci, chain);
                                var refreshChecksums = AskRefreshChecksums();

                                if (refreshChecksums.HasValue && refreshChecksums.Value == true)
                                {
                                    //using somewhat lengthy maneuver considering we are dealing with only one object - but same for CoordinateConversionChain -
                                    var tempForResfreshList = from c in chain.CoordinateConversions
                                                              select c.OriginalName;

                                    _serviceProvider.DatabaseHandler.RefreshChecksums(tempForResfreshList);
                                }
                            }
                        }

                        
                        // Chain status is set whether or not the chain could be resolved; it only
                        // takes effect when gtransConversion is non-null below.
                        currentStatus = CoordinateConversionViewModel.ObjectStatus.Chain;
                    }
                        
                }

                if (gtransConversion != null)
                {

                    // Makes this workspace the owner of any dialogs the generated view models
                    // open.
                    GTransViewModelService viewModelServie = new GTransViewModelService
                    {
                        DialogService = _serviceProvider.DialogService,
                        DatabaseHandler = _serviceProvider.DatabaseHandler,
                        Owner = this,
                        Settings = _serviceProvider.Settings
                    };

                    var conversionVM = GenerateViewModels.Apply(gtransConversion, viewModelServie) as CoordinateConversionViewModel;
                    conversionVM.CurrentStatus = currentStatus;
                    OpenTool(conversionVM);
                }
                
            }
            else
            {
                SelectedTool = tool;
            }
        }

        /// <summary>
        /// Ignores a null or non-metadata sender passed by TransformButtonCommand. After opening,
        /// it switches the workspace handler to the transform workspace.
        /// </summary>
        public void OpenConversionAndSelectTransform(ConversionMetaData sender)
        {
            if (sender == null)
                return;

            SelectedCoordinateConversion = sender;
            OpenConversion();

            _serviceProvider.WorkspaceHandler.SetWorkspace(GTransGUI.ViewModel.WorkspaceHandler.WorkspaceNames.TransformWS, this);
        }

        /// <summary>
        /// The closing tool is taken out of the usage list first, so the next selection is the most
        /// recently used remaining tool, or null when none is left. A null selection then makes
        /// SelectedTool open null on the workspace handler. This method always returns true.
        /// </summary>
        public bool CloseCoordinateConversion(CoordinateConversionViewModel viewModel)
        {

            var tool = Tools.FirstOrDefault(cs => cs.CoordinateConversionVM == viewModel);
            _coordinateConversionToolUsage.Remove(tool);
            // The snapshot is taken before the closing tool leaves Tools, and it becomes the usage
            // list before SelectedTool reorders it.
            var copy = _coordinateConversionToolUsage.ToList();
            var newTool = _coordinateConversionToolUsage.FirstOrDefault();
            _tools.Remove(tool);

            _coordinateConversionToolUsage = copy;
            SelectedTool = newTool;
            return true;
        }

        #endregion Public properties


        #region Event handlers
        /// <summary>
        /// Selects the closing tool first, so it is the selected tool when the workspace handler is
        /// asked to close the current conversion.
        /// </summary>
        public void ClosedCoordinateConversionEventHandler(CoordinateConversionToolViewModel toolVM)
        {
            SelectedTool = toolVM;
            _serviceProvider.WorkspaceHandler.CloseCoordinateConversions(ConversionSelectionEnum.Current, this);
        }

        /// <summary>
        /// Matches on the conversion name and returns the first tool with that name, or null.
        /// </summary>
        private CoordinateConversionToolViewModel GetCoordinateConversionDetailsTool(string coordinateConversionName)
        {
            return Tools.OfType<CoordinateConversionToolViewModel>().
                FirstOrDefault(c => c.CoordinateConversion.Name == coordinateConversionName);
        }
        #endregion Event handlers

        #region ICommands

        public System.Windows.Input.ICommand ShowDetailsCommand
        {
            get
            {
                if (_showDetailsCommand == null)
                    _showDetailsCommand = new RelayCommand(param =>
                    {
                        OpenConversion();
                    }, param => SelectedCoordinateConversion != null);

                return _showDetailsCommand;
            }
        }


        public System.Windows.Input.ICommand TransformButtonCommand
        {
            get
            {
                if (_transformButtonCommand == null)
                    _transformButtonCommand = new RelayCommand(param =>
                    {
                        // A parameter that is not ConversionMetaData becomes null through the as
                        // cast and is ignored.
                        OpenConversionAndSelectTransform(param as ConversionMetaData);
                    }, param => true);

                return _transformButtonCommand;
            }
        }

        #endregion ICommands

        /// <summary>
        /// Called by the workspace handler for this subscription; a null conversion in the event is
        /// ignored by OpenTool.
        /// </summary>
        public void Handle(CoordinateConversionsSelectedEvent e)
        {
            var cc = e.SelectedCoordinateConversion;
            OpenTool(cc);
        }
    }
}
