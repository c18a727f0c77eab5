/*
 * Wraps a GeoidModel domain object for binding: grid bounds, spacing, dimensions, grid values,
 * interpolation method and coordinate type, plus an ellipsoid picked through a command. The chosen
 * EllipsoidViewModel becomes this object's child and its referenced object, so the base class
 * folds the ellipsoid's validity into IsValid and passes status changes on to it. Display enums
 * mirror the value enums by number and carry localized descriptions for the UI. Changing the
 * coordinate type through CoordinateTypeDisplay also rewrites the grid label strings. The indexer
 * reports an empty or duplicate name and a missing ellipsoid.
 */
using GTransCLR;
using System.ComponentModel;
using System.Windows.Input;
using System.Linq;

namespace GTransGUI.ViewModel {
    using BindingEnums;
    using Properties;

    public class GeoidModelViewModel : CoordinateOperatorViewModel {
        #region Fields
        private GeoidModel _geoidModel;
        private EllipsoidViewModel _ellipsoidViewModel;
        private RelayCommand _selectEllipsoidCommand;
        private bool _selectedEllipsoidValidate;
        private bool _uniqueNameValidate;
        private string _gridType;
        private string _gridTypeUnit;

        /// <summary>
        /// The numeric values match InterpolationMethodDisplayEnum exactly, because the two are
        /// converted into each other by plain casts.
        /// </summary>
        public enum InterpolationMethodEnum {
            Bilinear = 0,
            BicubicSpline = 1
        };
        /// <summary>
        /// There is no zero member. SetGridType treats every value except
        /// LatitudeLongitudeCoordinate (2) as plane coordinates.
        /// </summary>
        public enum CoordinateTypeEnum {
            LatitudeLongitudeCoordinate = 2,
            PlaneCoordinate = 1
        };

        /// <summary>
        /// The type converter reads each member's LocalizedDescription so the UI shows resource
        /// text instead of the member name.
        /// </summary>
        [TypeConverter(typeof(EnumDescriptionTypeConverter))]
        public enum InterpolationMethodDisplayEnum {
            [LocalizedDescription("Bilinear", typeof(ResourceKeys))]
            Bilinear = 0,
            [LocalizedDescription("BicubicSpline", typeof(ResourceKeys))]
            BicubicSpline = 1
        };

        /// <summary>
        /// Members must keep the same numbers as CoordinateTypeEnum (2 and 1), because the two are
        /// converted into each other by casts.
        /// </summary>
        [TypeConverter(typeof(EnumDescriptionTypeConverter))]
        public enum CoordinateTypeDisplayEnum {
           [LocalizedDescription("LatitudeLongitudeCoordinate", typeof(ResourceKeys))]
            LatitudeLongitudeCoordinate = 2,
            [LocalizedDescription("PlaneCoordinate", typeof(ResourceKeys))]
            PlaneCoordinate = 1
        };

        #endregion

        #region Constructor        
        /// <summary>
        /// The domain object is passed to the base as a CoordinateOperator, and the GeoidModel
        /// property reads it back with an as-cast.
        /// </summary>
        public GeoidModelViewModel(GTransViewModelService viewModelService, GeoidModel geoidModel)
            : base(viewModelService, (CoordinateOperator)geoidModel) {
            // With no ellipsoid on the model, no child view model is made, so
            // HasEllipsoidViewModel stays false and the indexer reports the ellipsoid error.
            if (GeoidModel != null && GeoidModel.Ellipsoid != null) {
                EllipsoidViewModel = GenerateViewModels.CreateEllipsoidViewModel(ViewModelService, geoidModel.Ellipsoid);
            }

            // Runs after the base and ellipsoid setup, because SetGridType reads CoordinateType
            // from the stored model.
            Initialize();
        }
        #endregion
        #region Properties
        /// <summary>
        /// Returns null when the stored object is not a GeoidModel.
        /// </summary>
        public GeoidModel GeoidModel {
            get {
                return GTransObject as GeoidModel;
            }

            // Moves the DomainModelPropertyChanged subscription from the old object to the new
            // one, so only the current model's events reach this view model.
            set {
                if (GeoidModel != value) {
                    if (GeoidModel != null) {
                        GeoidModel.PropertyChanged -= DomainModelPropertyChanged;
                    }
                    GTransObject = value;
                    // With isValue true, the base marks the status Modified or Broken (unless
                    // locked) and asks the parent chain to refresh.
                    OnPropertyChanged("GeoidModel", true);
                    if (GeoidModel != null) {
                        GeoidModel.PropertyChanged += DomainModelPropertyChanged;
                    }

                }
            }
        }
        public override string ClassName {
            get {
                return "GeoidModel";
            }
        }
        /// <summary>
        /// Writes straight to the domain model and raises no notification. The EllipsoidViewModel
        /// setter raises the notifications that go with it.
        /// </summary>
        public GTransCLR.Ellipsoid Ellipsoid {
            get {
                return GeoidModel.Ellipsoid;
            }
            set {
                GeoidModel.Ellipsoid = value;

            }
        }

