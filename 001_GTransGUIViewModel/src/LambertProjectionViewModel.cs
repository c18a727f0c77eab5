/*
 * Presents a GTransCLR Lambert conformal projection for editing. Its properties read and write the
 * projection held as GTransObject and raise notifications. Four angles (central meridian, latitude
 * of origin and two standard parallels) are stored as strings on the model. Initialize gives each
 * angle a child editor and subscribes a handler that copies the editor's new string into the
 * matching property, so edits reach the model. The ellipsoid is held both as an EllipsoidViewModel
 * and on the projection. The indexer validates the ellipsoid and three of the angles, leaving the
 * second standard parallel optional.
 */
using GTransCLR;
using GTransGUI.ViewModel.CommonControls;
using System.Text;
using System.Windows.Input;

namespace GTransGUI.ViewModel
{
    public class LambertProjectionViewModel : CoordinateOperatorViewModel   
	{
        ////////////////////////////////////////////////////////////////
        //////////// Model convenience properties 
        ////////////////////////////////////////////////////////////////

        #region Model Convenience Properties

        ////////////////////////////////////////////////////////////////
        ////  DomainModel 
        ////////////////////////////////////////////////////////////////
        #region DomainModel 
        private LambertProjection _lambertProjection;
        /// <summary>
        /// Reads GTransObject as a LambertProjection, giving null for any other type. The old
        /// projection loses the DomainModelPropertyChanged handler before GTransObject changes,
        /// because after that this getter no longer reaches it. The new projection gets the handler
        /// after the notification.
        /// </summary>
        public LambertProjection LambertProjection
        {
            get { return GTransObject as LambertProjection; }
            set
            {
                if(LambertProjection != value)
                {
                    if (LambertProjection != null)
                        LambertProjection.PropertyChanged -= DomainModelPropertyChanged;
                    GTransObject = value;
                    OnPropertyChanged(nameof(LambertProjection), true);
                    if (LambertProjection != null)
                        LambertProjection.PropertyChanged += DomainModelPropertyChanged;
                }
            }
        }
        public override string ClassName { get => nameof(LambertProjection); }
        #endregion

        #region Ellipsoid
        /// <summary>
        /// Dereferences LambertProjection with no null check, so it needs a projection. Writes are
        /// not notified here.
        /// </summary>
        public Ellipsoid Ellipsoid
        {
            get
            {
                return LambertProjection.Ellipsoid;
            }
            set
            {
                LambertProjection.Ellipsoid = value;
            }
        }
        private EllipsoidViewModel _ellipsoidViewModel;
        /// <summary>
        /// A new value is given this view model as Parent, stored in _refObject, and its ellipsoid
        /// (or null) is pushed into the model. The flag must change before the EllipsoidName
        /// notification, since that getter reads it. EllipsoidName is computed and the flag's
        /// setter is plain, so this setter raises both.
        /// </summary>
        public EllipsoidViewModel EllipsoidViewModel { 
            get => _ellipsoidViewModel;
            set
            {
                if (_ellipsoidViewModel != value)
                {
                    _ellipsoidViewModel = value;
                    if (_ellipsoidViewModel != null)
                        _ellipsoidViewModel.Parent = this;
                    _refObject = _ellipsoidViewModel;
                    Ellipsoid = _ellipsoidViewModel?.Ellipsoid;
                    HasEllipsoidViewModel = value != null;
                    OnPropertyChanged(nameof(EllipsoidViewModel), false);
                    OnPropertyChanged(nameof(HasEllipsoidViewModel), false);
                    OnPropertyChanged(nameof(EllipsoidName), false);
                }
            }
        }
        /// <summary>
        /// Falls back to the not-selected resource text while no ellipsoid view model is held.
        /// Otherwise it reads the model ellipsoid's Name.
        /// </summary>
        public string EllipsoidName
        {
            get
            {
                if (!HasEllipsoidViewModel)
                    return Properties.Resource.NotSelected;
                return Ellipsoid.Name;
            }
        }
        public bool HasEllipsoidViewModel { get; set; }
        private RelayCommand _selectEllipsoidCommand;
        private bool _selectedEllipsoidValidate = false;
        /// <summary>
        /// Built lazily once and reused. Its can-execute predicate returns true.
        /// </summary>
        public ICommand SelectEllipsoidCommand
        {
            get
            {
                return _selectEllipsoidCommand
                   ?? (_selectEllipsoidCommand = new RelayCommand(param => SelectEllipsoid(), param => true));
            }
        }
        private void SelectEllipsoid()
        {
            // If the dialog returns null, the existing selection is kept.
            var selectedEllipsoidViewModel = UserSelect.SelectEllipsoid(ViewModelService, true);
            if (selectedEllipsoidViewModel != null)
                EllipsoidViewModel = selectedEllipsoidViewModel;
            // This is also reached after a null or repeated dialog result, when the setter did
            // nothing, so the model's ellipsoid is reassigned from the held view model.
            if(EllipsoidViewModel != null)
                Ellipsoid = EllipsoidViewModel.Ellipsoid;
        }
        #endregion

