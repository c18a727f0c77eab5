/*
 * Runs the workspace in which one coordinate conversion is created or edited. The constructor
 * builds an editable view model service from the service provider, creates the operator commands
 * with it, and then loads the given conversion. Loading through the private CoordinateConversionVM
 * setter turns on IsCreatingConversion, builds a CoordinateConversionCreateViewModel and points
 * the operator commands at the conversion. A deep copy of a conversion that is already correct is
 * kept so that a discard can put it back, while a new or incorrect conversion has no copy. The
 * create, discard and estimation commands are enabled by IsCreatingConversion or by the presence
 * of a conversion.
 */
using System.Windows.Input;
using GTransGUI.ViewModel.Dialogs;

namespace GTransGUI.ViewModel.CoordinateConversionCreate
{
    public class WSCreateCoordinateConversionViewModel: WorkSpaceBase
    {
        private CoordinateConversionViewModel _coordinateConversionVM;
        /// <summary>
        /// This deep copy is taken when editing starts. It is null for a new conversion or one that
        /// was not correct, and that changes what DiscardConversion does.
        /// </summary>
        private GTransCLR.CoordinateConversion _originalCoordinateConversion;
        private IGTServiceProvider _serviceProvider;
        private GTransViewModelService _viewModelService;

        public WSCreateCoordinateConversionViewModel(IGTServiceProvider serviceProvider,
            CoordinateConversionViewModel conversionVM)
        {
            _serviceProvider = serviceProvider;
            // View model service to be passed to data templates.
            _viewModelService = new GTransViewModelService();
            _viewModelService = new GTransViewModelService()
            {
                DialogService = _serviceProvider.DialogService,
                DatabaseHandler = _serviceProvider.DatabaseHandler,
                Owner = this,
                IsReadOnly = false,
                Settings = _serviceProvider.Settings
            };
            // Set before loading, so the create-new command starts out disabled.
            IsCreatingConversion = true;
            // The commands must exist before EditCoordinateConversion runs, because the
            // CoordinateConversionVM setter writes into them.
            _coordinateOperatorCommands = new CoordinateOperatorCommands(_viewModelService);

            EditCoordinateConversion(conversionVM);
        }

        private CoordinateOperatorCommands _coordinateOperatorCommands;
        public CoordinateOperatorCommands CoordinateOperatorCommands => _coordinateOperatorCommands;

        private bool _isCreatingConversion;
        public bool IsCreatingConversion
        {
            get => _isCreatingConversion;
            set
            {
                if (_isCreatingConversion != value)
                {
                    _isCreatingConversion = value;
                    OnPropertyChanged(nameof(IsCreatingConversion), true);
                }
            }
        }

        public override string Name => "Create";

        public CoordinateConversionCreateViewModel CoordinateConversionCreate { get; set; }

        /// <summary>
        /// Always returns true. A null view model clears the current one; otherwise a copy is taken
        /// only when CorrectConversion holds.
        /// </summary>
        private bool EditCoordinateConversion(CoordinateConversionViewModel coordinateConversionVM)
        {
            if (coordinateConversionVM == null)
            {
                CoordinateConversionVM = null;
                return true;
            }
            if (coordinateConversionVM.CorrectConversion)
            {
                _originalCoordinateConversion = (GTransCLR.CoordinateConversion)coordinateConversionVM.CoordinateConversion.DeepCopy(true);
            }
            else
            {
                _originalCoordinateConversion = null;
            }
            CoordinateConversionVM = coordinateConversionVM;
            return true;
        }

        private CoordinateConversionViewModel CoordinateConversionVM
        {
            get => _coordinateConversionVM;
            set
            {
                if (_coordinateConversionVM != value)
                {
                    _coordinateConversionVM = value;
                    // The flag follows whether a conversion is set. The create view model and the
                    // commands are updated only when one is set, and only when the value actually
                    // changes.
                    IsCreatingConversion = _coordinateConversionVM != null;
                    if (IsCreatingConversion)
                    {
                        // No property notice is raised here for CoordinateConversionCreate, so
                        // callers such as CreateNewConversion raise it themselves.
                        CoordinateConversionCreate = new CoordinateConversionCreateViewModel(_serviceProvider, CoordinateConversionVM);
                        CoordinateOperatorCommands.CoordinateConversionVM = _coordinateConversionVM;
                    }
                }
            }
        }