        public EllipsoidViewModel EllipsoidViewModel {
            get {
                return _ellipsoidViewModel;
            }

            // Setting Parent lets the child's value edits bubble up through the base status
            // update. Setting _refObject makes IsValid and PropagateStatus include the ellipsoid.
            // Assigning null clears both the reference and the model's Ellipsoid.
            set {
                if (_ellipsoidViewModel != value) {
                    _ellipsoidViewModel = value;
                    if (_ellipsoidViewModel != null) {
                        _ellipsoidViewModel.Parent = this;
                    }
                    _refObject = _ellipsoidViewModel;
                    Ellipsoid = _ellipsoidViewModel?.Ellipsoid;
                    HasEllipsoidViewModel = value != null;
                    // These notifications pass isValue false, so the base only re-checks Broken
                    // against Modified and does not trigger a parent refresh.
                    OnPropertyChanged("EllipsoidViewModel", false);
                    OnPropertyChanged("HasEllipsoidViewModel", false);
                    OnPropertyChanged("EllipsoidName", false);
                }
            }
        }

        /// <summary>
        /// The indexer validates under this property's name, so a view bound to it shows the
        /// missing-ellipsoid error.
        /// </summary>
        public string EllipsoidName {
            get {
                if (!HasEllipsoidViewModel) {
                    return Properties.Resource.NotSelected;
                }
                return Ellipsoid.Name;
            }
        }
        /// <summary>
        /// Plain flag, kept in step with the EllipsoidViewModel setter only.
        /// </summary>
        public bool HasEllipsoidViewModel { get; set; }
        public ICommand SelectEllipsoidCommand {
            get {
                // Created lazily on first access and reused afterwards. Its can-execute test
                // always returns true.
                return _selectEllipsoidCommand ?? (_selectEllipsoidCommand = new RelayCommand(
                  param => {
                      SelectEllipsoid();
                  },
                  param => {
                      return true;
                  }));
            }
        }
        private void SelectEllipsoid() {
            // A cancelled selection returns null, and the current ellipsoid is then kept.
            // ReferenceSystemViewModel keeps the old one in that case too.
            var selected = UserSelect.SelectEllipsoid(ViewModelService, true);
            if(selected != null) {
                EllipsoidViewModel = selected;
                Ellipsoid = EllipsoidViewModel.Ellipsoid;
            }
        }
        /// <summary>
        /// Like the other grid setters, this one notifies with no equality check, so assigning an
        /// unchanged value still marks the object Modified unless it is locked.
        /// </summary>
        public Vector2<double> Minimum {
            get {
                return GeoidModel.Minimum;
            }
            set {
                GeoidModel.Minimum = value;
                OnPropertyChanged("Minimum", true);
            }
        }
        public Vector2<double> Maximum {
            get {
                return GeoidModel.Maximum;
            }
            set {
                GeoidModel.Maximum = value;
                OnPropertyChanged("Maximum", true);
            }
        }
        public Vector2<double> Delta {
            get {
                return GeoidModel.Delta;
            }
            set {
                GeoidModel.Delta = value;
                OnPropertyChanged("Delta", true);
            }
        }
        public Vector2<int> Dimension {
            get {
                return GeoidModel.Dimension;
            }
            set {
                GeoidModel.Dimension = value;
                OnPropertyChanged("Dimension", true);
            }
        }
        /// <summary>
        /// The value is cast through its number to and from the domain enum.
        /// </summary>
        public InterpolationMethodEnum InterpolationMethod {
            get {
                return (InterpolationMethodEnum)GeoidModel.InterpolationMethod;
            }
            set {
                GeoidModel.InterpolationMethod = (GeoidModel.InterpolationMethodEnum)value;
                OnPropertyChanged("InterpolationMethod", true);
            }
        }
        public CoordinateTypeEnum CoordinateType {
            get {
                return (CoordinateTypeEnum)GeoidModel.CoordinateType;
            }
            set {
                GeoidModel.CoordinateType = (GeoidModel.CoordinateTypeEnum)value;
                OnPropertyChanged("CoordinateType", true);
            }
        }
        /// <summary>
        /// Changing array elements in place does not go through this setter, so it raises no
        /// notification.
        /// </summary>
        public double[] GridData {
            get {
                return GeoidModel.GridData;
            }
            set {
                GeoidModel.GridData = value;
                OnPropertyChanged("GridData", true);
            }
        }
        #endregion