        #region Central Meridian
        /// <summary>
        /// This setter and the three that follow write without comparing and raise a notification
        /// each time. They are the targets of the editors' change handlers.
        /// </summary>
        public string CentralMeridian
        {
            get { return LambertProjection.CentralMeridian; }
            set {
                LambertProjection.CentralMeridian = value;
                OnPropertyChanged(nameof(CentralMeridian), true);
            }
        }
        public string Latitude
        {
            get { return LambertProjection.Latitude; }
            set
            {
                LambertProjection.Latitude = value;
                OnPropertyChanged(nameof(Latitude), true);
            }
        }
        public string StandardParallel1
        {
            get { return LambertProjection.StandardParallel1; }
            set
            {
                LambertProjection.StandardParallel1 = value;
                OnPropertyChanged(nameof(StandardParallel1), true);
            }
        }
        public string StandardParallel2
        {
            get { return LambertProjection.StandardParallel2; }
            set
            {
                LambertProjection.StandardParallel2 = value;
                OnPropertyChanged(nameof(StandardParallel2), true);
            }
        }
        #endregion
        #endregion
        ////////////////////////////////////////////////////////////////
        //////////// Constructor 
        ////////////////////////////////////////////////////////////////
        #region Constructor
        public LambertProjectionViewModel(GTransViewModelService viewModelService, LambertProjection lambertProjection)
            :base(viewModelService, lambertProjection)
		{
			// Building the ellipsoid view model through its setter also links it as a child and
			// assigns its ellipsoid to the model. With no ellipsoid, HasEllipsoidViewModel stays
			// false.
			if(LambertProjection != null && LambertProjection.Ellipsoid != null)
				EllipsoidViewModel = GenerateViewModels.CreateEllipsoidViewModel(ViewModelService, lambertProjection.Ellipsoid);
            // Initialize reads the four angle properties from the model, so it needs the
            // projection in place.
            Initialize();
		}
		#endregion
        ////////////////////////////////////////////////////////////////
        //////////// Private methods
        ////////////////////////////////////////////////////////////////
        #region Methods
        private void Initialize()
        {
            // Each editor is seeded with the model's current string. The second parallel's editor
            // is marked Optional, matching the indexer, which never requires StandardParallel2.
            CentralMeridianVM = new CentralMeridianViewModel(this, this.CentralMeridian);
            LatitudeOfOriginVM = new AngleViewModel(this, this.Latitude);
            StandardParallel1VM = new AngleViewModel(this, this.StandardParallel1);
            StandardParallel2VM = new AngleViewModel(this, this.StandardParallel2) { Optional = true };
            // Each subscription routes one editor to one model property, so each edit lands in its
            // own angle field.
            CentralMeridianVM.GTransStringChanged += GTransStringChangedDelegate;
            LatitudeOfOriginVM.GTransStringChanged += LatitudeOfOriginStringChangedDelegate;
            StandardParallel1VM.GTransStringChanged += StandardParallel1StringChangedDelegate;
            StandardParallel2VM.GTransStringChanged += StandardParallel2StringChangedDelegate;
        }
        #endregion
        #region ICoordinateOperator property overrides
        public override string DisplayName { get => Properties.ResourceKeys.LambertConformal; }
        #endregion
        #region LambertProjection specific propeties
        private CentralMeridianViewModel _centralMeridianViewModel;
        public CentralMeridianViewModel CentralMeridianVM
        {
            get => _centralMeridianViewModel;
            set
            {
                if (_centralMeridianViewModel != value)
                {
                    _centralMeridianViewModel = value;
                    OnPropertyChanged(nameof(CentralMeridianVM), false);
                }
            }
        }
        private AngleViewModel _latitudeOfOriginViewModel;
        /// <summary>
        /// Replacing an editor through these setters notifies the view but does not subscribe the
        /// new instance. Only the editors made in Initialize forward their edits.
        /// </summary>
        public AngleViewModel LatitudeOfOriginVM
        {
            get => _latitudeOfOriginViewModel;
            set
            {
                if (_latitudeOfOriginViewModel != value)
                {
                    _latitudeOfOriginViewModel = value;
                    OnPropertyChanged(nameof(LatitudeOfOriginVM), false);
                }
            }
        }
        private AngleViewModel _standardParallel1ViewModel;
        public AngleViewModel StandardParallel1VM
        {
            get => _standardParallel1ViewModel;
            set
            {
                if (_standardParallel1ViewModel != value)
                {
                    _standardParallel1ViewModel = value;
                    OnPropertyChanged(nameof(StandardParallel1VM), false);
                }
            }
        }
        private AngleViewModel _standardParallel2ViewModel;
        public AngleViewModel StandardParallel2VM
        {
            get => _standardParallel2ViewModel;
            set
            {
                if (_standardParallel2ViewModel != value)
                {
                    _standardParallel2ViewModel = value;
                    OnPropertyChanged(nameof(StandardParallel2VM), false);
                }
            }
        }
        private bool _hasSecondStandardParallel;
        private void GTransStringChangedDelegate(string newString)
        {
            CentralMeridian = newString;
        }
        private void LatitudeOfOriginStringChangedDelegate(string newString)
        {
            Latitude = newString;
        }
        private void StandardParallel1StringChangedDelegate(string newString)
        {
            StandardParallel1 = newString;
        }
        private void StandardParallel2StringChangedDelegate(string newString)
        {
            StandardParallel2 = newString;
        }