        private RelayCommand _createNewConversionCommand;
        public ICommand CreateNewConversionCommand
        {
            get
            {
                if (_createNewConversionCommand == null)
                {
                    _createNewConversionCommand = new RelayCommand(
                        param => CreateNewConversion(),
                        param => !IsCreatingConversion
                    );
                }
                return _createNewConversionCommand;
            }
        }

        /// <summary>
        /// Builds an empty conversion and its view model through GenerateViewModels; the as cast
        /// gives null if the result is another type. Because no original copy is kept, a later
        /// discard closes this conversion if it is the selected one.
        /// </summary>
        public void CreateNewConversion()
        {
            var empty = new GTransCLR.CoordinateConversion(
                "", "", "", false, null, new GTransCLR.Uuid(0, 0));
            var viewModel = GenerateViewModels.Apply(empty, _viewModelService) as CoordinateConversionViewModel;
            _originalCoordinateConversion = null;
            CoordinateConversionVM = viewModel;
            IsCreatingConversion = true;
            // Recreate CoordinateConversionCreate to create new databinding.
            OnPropertyChanged(nameof(CoordinateConversionCreate), true);
        }

        private RelayCommand _discardConversionCommand;
        public ICommand DiscardConversionCommand
        {
            get
            {
                if (_discardConversionCommand == null)
                {
                    _discardConversionCommand = new RelayCommand(
                        param => DiscardConversion(true),
                        param => IsCreatingConversion
                    );
                }
                return _discardConversionCommand;
            }
        }

        public void DiscardConversion(bool ask = true)
        {
            if (CoordinateConversionVM == null)
            {
                // Should not happen.
                return;
            }

            // Without asking, the discard goes ahead at once. With asking, only an explicit true
            // from the dialog goes ahead, and a null or false result keeps the conversion.
            bool proceed = true;
            if (ask)
            {
                var messageBoxViewModel = new GTransMessageBoxViewModel();
                messageBoxViewModel.Caption = Properties.ResourceKeys.Warning;
                messageBoxViewModel.Message = Properties.ResourceKeys.DiscardChanges;
                messageBoxViewModel.Header = Properties.ResourceKeys.Message;
                bool? result = _serviceProvider.DialogService.ShowDialog(this, messageBoxViewModel);
                if (!result.HasValue || !result.Value)
                {
                    proceed = false;
                }
            }
            if (proceed)
            {
                // A conversion with no saved copy that is also the workspace handler's selected
                // conversion is closed outright. Any other conversion has its model replaced by
                // the saved copy.
                if (_originalCoordinateConversion == null && CoordinateConversionVM == _serviceProvider.WorkspaceHandler.SelectedCoordinateConversionVM)
                {
                    _serviceProvider.WorkspaceHandler.CloseCoordinateConversions(ConversionSelectionEnum.Current, this, true);
                }
                else
                {
                    CoordinateConversionVM.CoordinateConversion = _originalCoordinateConversion;
                }
                // Leaving create mode clears the create view model and notifies bindings of the
                // cleared value.
                CoordinateConversionCreate = null;
                IsCreatingConversion = false;
                OnPropertyChanged(nameof(CoordinateConversionCreate), true);
            }
        }

        private RelayCommand _addEstimationCommand;
        public ICommand AddEstimationCommand
        {
            get
            {
                if (_addEstimationCommand == null)
                {
                    _addEstimationCommand = new RelayCommand(
                        param => AddEstimation(),
                        param => CoordinateConversionVM != null
                    );
                }
                return _addEstimationCommand;
            }
        }
        private void AddEstimation()
        {
            // Switches to the estimation workspace, passing this workspace as the second argument.
            _serviceProvider.WorkspaceHandler.SetWorkspace(
                WorkspaceHandler.WorkspaceNames.EstimateWS, this);
        }
    }
}
