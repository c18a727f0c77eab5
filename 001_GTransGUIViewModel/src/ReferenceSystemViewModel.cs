/*
 * Wraps a ReferenceSystem domain object: its epoch, its static flag and an ellipsoid chosen
 * through a command. The chosen EllipsoidViewModel becomes both the child and the referenced
 * object, so its validity and status flow through the base class rules. The name is unique among
 * the service's items and is checked by the indexer.
 */
namespace GTransGUI.ViewModel {
    using GTransCLR;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Input;

    public class ReferenceSystemViewModel : GTransObjectViewModel {
        #region Constructor
        /// <summary>
        /// Holds the same ReferenceSystem passed to the base, typed so that members can reach it
        /// without a cast.
        /// </summary>
        private ReferenceSystem _referenceSystem;

        public ReferenceSystemViewModel(GTransViewModelService viewModelService, ReferenceSystem referenceSystem)
            : base(viewModelService, (GTransObject)referenceSystem){
            _referenceSystem = referenceSystem;
            _referenceSystem.PropertyChanged += DomainModelPropertyChanged;
            // The child ellipsoid view model is created only when the reference system already has
            // an ellipsoid. Otherwise EllipsoidName shows the NotSet resource.
            if(_referenceSystem.Ellipsoid != null) {
                EllipsoidViewModel = GenerateViewModels.CreateEllipsoidViewModel(ViewModelService, _referenceSystem.Ellipsoid);
            }
        }

        #endregion
        #region Properties
        public ReferenceSystem ReferenceSystem {
            get {
                return _referenceSystem;
            }
        }

        public string ClassName {
            get {
                return "ReferenceSystem";
            }
        }

        public override string DisplayName {
            get {
                return Properties.ResourceKeys.ReferenceSystem;
            }
        }

        #endregion

        #region Commands
        private RelayCommand _selectEllipsoidCommand;
        public ICommand SelectEllipsoidCommand {
            get {
                return _selectEllipsoidCommand ?? (_selectEllipsoidCommand = new RelayCommand(
                  param => {
                      SelectEllipsoid();
                  },
                  param => {
                      return true;
                  }));
            }
        }
        /// <summary>
        /// A null result means the selection was cancelled, and the current ellipsoid is kept.
        /// </summary>
        private void SelectEllipsoid() {
            EllipsoidViewModel ellipsoidViewModel = UserSelect.SelectEllipsoid(ViewModelService, true);
            if (ellipsoidViewModel is not null) {
                EllipsoidViewModel = ellipsoidViewModel;
                Ellipsoid = EllipsoidViewModel.Ellipsoid;
            }
        }
        #endregion
        #region EllipsoidViewModelInterface

        public string EllipsoidName {
            get {
                if (!HasEllipsoidViewModel) {
                    return Properties.ResourceKeys.NotSet;
                }
                return Ellipsoid.Name;
            }
        }

        public bool HasEllipsoidViewModel { get; set; }
        /// <summary>
        /// Writes straight to the domain object with no notification. The EllipsoidViewModel setter
        /// notifies instead.
        /// </summary>
        public Ellipsoid Ellipsoid {
            get {
                return _referenceSystem.Ellipsoid;
            }
            set {
                _referenceSystem.Ellipsoid = value;
            }

        }
        private EllipsoidViewModel _ellipsoidViewModel;
        public EllipsoidViewModel EllipsoidViewModel {
            get {
                return _ellipsoidViewModel;
            }

            // Sets Parent so the child's edits bubble up, and sets _refObject so IsValid and
            // PropagateStatus include the ellipsoid. Passing null clears the model's ellipsoid and
            // sets HasEllipsoidViewModel to false.
            set {
                if (_ellipsoidViewModel != value) {
                    _ellipsoidViewModel = value;
                    if (_ellipsoidViewModel != null) {
                        _ellipsoidViewModel.Parent = this;
                    }
                    _refObject = _ellipsoidViewModel;
                    Ellipsoid = _ellipsoidViewModel?.Ellipsoid;
                    HasEllipsoidViewModel = value != null;
                    // These notifications pass isValue false, so they re-evaluate Broken against
                    // Modified without a parent refresh.
                    OnPropertyChanged("EllipsoidViewModel", false);
                    OnPropertyChanged("HasEllipsoidViewModel", false);
                    OnPropertyChanged("EllipsoidName", false);
                }
            }
        }
        #endregion
        #region ViewModelInterface
        public double Epoch {
            get {
                return _referenceSystem.Epoch;
            }
            set {
                // The comparison is exact double equality, so any different value, however small
                // the difference, is written and marks the object Modified.
                if (Epoch != value) {
                    _referenceSystem.Epoch = value;
                    OnPropertyChanged("Epoch", true);
                }
            }
        }
        public bool StaticReferenceSystem {
            get {
                return _referenceSystem.StaticReferenceSystem;
            }
            set {
                // The write and the notification happen only on a real change.
                if (StaticReferenceSystem != value) {
                    _referenceSystem.StaticReferenceSystem = value;

                    OnPropertyChanged("StaticReferenceSystem", true);
                }
            }
        }
        /// <summary>
        /// The base makes the object read-only unless the service is in unique edit mode, and
        /// PropagateStatus skips it while it is DatabaseLocked.
        /// </summary>
        public override bool HasUniqueName {
            get {
                return true;
            }
        }
        public override string this[string propertyName] {
            get {
                System.Text.StringBuilder s = new System.Text.StringBuilder();
                // A null or empty propertyName runs the name checks too. The empty-name check and
                // the duplicate check both append CreateEnterName, so a name that is both empty
                // and shared can produce that line twice.
                if (string.IsNullOrEmpty(propertyName) || propertyName == "Name") {
                    if (string.IsNullOrEmpty(Name)) {
                        s.Append(Properties.Resource.CreateEnterName + "\n");
                    }
                    // If another item has this name, throw error
                    if (ViewModelService.Items != null) {
                        // The match counts as a conflict unless EditItem exists and has the same
                        // name. For example, with "A" in Items, EditItem null gives the error and
                        // an EditItem named "A" does not.
                        GTransObjectViewModel sameNameDiffOb = ViewModelService.Items.FirstOrDefault(s => s.Name == Name);
                        if (sameNameDiffOb != null) {
                            if (ViewModelService.EditItem == null || sameNameDiffOb.Name != ViewModelService.EditItem.Name) {
                                s.Append(Properties.Resource.CreateEnterName + "\n");
                            }
                        }
                    }
                }
                // Removes the trailing newline. The result is null when no check failed.
                if (s.Length > 0) {
                    return s.Remove(s.Length - 1, 1).ToString();
                }
                else {
                    return null;
                }
            }
        }
        #endregion
    }
}
