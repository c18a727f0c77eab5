/*
 * Exposes a ProjCoordinateOperator's PROJ definition string and epoch flags for editing. It also
 * builds child view models for its from and to coordinate states. Both children get this object as
 * Parent, so their value edits bubble up to this object's status and refresh chain. The indexer
 * reports an empty ProjString.
 */
namespace GTransGUI.ViewModel {
    using GTransCLR;
    using System;
    using System.ComponentModel;

    public class ProjCoordinateOperatorViewModel : CoordinateOperatorViewModel {
        #region Constructor
        private CoordinateStateViewModel _fromCoordinateStateViewModel;
        private CoordinateStateViewModel _toCoordinateStateViewModel;

        public ProjCoordinateOperatorViewModel(GTransViewModelService viewModelService, ProjCoordinateOperator projCoordinateOperator)
            : base(viewModelService, projCoordinateOperator) {

            // The children are built from the states held by the domain operator given to the
            // constructor.
            _fromCoordinateStateViewModel = new CoordinateStateViewModel(viewModelService, projCoordinateOperator.FromCoordinateState) { Parent = this };

            _fromCoordinateStateViewModel.Parent = this;

            _toCoordinateStateViewModel = new CoordinateStateViewModel(viewModelService, projCoordinateOperator.ToCoordinateState) { Parent = this };
        }
        #endregion
        #region Properties
        public override string ClassName {
            get {
                return "ProjCoordinateOperator";
            }
        }
        public override string DisplayName {
            get {
                return Properties.ResourceKeys.ProjCoordinateOperator;
            }
        }
        /// <summary>
        /// Returns null when the stored object is not a ProjCoordinateOperator.
        /// </summary>
        public ProjCoordinateOperator ProjCoordinateOperator {
            get {
                return GTransObject as ProjCoordinateOperator;
            }
        }
        public string ProjString {
            get {
                return ProjCoordinateOperator.ProjString;
            }
            set {
                // The equality check keeps a repeated value from marking the object Modified.
                if (ProjString != value) {
                    ProjCoordinateOperator.ProjString = value;
                    OnPropertyChanged("ProjString", true);
                }
            }
        }
        /// <summary>
        /// Reads and writes straight through to the domain operator and notifies only on a real
        /// change.
        /// </summary>
        public bool UseFromEpoch {
            get {
                return ProjCoordinateOperator.UseFromEpoch;
            }
            set {
                if (UseFromEpoch != value) {
                    ProjCoordinateOperator.UseFromEpoch = value;
                    OnPropertyChanged("UseFromEpoch", true);
                }
            }
        }
        public bool UseToEpoch {
            get {
                return ProjCoordinateOperator.UseToEpoch;
            }
            set {
                if (UseToEpoch != value) {
                    ProjCoordinateOperator.UseToEpoch = value;
                    OnPropertyChanged("UseToEpoch", true);
                }
            }
        }
        #endregion


        #region ViewModelInterface
        /// <summary>
        /// Defers entirely to the base rules: service mode, lock status, unique-name edit mode and
        /// the coordinate-conversion checks.
        /// </summary>
        public override bool IsReadOnly {
            get {
                return base.IsReadOnly;
            }
        }
        public CoordinateStateViewModel FromCoordinateStateViewModel {
            get {
                return _fromCoordinateStateViewModel;
            }

            // Replacing the child notifies with isValue true, so the swap itself marks this object
            // Modified or Broken.
            set {
                if (_fromCoordinateStateViewModel != value) {
                    _fromCoordinateStateViewModel = value;
                    OnPropertyChanged("FromCoordinateStateViewModel", true);
                }
            }
        }
        public CoordinateStateViewModel ToCoordinateStateViewModel {
            get {
                return _toCoordinateStateViewModel;
            }

            set {
                if (_toCoordinateStateViewModel != value) {
                    _toCoordinateStateViewModel = value;
                    OnPropertyChanged("ToCoordinateStateViewModel", true);
                }
            }
        }

        private void DomainModelPropertyChanged(object sender, PropertyChangedEventArgs e) {
            OnPropertyChanged(e.PropertyName, true);
        }

        /// <summary>
        /// Only ProjString is checked. For example, an empty string under the key "ProjString" or
        /// under an empty key returns the CreateEnterNonEmptyProjString text, and a non-empty
        /// string returns null.
        /// </summary>
        public override string this[string propertyName] {
            get {
                System.Text.StringBuilder s = new System.Text.StringBuilder();
                if (String.IsNullOrEmpty(propertyName) || propertyName == "ProjString") {
                    if (string.IsNullOrEmpty(ProjString)) {
                        s.Append(Properties.Resource.CreateEnterNonEmptyProjString + "\n");
                    }
                }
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
