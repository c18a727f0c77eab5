/*
 * Presents a GTransCLR Gauss projection for editing. Each property reads and writes straight
 * through to the projection held as the base class's GTransObject, and the setters raise change
 * notifications. The constructor wraps the projection's ellipsoid in an EllipsoidViewModel.
 * Initialize then builds a CentralMeridianViewModel, and its string edits are routed back through
 * the CentralMeridian setter into the model. SelectEllipsoidCommand replaces the ellipsoid from a
 * selection dialog, and the string indexer reports validation messages for the ellipsoid, central
 * meridian and scale factor.
 */
using GTransCLR;
using GTransGUI.ViewModel.CommonControls;
using System.Text;
using System.Windows.Input;

namespace GTransGUI.ViewModel
{
    public class GaussProjectionViewModel : CoordinateOperatorViewModel   
	{
        ////////////////////////////////////////////////////////////////
        //////////// Model convenience properties 
        ////////////////////////////////////////////////////////////////

        #region Model Convenience Properties

        ////////////////////////////////////////////////////////////////
        ////  DomainModel 
        ////////////////////////////////////////////////////////////////
        #region DomainModel 
        private GaussProjection _gaussProjection;
        /// <summary>
        /// Typed view of GTransObject, which is null when the held object is not a GaussProjection.
        /// The setter detaches DomainModelPropertyChanged before it replaces GTransObject, because
        /// afterwards this getter reaches only the new projection. It then attaches the handler to
        /// the new one.
        /// </summary>
        public GaussProjection GaussProjection
        {
            get { return GTransObject as GaussProjection; }
            set
            {
                if(GaussProjection != value)
                {
                    if (GaussProjection != null)
                        GaussProjection.PropertyChanged -= DomainModelPropertyChanged;
                    GTransObject = value;
                    OnPropertyChanged(nameof(GaussProjection), true);
                    if (GaussProjection != null)
                        GaussProjection.PropertyChanged += DomainModelPropertyChanged;
                }
            }
        }
        public override string ClassName { get => nameof(GaussProjection); }
        #endregion

        #region Ellipsoid
        /// <summary>
        /// Both accessors dereference GaussProjection, so a projection must be set. The setter
        /// raises no notification.
        /// </summary>
        public Ellipsoid Ellipsoid
        {
            get
            {
                return GaussProjection.Ellipsoid;
            }
            set
            {
                GaussProjection.Ellipsoid = value;
            }
        }
        private EllipsoidViewModel _ellipsoidViewModel;
        /// <summary>
        /// A new value is made this view model's child through Parent, recorded in _refObject, and
        /// its ellipsoid (or null when cleared) is copied into the projection.
        /// HasEllipsoidViewModel is set before the notifications because EllipsoidName reads it.
        /// Neither has a notifying setter, so both are raised here. Assigning the same instance
        /// does nothing.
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
        /// Returns the not-selected resource text while no ellipsoid view model is held, otherwise
        /// the model ellipsoid's Name.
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
        /// Created on first read and cached, so every read returns the same command. Its
        /// can-execute predicate is always true.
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
            // A null result, such as a cancelled dialog, keeps the current choice.
            var selectedEllipsoidViewModel = UserSelect.SelectEllipsoid(ViewModelService, true);
            if (selectedEllipsoidViewModel != null)
                EllipsoidViewModel = selectedEllipsoidViewModel;
            // This also runs when the dialog returned null or the same instance, where the setter
            // changed nothing. The projection's ellipsoid is therefore reassigned from whichever
            // view model is held.
            if(EllipsoidViewModel != null)
                Ellipsoid = EllipsoidViewModel.Ellipsoid;
        }
        #endregion

        #region Central Meridian
        /// <summary>
        /// The setter writes and notifies on every assignment, with no check for an unchanged
        /// value. The three numeric parameters below follow the same pattern.
        /// </summary>
        public string CentralMeridian
        {
            get { return GaussProjection.CentralMeridian; }
            set {
                GaussProjection.CentralMeridian = value;
                OnPropertyChanged(nameof(CentralMeridian), true);
            }
        }
        public double FalseNorthing
        {
            get { return GaussProjection.FalseNorthing; }
            set
            {
                GaussProjection.FalseNorthing = value;
                OnPropertyChanged(nameof(FalseNorthing), true);
            }
        }
        public double FalseEasting
        {
            get { return GaussProjection.FalseEasting; }
            set
            {
                GaussProjection.FalseEasting = value;
                OnPropertyChanged(nameof(FalseEasting), true);
            }
        }

        public double ScaleReductionFactor
        {
            get { return GaussProjection.ScaleReductionFactor; }
            set
            {
                GaussProjection.ScaleReductionFactor = value;
                OnPropertyChanged(nameof(ScaleReductionFactor), true);
            }
        }
        #endregion
        #endregion
        ////////////////////////////////////////////////////////////////
        //////////// Constructor 
        ////////////////////////////////////////////////////////////////
        #region Constructor
        public GaussProjectionViewModel(GTransViewModelService viewModelService, GaussProjection gaussProjection)
            :base(viewModelService, gaussProjection)
		{
			// Going through the EllipsoidViewModel setter sets Parent and _refObject and writes
			// the new view model's ellipsoid back to the model. Without an ellipsoid the view
			// model stays null, so EllipsoidName shows the not-selected text.
			if(GaussProjection != null && GaussProjection.Ellipsoid != null)
				EllipsoidViewModel = GenerateViewModels.CreateEllipsoidViewModel(ViewModelService, gaussProjection.Ellipsoid);
            Initialize();
		}
		#endregion
        ////////////////////////////////////////////////////////////////
        //////////// Private methods
        ////////////////////////////////////////////////////////////////
        #region Methods
        private void Initialize()
        {
            // The editor starts from the model's current string. Its GTransStringChanged events
            // reach the CentralMeridian setter, which stores the value in the model and notifies.
            CentralMeridianVM = new CentralMeridianViewModel(this, this.CentralMeridian);
            CentralMeridianVM.GTransStringChanged += GTransStringChangedDelegate;
        }
        #endregion
        #region ICoordinateOperator property overrides
        public override string DisplayName { get => Properties.ResourceKeys.GaussProjection; }
        #endregion
        #region GaussProjection specific propeties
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
        private void GTransStringChangedDelegate(string newString)
        {
            CentralMeridian = newString;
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
                // A null or empty columnName runs every rule, while any other name runs only the
                // rule keyed by it, and unknown names yield null. The ellipsoid rule is keyed by
                // EllipsoidName, not EllipsoidViewModel.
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
                if (string.IsNullOrEmpty(columnName) || columnName == nameof(ScaleReductionFactor))
                {
                    // Zero and negative factors fail: 0 and -1 add the message, and 1 does not.
                    if (ScaleReductionFactor <= 0)
                        stringBuilder.Append(Properties.Resource.CreateEnterPositiveScaleReductionFactor + "\n");
                }
                // Each message ends in a newline. Dropping the last one turns two failures into
                // "first\nsecond", and no failure gives null rather than an empty string.
                if (stringBuilder.Length > 0)
                    return stringBuilder.Remove(stringBuilder.Length - 1, 1).ToString();
                return null;
            }
        }
        #endregion
    }
}
