/*
 * Wraps a CoordinateSystem domain object for binding. It builds child view models for the
 * coordinate and height reference systems, its validators and its coordinate state, and keeps them
 * in step with the domain object. Setters write through to the domain object and then raise a
 * refresh of all properties, because many display flags derive from one another. Any change in the
 * child coordinate state also triggers a full refresh, and a Cartesian state clears the height
 * reference system. Commands pick reference systems and add or remove the extent validator while
 * editable, and the string indexer reports a missing name or reference system.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Generic;
using GTransCLR;
using System.ComponentModel;
using Mapsui.Geometries;
using System.Text;
using System.Windows.Input;

namespace GTransGUI.ViewModel
{
    public class CoordinateSystemViewModel : GTransObjectViewModel
    {

        #region ICommands

        /// <summary>
        /// Both commands are created lazily on first access by their properties.
        /// </summary>
        private RelayCommand _selectCoordinateReferenceSystemCommand;
        private RelayCommand _selectHeightReferenceSystemCommand;

        #endregion

        /// <summary>
        /// Built from the domain's reference systems in the constructor and replaced on selection.
        /// PropagateStatus forwards to them, and the indexer checks them rather than the domain
        /// properties.
        /// </summary>
        private ReferenceSystemViewModel _coordinateReferenceSystemViewModel;
        private ReferenceSystemViewModel _heightReferenceSystemViewModel;
        private CoordinateStateViewModel _coordinateStateViewModel;
        private ObservableCollection<ValidatorViewModel> _validators;

        #region Constructors
        public CoordinateSystemViewModel(GTransViewModelService viewModelService, CoordinateSystem coordinateSystem)
            : base(viewModelService, coordinateSystem)
        {
            // Subscribes the base handler so that changes made on the domain side reach the
            // bindings.
            CoordinateSystem.PropertyChanged += DomainModelPropertyChanged;

            // A reference system may be absent; its view model then stays null and the indexer
            // reports it as missing.
            if (CoordinateSystem.CoordinateReferenceSystem != null)
                _coordinateReferenceSystemViewModel = GenerateViewModels.CreateReferenceSystemViewModel(ViewModelService, CoordinateSystem.CoordinateReferenceSystem);
            if (CoordinateSystem.HeightReferenceSystem != null)
                _heightReferenceSystemViewModel = GenerateViewModels.CreateReferenceSystemViewModel(ViewModelService, CoordinateSystem.HeightReferenceSystem);

            GenerateValidatorViewModels();

            // Set the CoordinateState view model
            _coordinateStateViewModel = new CoordinateStateViewModel(viewModelService, coordinateSystem.CoordinateState);
            // The state view model defers HasUniqueName to this parent.
            _coordinateStateViewModel.Parent = this;
            // _refObject is kept equal to the state view model here and in the
            // CoordinateStateViewModel setter.
            _refObject = _coordinateStateViewModel;
            // Listening to the child lets its changes clear the height reference system and
            // refresh this view model's bindings.
            _coordinateStateViewModel.PropertyChanged += CoordinateStateViewModel_PropertyChanged;

            // Raises a change for every property so bindings read the completed object.
            UpdateName(false);
        }

        /// <summary>
        /// Rebuilds the whole collection from the domain array instead of editing it, so each add
        /// or remove replaces the collection and raises Validators and ShowValidators. A null array
        /// becomes an empty collection.
        /// </summary>
        private void GenerateValidatorViewModels()
        {
            Validators = CoordinateSystem.Validators != null ? new ObservableCollection<ValidatorViewModel>(
                CoordinateSystem.Validators.Select(validator => GenerateViewModels.CreateValidatorViewModel(validator, ViewModelService, this)).ToList()) :
                    new ObservableCollection<ValidatorViewModel>();
        }
        #endregion

        #region Public Properties

        public ObservableCollection<ValidatorViewModel> Validators
        {
            get { return _validators; }
            set
            {
                if (_validators != value)
                {
                    _validators = value;
                    OnPropertyChanged("Validators", false);
                    OnPropertyChanged("ShowValidators", false);
                }
            }
        }



        private ValidatorViewModel _selectedValidator;
        public ValidatorViewModel SelectedValidator
        {
            get { return _selectedValidator; }
            set
            {
                if (_selectedValidator != value)
                {
                    _selectedValidator = value;
                    OnPropertyChanged("SelectedValidator", false);
                }
            }
        }

        public string Checksum
        {
            get { return this.CoordinateSystem.Checksum; }
        }

        public bool ShowValidators
        {
            // Hidden only when there are no validators and the view is read-only.
            get { return !( Validators.Count == 0 && IsReadOnly); }
        }

        public bool ShowWrapCoordinates
        {
            // Shown whenever the view is editable; when read-only, only if wrapping is on.
            get { return WrapCoordinates || IsReadOnly == false; }
        }

        private RelayCommand _addValidatorCommand;
        public ICommand AddValidatorCommand
        {
            get
            {
                // Enabled only when editable and no validator exists, so this command offers at
                // most one validator.
                return _addValidatorCommand ??
                    (_addValidatorCommand = new RelayCommand(param => AddValidator(), param => (!IsReadOnly) && Validators.Count == 0));
            }
        }

        private RelayCommand _removeValidatorCommand;
        public ICommand RemoveValidatorCommand
        {
            get
            {
                // Needs a selection, but RemoveValidator empties the whole array, not only the
                // selected entry.
                return _removeValidatorCommand ??
                    (_removeValidatorCommand = new RelayCommand(param => RemoveValidator(), param => (!IsReadOnly) && SelectedValidator != null));
            }
        }

        public ICommand SelectCoordinateReferenceSystemCommand
        {
            get { return _selectCoordinateReferenceSystemCommand ?? (_selectCoordinateReferenceSystemCommand = new RelayCommand(param => SelectCoordinateReferenceSystem(), param => ShowSelectCoordinateReferenceSystem)); }
        }

        public ICommand SelectHeightReferenceSystemCommand
        {
            get { return _selectHeightReferenceSystemCommand ?? (_selectHeightReferenceSystemCommand = new RelayCommand(param => SelectHeightReferenceSystem(), param => ShowSelectHeightReferenceSystem)); }
        }

        /// <summary>
        /// A null result leaves everything unchanged. The view model is set before the domain
        /// property because the domain setter raises a refresh of all properties, and the indexer
        /// validates against the view model.
        /// </summary>
        private void SelectCoordinateReferenceSystem()
        {
            ReferenceSystemViewModel refSys = UserSelect.SelectReferenceSystem(ViewModelService, true);
            if (refSys != null)
            {
                CoordinateReferenceSystemViewModel = refSys;
                CoordinateReferenceSystem = CoordinateReferenceSystemViewModel.ReferenceSystem;
            }
        }

        /// <summary>
        /// Same order as for the coordinate reference system, for the same reason.
        /// </summary>
        private void SelectHeightReferenceSystem()
        {
            ReferenceSystemViewModel refSys = UserSelect.SelectReferenceSystem(ViewModelService, true);
            if (refSys != null)
            {
                HeightReferenceSystemViewModel = refSys;
                HeightReferenceSystem = HeightReferenceSystemViewModel.ReferenceSystem;
            }
        }

        private void AddValidator()
        {
            ExtentValidator ev = new ExtentValidator();
            // Replaces any existing validators with a single new ExtentValidator, then rebuilds
            // the view models from the domain array.
            CoordinateSystem.Validators = new Validator[] { ev };
            GenerateValidatorViewModels();
        }

        private void RemoveValidator()
        {
            // Empties the array rather than removing SelectedValidator, so every validator goes.
            CoordinateSystem.Validators = new Validator[] { };
            GenerateValidatorViewModels();
        }

        public bool ShowSelectCoordinateReferenceSystem
        {
            get { return !ViewModelService.IsReadOnly; }
        }

        public bool ShowSelectHeightReferenceSystem
        {
            // True only while editable with a state view model whose height type is set and not
            // InTransformation. This flag also decides whether the indexer demands a height
            // reference system.
            get { return !ViewModelService.IsReadOnly && CoordinateStateViewModel != null && CoordinateStateViewModel.HeightType != CoordinateStateViewModel.HeightTypeEnum.UndefinedHeight && CoordinateStateViewModel.HeightType != CoordinateStateViewModel.HeightTypeEnum.InTransformationHeight; }
        }

        public bool ShowHeightReferenceSystem
        {
            // A height reference system that is already set stays shown even when picking one is
            // not offered.
            get { return HeightReferenceSystem != null || ShowSelectHeightReferenceSystem; }
        }

        public bool ShowCoordinateName
        {
            get { return !string.IsNullOrEmpty(CoordinateName) || ShowSelectCoordinateReferenceSystem; }
        }

        public bool ShowHeightName
        {
            get { return !string.IsNullOrEmpty(HeightName) || ShowSelectHeightReferenceSystem; }
        }

        // Clears the HeightReferenceSystem when the CoordinateType is set to Cartesian Coordinates
        private void ClearHeightReferenceSystem()
        {
            // Clears the view model, the domain reference and the height name together. Each
            // setter skips its notifications when its value is already null.
            HeightReferenceSystemViewModel = null;
            HeightReferenceSystem = null;
            HeightName = null;
        }

        public override GTransViewModelService ViewModelService
        {
            get { return base.ViewModelService; }

            // Passes a new service down to the state view model, whose IsHeightTypeVisible reads
            // the service's read-only flag; CoordinateStateViewModel must not be null at that
            // point.
            set
            {
                if (base.ViewModelService != value)
                {
                    base.ViewModelService = value;
                    CoordinateStateViewModel.ViewModelService = value;
                    OnPropertyChanged("ViewModelService", false);
                }
            }
        }

        public ReferenceSystem CoordinateReferenceSystem
        {
            get
            {
                return CoordinateSystem.CoordinateReferenceSystem;
            }
            set
            {
                // Writes through to the domain object and raises a full refresh through UpdateName
                // before the specific notifications.
                if (CoordinateSystem.CoordinateReferenceSystem != value)
                {
                    CoordinateSystem.CoordinateReferenceSystem = value;
                    UpdateName();
                    OnPropertyChanged("CoordinateReferenceSystem", true);
                    OnPropertyChanged("ShowSelectCoordinateReferenceSystem", false);
                    OnPropertyChanged("CoordinateReferenceSystemName", false);
                }
            }
        }

        public ReferenceSystem HeightReferenceSystem
        {
            get
            {
                return CoordinateSystem.HeightReferenceSystem;
            }
            set
            {
                if (CoordinateSystem.HeightReferenceSystem != value)
                {
                    CoordinateSystem.HeightReferenceSystem = value;
                    UpdateName();
                    OnPropertyChanged("HeightReferenceSystem", true);
                    OnPropertyChanged("ShowSelectHeightReferenceSystem", false);
                    OnPropertyChanged("HeightReferenceSystemName", false);
                }
            }
        }

        public string CoordinateReferenceSystemName
        {
            get
            {
                // Falls back to the NoReferenceSystem resource key when none is set.
                return CoordinateReferenceSystem != null ? CoordinateReferenceSystem.Name : Properties.ResourceKeys.NoReferenceSystem;
            }
        }

        public string HeightReferenceSystemName
        {
            get
            {
                return HeightReferenceSystem != null ? HeightReferenceSystem.Name : Properties.ResourceKeys.NoReferenceSystem;
            }
        }

        public string CoordinateSystemName
        {
            get
            {
                // Returns the domain object's Name when this view model's Name is non-empty,
                // otherwise the NoCoordinateSystemName resource key.
                return !string.IsNullOrEmpty(this.Name) ? this.CoordinateSystem.Name : Properties.ResourceKeys.NoCoordinateSystemName;
            }
        }

        public string CoordinateName
        {
            get
            {
                return CoordinateSystem.CoordinateName;
            }
            set
            {
                if (CoordinateSystem.CoordinateName != value)
                {
                    CoordinateSystem.CoordinateName = value;
                    UpdateName();
                    OnPropertyChanged("CoordinateName", false);
                    OnPropertyChanged("HasCoordinateName", false);
                    // The empty property name refreshes every binding, which covers
                    // ShowCoordinateName and the indexer's messages.
                    OnPropertyChanged("", true);
                }
            }
        }

        public string HeightName
        {
            get
            {
                return CoordinateSystem.HeightName;
            }
            set
            {
                if (CoordinateSystem.HeightName != value)
                {
                    CoordinateSystem.HeightName = value;
                    UpdateName();
                    OnPropertyChanged("HeightName", false);
                    OnPropertyChanged("HasHeightName", false);
                    // Same full refresh, which also covers ShowHeightName.
                    OnPropertyChanged("", true);
                }
            }
        }

        public bool HasCoordinateName
        {
            get { return !string.IsNullOrEmpty(CoordinateName); }
        }

        public bool HasHeightName
        {
            get { return !string.IsNullOrEmpty(HeightName); }
        }

        public override bool HasUniqueName
        {
            // Always true, so the child CoordinateStateViewModel also reports a unique name
            // through its parent.
            get { return true; }
        }

        public bool WrapCoordinates
        {
            get { return this.CoordinateSystem.WrapCoordinates; }
            set
            {
                if (this.CoordinateSystem.WrapCoordinates != value)
                {
                    this.CoordinateSystem.WrapCoordinates = value;
                    OnPropertyChanged("WrapCoordinates", true);
                }
            }
        }

        public CoordinateStateViewModel CoordinateStateViewModel
        {
            get { return _coordinateStateViewModel; }
            set
            {
                // Unhooks the old child before the swap and hooks the new one after it, so only
                // the current child drives refreshes. Parent and _refObject follow the new value,
                // which may be null.
                if (_coordinateStateViewModel != value)
                {
                    if (_coordinateStateViewModel != null)
                        _coordinateStateViewModel.PropertyChanged -= CoordinateStateViewModel_PropertyChanged;

                    _coordinateStateViewModel = value;
                    if (_coordinateStateViewModel != null)
                        _coordinateStateViewModel.Parent = this;
                    _refObject = _coordinateStateViewModel;

                    if (_coordinateStateViewModel != null)
                        _coordinateStateViewModel.PropertyChanged += CoordinateStateViewModel_PropertyChanged;

                    OnPropertyChanged("CoordinateStateViewModel", true);
                }
            }
        }

        void CoordinateStateViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Runs on every property change of the child, not only on type changes. While the type
            // is Cartesian, each change clears the height reference system and name, and then all
            // bindings refresh.
            if (CoordinateStateViewModel.CoordinateType == CoordinateStateViewModel.CoordinateTypeEnum.CartesianCoordinate)
                ClearHeightReferenceSystem();
            OnPropertyChanged("", false);
        }

        public CoordinateSystem CoordinateSystem
        {
            get { return base.GTransObject as CoordinateSystem; }
        }

        public ReferenceSystemViewModel CoordinateReferenceSystemViewModel
        {
            get { return _coordinateReferenceSystemViewModel; }
            set
            {
                if (_coordinateReferenceSystemViewModel != value)
                {
                    _coordinateReferenceSystemViewModel = value;
                    OnPropertyChanged("CoordinateReferenceSystemViewModel", true);
                }
            }
        }

        public ReferenceSystemViewModel HeightReferenceSystemViewModel
        {
            get { return _heightReferenceSystemViewModel; }
            set
            {
                if (_heightReferenceSystemViewModel != value)
                {
                    _heightReferenceSystemViewModel = value;
                    OnPropertyChanged("HeightReferenceSystemViewModel", true);
                }
            }
        }
        #endregion

        #region Overrides
        public string ClassName
        {
            get
            {
                return "CoordinateSystem";
            }
        }


        public override string DisplayName
        {
            get { return Properties.ResourceKeys.CoordinateSystem; }
        }

        private void UpdateName(bool notify = true)
        {
            // The empty property name raises a change for every property.
            OnPropertyChanged("", false);
        }

        /// <summary>
        /// Sets this view model's status and forwards it to whichever reference system view models
        /// exist. It returns true only if every forwarded call succeeds, and true when neither
        /// exists.
        /// </summary>
        public override bool PropagateStatus(GTransObjectViewModel.ObjectStatus status)
        {
            bool propagResult = true;

            CurrentStatus = status;
            if (CoordinateReferenceSystemViewModel != null)
                propagResult &= CoordinateReferenceSystemViewModel.PropagateStatus(status);
            if (HeightReferenceSystemViewModel != null)
                propagResult &= HeightReferenceSystemViewModel.PropagateStatus(status);

            return propagResult;
        }

        // Check if a value has been set for HeightType.
        private bool ValidHeightType(CoordinateStateViewModel.HeightTypeEnum type)
        {
            // Valid if a value has been set.
            return type == CoordinateStateViewModel.HeightTypeEnum.UndefinedHeight || type == CoordinateStateViewModel.HeightTypeEnum.InTransformationHeight ? false : true;
        }

        /// <summary>
        /// Looks for any item whose name equals this view model's Name. A match is accepted only
        /// when an item is being edited and shares that name. With no item list, the check returns
        /// true.
        /// </summary>
        private bool CheckIfNameIsUnique(string name)
        {
            // Ensure that name is unique.
            if (ViewModelService.Items != null)
            {
                GTransObjectViewModel foundObj = ViewModelService.Items.FirstOrDefault(s => s.Name == Name);
                if (foundObj != null)
                    if (ViewModelService.EditItem == null || foundObj.Name != ViewModelService.EditItem.Name)
                        return false;
            }
            return true;
        }


        /// <summary>
        /// A null or empty name checks all three rules, and a specific name checks only that one.
        /// Messages are newline-joined with the last newline removed, and null means valid. Unlike
        /// the state view model, read-only does not suppress messages. Example: no name, no
        /// coordinate reference system and a defined, editable height type without a height
        /// reference system yield three lines, and the last two carry the same message.
        /// </summary>
        public override string this[string propertyName]
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                // Validate the Name property:  PropertyName = "Name" or null.
                if (string.IsNullOrEmpty(propertyName) || propertyName == "Name")
                {
                    if (string.IsNullOrEmpty(Name))
                        sb.Append(Properties.Resource.CreateEnterName + "\n");
                }

                if (string.IsNullOrEmpty(propertyName) || propertyName == "CoordinateReferenceSystemName")
                {
                    if (CoordinateReferenceSystemViewModel == null)
                        sb.Append(Properties.Resource.CreateEnterReferenceSystem + "\n");
                }

                // Validate the HeightReferenceSystemName property:    PropertyName = "HeightReferenceSystemName" or null.
                if (string.IsNullOrEmpty(propertyName) || propertyName == "HeightReferenceSystemName")
                {
                    if (ShowSelectHeightReferenceSystem && HeightReferenceSystemViewModel == null)
                        sb.Append(Properties.Resource.CreateEnterReferenceSystem + "\n");
                }

                // Return list of errors or null.
                return (sb.Length == 0 ? null : sb.Remove(sb.Length - 1, 1).ToString());
            }
        }
        #endregion
    }
}