        /// <summary>
        /// An editable view model always shows the second parallel. A read-only one shows it only
        /// when the model holds a value. For example, IsReadOnly true with StandardParallel2 null
        /// gives false.
        /// </summary>
        public bool ShowSecondStandardParallel
        {
            get { return !IsReadOnly || !string.IsNullOrEmpty(StandardParallel2); }
        }
        #endregion
        ////////////////////////////////////////////////////////////////
        //////////// IDataErrorInfo 
        ////////////////////////////////////////////////////////////////
        #region IDataErrorInfo
        public override string this[string columnName]
        {
            get
            {
                // A null or empty columnName checks all four rules, and a specific name checks
                // only its own. Each missing string adds a message with a trailing newline.
                var stringBuilder = new StringBuilder();
                if (string.IsNullOrEmpty(columnName) || columnName == nameof(EllipsoidName))
                {
                    if (EllipsoidViewModel == null)
                        stringBuilder.Append(Properties.Resource.SelectEllipsoid + "\n");
                }
                if (string.IsNullOrEmpty(columnName) || columnName == nameof(CentralMeridian))
                {
                    if (string.IsNullOrEmpty(CentralMeridian))
                        stringBuilder.Append(Properties.Resource.CreateEnterCentralMeridian + "\n");
                }
                if (string.IsNullOrEmpty(columnName) || columnName == nameof(Latitude))
                {
                    if (string.IsNullOrEmpty(Latitude))
                        stringBuilder.Append(Properties.Resource.CreateEnterLatitude + "\n");
                }
                if (string.IsNullOrEmpty(columnName) || columnName == nameof(StandardParallel1))
                {
                    if (string.IsNullOrEmpty(StandardParallel1))
                        stringBuilder.Append(Properties.Resource.CreateEnterStandardParallel1st + "\n");
                }
                // Trimming the last newline leaves the messages separated by single newlines. With
                // no message, null signals no error.
                if (stringBuilder.Length > 0)
                    return stringBuilder.Remove(stringBuilder.Length - 1, 1).ToString();
                return null;
            }
        }
        #endregion
    }
}