        #region ViewModelInterface 
        /// <summary>
        /// Returning true makes the base IsReadOnly lock editing unless the service is in unique
        /// edit mode. It also makes PropagateStatus leave a DatabaseLocked object alone.
        /// </summary>
        public override bool HasUniqueName {
            get {
                return true;
            }
        }
        #endregion

        #region Methods
        private void Initialize() {
            SetGridType();
        }
        public override string DisplayName {
            get {
                return Properties.ResourceKeys.GeoidModel;
            }
        }
        /// <summary>
        /// Label text derived from the coordinate type by SetGridType. It is not stored in the
        /// domain model.
        /// </summary>
        public string GridType {
            get {
                return _gridType;
            }
            set {
                if (_gridType != value) {
                    _gridType = value;
                    OnPropertyChanged("GridType", true);
                }
            }
        }
        public string GridTypeUnit {
            get {
                return _gridTypeUnit;
            }
            set {
                if (_gridTypeUnit != value) {
                    _gridTypeUnit = value;
                    OnPropertyChanged("GridTypeUnit", true);
                }
            }
        }
        /// <summary>
        /// For example, CoordinateType 2 gives "Lat, Long" and "Lat, Long (deg, deg)". Type 1, or
        /// any other value, gives "N, E" and "N, E (m, m)".
        /// </summary>
        private void SetGridType() {
            if (CoordinateType == CoordinateTypeEnum.LatitudeLongitudeCoordinate) {
                GridType = "Lat, Long";
                GridTypeUnit = "Lat, Long (deg, deg)";
            }
            else {
                GridType = "N, E";
                GridTypeUnit = "N, E (m, m)";
            }
        }
        public InterpolationMethodDisplayEnum InterpolationMethodDisplay {
            get {
                return (InterpolationMethodDisplayEnum)InterpolationMethod;
            }
            // Skips the write when the value is unchanged. Otherwise it raises notifications for
            // both InterpolationMethod and this display property, so bindings to either one
            // refresh.
            set {
                if (InterpolationMethod != (InterpolationMethodEnum)value) {
                    InterpolationMethod = (InterpolationMethodEnum)value;
                    OnPropertyChanged("InterpolationMethodDisplay", true);
                }
            }
        }
        public CoordinateTypeDisplayEnum CoordinateTypeDisplay {
            get {
                return (CoordinateTypeDisplayEnum)CoordinateType;
            }
            // The grid labels are recomputed only here, so setting CoordinateType directly leaves
            // GridType and GridTypeUnit as they were.
            set {
                if (CoordinateType != (CoordinateTypeEnum)value) {
                    CoordinateType = (CoordinateTypeEnum)value;
                    SetGridType();
                    OnPropertyChanged("CoordinateTypeDisplay", true);
                }
            }
        }
        /// <summary>
        /// A null or empty propertyName runs every check. Each error is appended with a trailing
        /// newline, and the result is null when there is no error.
        /// </summary>
        public override string this[string propertyName] {
            get {
                System.Text.StringBuilder s = new System.Text.StringBuilder();
                if (string.IsNullOrEmpty(propertyName) || propertyName == "Name") {
                    if (string.IsNullOrEmpty(Name)) {
                        s.Append(Properties.Resource.ErrorNonEmptyName + "\n");
                    }
                    // If another item has this name, throw error
                    if (ViewModelService.Items != null) {
                        // The first item with an equal name counts as a conflict unless the edit
                        // item has that same name. For example, with an item "A" in the list, an
                        // object named "A" is flagged when EditItem is null and passes when
                        // EditItem is named "A".
                        GTransObjectViewModel sameNameDiffOb = ViewModelService.Items.FirstOrDefault(s => s.Name == Name);
                        if (sameNameDiffOb != null) {
                            if (ViewModelService.EditItem == null || sameNameDiffOb.Name != ViewModelService.EditItem.Name) {
                                s.Append(Properties.Resource.ErrorUniqueName + "\n");
                            }
                        }

                    }
                }
                if (string.IsNullOrEmpty(propertyName) || propertyName == "EllipsoidName") {
                    if (EllipsoidViewModel == null) {
                        s.Append(Properties.Resource.ErrorEllipsoid + "\n");
                    }
                }
 
 
                // Removes the final newline so that several messages are joined only by the
                // newlines between them.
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
