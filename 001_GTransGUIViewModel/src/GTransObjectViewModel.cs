namespace GTransGUI.ViewModel {
    using GTransCLR;
    using GTransGUI.ViewModel.Events;
    using System.ComponentModel;

    /// <summary>
    /// Base for all editable objects: it mirrors domain-model changes into UI notifications and
    /// derives a status that drives the read-only state and the broken marker.
    /// </summary>
    public class GTransObjectViewModel : ViewModelBase, ISubscribeTo<UserSettingsChangedEvent> {

        // Try to keep track of the user actions status
        public enum ObjectStatus {
            Normal,
            Database,
            DatabaseLocked,
            Chain,
            Modified,
            Locked,
            Broken,
        };
        // If this ViewModel references another (i.e. ChainViewModel prepareobject reference), this is the other referenced object (most likely a GTransobjViewModel)
        protected GTransObjectViewModel _refObject;

        // Message to help visualize e.g. if a referenced name is broken
        private string _tooltip = string.Empty;

        // Keep track of current status
        private ObjectStatus _currentStatus;

        // Used to pass down which edit mode is currently valid to the children of GTransObjects
        private GTransViewModelService _viewModelService;

        /// <summary>
        /// The service may be null; then no settings subscription is made and IsReadOnly always
        /// reports true.
        /// </summary>
        protected GTransObjectViewModel(GTransViewModelService viewModelService, GTransObject gtransObject) 
            : base() {
            _viewModelService = viewModelService;
            if (_viewModelService is not null && _viewModelService.Settings is not null) {
                _viewModelService.Settings.UserSettings.AddSubscriber(this);
            }

            GTransObject = gtransObject;
            if (GTransObject is not null) {
                GTransObject.PropertyChanged += DomainModelPropertyChanged;
            }
            // Status must be set before _oldIsReadOnly is captured, because IsReadOnly depends on
            // CurrentStatus.
            InitializeStatus();
            _oldIsReadOnly = IsReadOnly;
        }

        /// <summary>
        /// A UUID that is initialized means the object came from the database, so its lock flag
        /// alone picks Database or DatabaseLocked and validity is not checked. Otherwise Locked
        /// beats Broken, and Broken beats Normal.
        /// </summary>
        public void InitializeStatus() {

            // Older projects does not have these values initialized so provide the user with the possibility to go into edit mode
            if (GTransObject is not null) {
                if (!GTransObject.UUID.IsUninitialized) {
                    if (GTransObject.IsLocked) {
                        CurrentStatus = ObjectStatus.DatabaseLocked;
                    }
                    else {
                        CurrentStatus = ObjectStatus.Database;
                    }
                    return;
                }

                // Not in database
                if (GTransObject.IsLocked) {
                    CurrentStatus = ObjectStatus.Locked;
                }
                else if (!IsValid) {
                    CurrentStatus = ObjectStatus.Broken;
                }
                else {
                    CurrentStatus = ObjectStatus.Normal;
                }
            }
            else {
                if (!IsValid) {
                    CurrentStatus = ObjectStatus.Broken;
                }
                else {
                    CurrentStatus = ObjectStatus.Normal;
                }
            }
        }


        public virtual string DisplayName { get { return "Unknown display name"; } }
        public virtual string ClassName { get { return "Unknown class name"; } }

        // Used to keep track if a value has been edited after saving
        public bool IsLocked {
            get {
                return GTransObject.IsLocked;
            }
        }

        private bool _oldIsReadOnly;
        // Sets the edit mode from a users perspective
        public virtual bool IsReadOnly {
            get {
                bool result = false;

                // Set the edit mode by the users settings first, stop here if true
                if (ViewModelService == null || ViewModelService.IsReadOnly) {
                    result = true;
                }
                // Lock after save default edit mode (IsReadOnly in database)
                else if (CurrentStatus == ObjectStatus.Locked || CurrentStatus == ObjectStatus.DatabaseLocked) {
                    result = true;
                }
                // If this editmode is unique and no object is being edited in unique edit mode
                else if (HasUniqueName && !ViewModelService.UniqueEditMode) {
                    result = true;
                }

                // CoordinateConversionViewModel is read only unless in DB.
                else if (this is CoordinateConversionViewModel && Parent != null) {
                    result = true;
                }
                else if (Parent != null && Parent is CoordinateConversionViewModel) {
                    result = Parent.IsReadOnly;
                }


                // The getter raises its own change notification when the result flips. The call
                // passes isValue false, so it can re-evaluate status but does not mark the object
                // modified.
                if (result != _oldIsReadOnly) {
                    _oldIsReadOnly = result;
                    OnPropertyChanged("IsReadOnly",false);
                }
                return result;
            }
        }
        public virtual GTransViewModelService ViewModelService {
            get {
                return _viewModelService;
            }
            set {
                if (_viewModelService != value) {
                    _viewModelService = value;
                    // Something has changed, so let the UI know
                    
                    OnPropertyChanged("IsReadOnly",false);
                    OnPropertyChanged("ViewModelService", false);
                }
            }
        }

        // See if only one object with this name is allowed
        public virtual bool HasUniqueName { get { return false; } }

        // Let the Parent know we got a signal so it can propagate it to all we have in common
        public GTransObjectViewModel Parent { get; set; }

        // These are in the viewmodel because data that is not empty and invalid looks bad in the roject explorer.
        public GTransObject GTransObject { get; protected set; }

        // For the listbox
        public string Name {
            get {
                return GTransObject?.Name;
            }
            set {
                if (GTransObject.Name != value) {
                    GTransObject.Name = value;
                    OnPropertyChanged("ShowName",true);
                    OnPropertyChanged("Name", true);
                }
            }
        }

        public bool ShowName {
            get {
                return !string.IsNullOrEmpty(Name) || !IsReadOnly;
            }
        }

        // For the listbox
        public string Description {
            get {
                return GTransObject.Description;
            }
            set {
                if (GTransObject.Description != value) {
                    GTransObject.Description = value;
                    OnPropertyChanged("ShowDescription", true);
                    OnPropertyChanged("Description", true);
                }
            }
        }

        public bool ShowDescription {
            get {
                return !string.IsNullOrEmpty(Description) || !IsReadOnly;
            }
        }

        // Handle the users copy and paste by making a shallow copy
        public GTransObjectViewModel ShallowCopy() {
            // MemberwiseClone shares GTransObject, Parent and _refObject with the original, so an
            // edit through the copy also changes the original's domain object.
            return (GTransObjectViewModel)MemberwiseClone();
        }

        public int? Epsg {
            get {
                return GTransObject.Epsg;
            }
            set {
                if (GTransObject.Epsg != value) {
                    GTransObject.Epsg = value;
                    OnPropertyChanged("ShowEpsg", true);
                    OnPropertyChanged("Epsg", true);
                }
            }
        }

        public bool ShowEpsg {
            get {
                return Epsg is not null || !IsReadOnly;
            }
        }

        // Let the parent handle updates
        public virtual void NeedsRefreshUpdated(GTransObjectViewModel sender) {
            if (Parent != null) {
                Parent.NeedsRefreshUpdated(sender);
            }
        }

        // This is public even if its not in GTransObjectDomainModel because the ViewModel is more sensitive
        public ObjectStatus CurrentStatus {
            get {
                return _currentStatus;
            }
            // Locked statuses are written through to the domain object. Moving back to an unlocked
            // status never clears GTransObject.IsLocked.
            set {
                if (_currentStatus != value) {
                    _currentStatus = value;
                    if (_currentStatus == ObjectStatus.Locked || _currentStatus == ObjectStatus.DatabaseLocked) {
                        GTransObject.IsLocked = true;
                    }
                    OnPropertyChanged("CurrentStatus", false);
                }
            }
        }
        /// <summary>
        /// The object is invalid when its own validation fails or when the referenced object is
        /// invalid, for example an unset or broken ellipsoid.
        /// </summary>
        public override bool IsValid {
            get {
                bool status = base.IsValid;

                // Also depend on referenced objects
                if (status && _refObject != null) {
                    status = _refObject.IsValid;
                }

                return status;
            }
        }

        /// <summary>
        /// A unique-name object that is DatabaseLocked keeps its status. Other objects take the new
        /// status and pass it down the _refObject chain. The method always returns true.
        /// </summary>
        public virtual bool PropagateStatus(ObjectStatus status) {
            if (!HasUniqueName || (HasUniqueName && CurrentStatus != ObjectStatus.DatabaseLocked)) {
                CurrentStatus = status;
                if (_refObject != null) {
                    _refObject.PropagateStatus(status);
                }

            }
            return true;
        }

        public string ToolTip {
            get {
                return _tooltip;
            }
            set {
                if (value != _tooltip) {
                    _tooltip = value;
                }
                // Fires even when the value is unchanged, and as a value change, so setting
                // ToolTip also refreshes status and the parent views.
                OnPropertyChanged("ToolTip", true);
            }
        }

        /// <summary>
        /// isValue true means a real edit: an unlocked object becomes Modified, or Broken when it
        /// or its reference is broken, and the change bubbles up through Parent. isValue false only
        /// re-checks validity without marking an edit.
        /// </summary>
        private void UpdatePropertyChangedStatus(bool isValue) {
            if (isValue) {
                if (CurrentStatus != ObjectStatus.Locked && CurrentStatus != ObjectStatus.DatabaseLocked) {
                    if (IsValid) {
                        if (_refObject != null && _refObject.CurrentStatus == ObjectStatus.Broken) {
                            CurrentStatus = ObjectStatus.Broken;
                        }
                        else {
                            CurrentStatus = ObjectStatus.Modified;
                        }
                    }
                    else {
                        CurrentStatus = ObjectStatus.Broken;
                    }
                    if (Parent != null) {
                        Parent.UpdatePropertyChangedStatus(isValue);
                    }
                }
            }
            else {
                if (CurrentStatus == ObjectStatus.Broken && IsValid) {
                    CurrentStatus = ObjectStatus.Modified;
                }

                if (CurrentStatus == ObjectStatus.Modified || CurrentStatus == ObjectStatus.Normal || CurrentStatus == ObjectStatus.Chain) {
                    if (!IsValid) {
                        CurrentStatus = ObjectStatus.Broken;
                    }
                }
            }
        }

        /// <summary>
        /// Status is updated before the base notification so that bindings read the new status. The
        /// base call always passes true whatever isValue was.
        /// </summary>
        public override void OnPropertyChanged(string propertyName, bool isValue = true) {
            UpdatePropertyChangedStatus(isValue);

            if (isValue) {
                // Refresh other viewmodels
                NeedsRefreshUpdated(this);
            }
            base.OnPropertyChanged(propertyName, true);
        }

        /// <summary>
        /// Lock and status changes are bookkeeping rather than edits, so they must not turn the
        /// object Modified.
        /// </summary>
        protected bool IsValue(string propertyName) {
            if (propertyName == "CurrentStatus" || propertyName == "IsLocked") {
                return false;
            }
            return true;
        }

        protected void DomainModelPropertyChanged(object sender, PropertyChangedEventArgs e) {

            if (IsValue(e.PropertyName)) {
                OnPropertyChanged(e.PropertyName, true);
            }
            else {
                // A domain-side lock sets Locked here and copies the current status to an unlocked
                // referenced object.
                if (e.PropertyName == "IsLocked") {
                    if(IsLocked) {
                        CurrentStatus = ObjectStatus.Locked;
                    }
                    if (_refObject != null && !_refObject.IsLocked) {
                        _refObject.CurrentStatus = CurrentStatus;
                    }
                }
            }
        }
        public virtual void Handle(UserSettingsChangedEvent e) {

        }
    }
}
