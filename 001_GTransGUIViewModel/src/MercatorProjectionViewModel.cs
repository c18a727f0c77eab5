/*
 * Presents a GTransCLR Mercator projection for editing, passing each property through to the
 * projection held as GTransObject and raising notifications. Besides the ellipsoid and central
 * meridian, the projection takes a second parameter that is either a scale reduction factor or a
 * standard parallel. Initialize infers SecondParameter from whether a factor is stored. Later
 * changes of SecondParameter reset one value to a default and clear the other. Angle edits arrive
 * from child editors through change handlers, and the indexer validates only the parameter that
 * the current mode uses.
 */
using GTransCLR;
using GTransGUI.ViewModel.CommonControls;
using System.ComponentModel;
using System.Text;
using System.Windows.Input;

namespace GTransGUI.ViewModel
{
    public class MercatorProjectionViewModel : CoordinateOperatorViewModel   
	{
        ////////////////////////////////////////////////////////////////
        //////////// Model convenience properties 
        ////////////////////////////////////////////////////////////////

        #region Model Convenience Properties

        ////////////////////////////////////////////////////////////////
        ////  DomainModel 
        ////////////////////////////////////////////////////////////////
        #region DomainModel 
        private MercatorProjection _mercatorProjection;
        /// <summary>
        /// Reads GTransObject as a MercatorProjection, or null. The PropertyChanged handler moves
        /// from the old projection to the new one around the GTransObject assignment. Unsubscribing
        /// must come first, because the getter changes with that assignment.
        /// </summary>
        public MercatorProjection MercatorProjection
        {
            get { return GTransObject as MercatorProjection; }
            set
            {
                if(MercatorProjection != value)
                {
                    if (MercatorProjection != null)
                        MercatorProjection.PropertyChanged -= DomainModelPropertyChanged;
                    GTransObject = value;
                    OnPropertyChanged(nameof(MercatorProjection), true);
                    if (MercatorProjection != null)
                        MercatorProjection.PropertyChanged += DomainModelPropertyChanged;
                }
            }
        }
        public override string ClassName { get => nameof(MercatorProjection); }
        #endregion

        #region Ellipsoid
        /// <summary>
        /// Requires a projection, since both accessors dereference it. No notification is raised.
        /// </summary>
        public Ellipsoid Ellipsoid
        {
            get
            {
                return MercatorProjection.Ellipsoid;
            }
            set
            {
                MercatorProjection.Ellipsoid = value;
            }
        }
        private EllipsoidViewModel _ellipsoidViewModel;
        /// <summary>
        /// Links the new view model as a child (Parent, _refObject) and copies its ellipsoid, or
        /// null, into the projection. It updates HasEllipsoidViewModel before notifying, so
        /// EllipsoidName, which reads the flag, is current when its notification is raised.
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
        /// Shows the not-selected resource text until an ellipsoid view model is held.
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
            // A null result from the dialog keeps the current selection.
            var selectedEllipsoidViewModel = UserSelect.SelectEllipsoid(ViewModelService, true);
            if (selectedEllipsoidViewModel != null)
                EllipsoidViewModel = selectedEllipsoidViewModel;
            // This runs whatever the dialog returned, so after a null or unchanged result the
            // projection still gets the held view model's ellipsoid.
            if(EllipsoidViewModel != null)
                Ellipsoid = EllipsoidViewModel.Ellipsoid;
        }
        #endregion

        #region Central Meridian
        public string CentralMeridian
        {
            get { return MercatorProjection.CentralMeridian; }
            set {
                MercatorProjection.CentralMeridian = value;
                OnPropertyChanged(nameof(CentralMeridian), true);
            }
        }
        /// <summary>
        /// Entering factor mode through SecondParameter sets this to null.
        /// </summary>
        public string StandardParallel
        {
            get { return MercatorProjection.StandardParallel; }
            set
            {
                MercatorProjection.StandardParallel = value;
                OnPropertyChanged(nameof(StandardParallel), true);
            }
        }

        /// <summary>
        /// Nullable: Initialize reads HasValue to pick the mode, and entering parallel mode sets it
        /// to null. The setter writes and notifies without comparing.
        /// </summary>
        public double? ScaleReductionFactor
        {
            get { return MercatorProjection.ScaleReductionFactor; }
            set
            {
                MercatorProjection.ScaleReductionFactor = value;
                OnPropertyChanged(nameof(ScaleReductionFactor), true);
            }
        }
        #endregion
        #endregion
        ////////////////////////////////////////////////////////////////
        //////////// Constructor 
        ////////////////////////////////////////////////////////////////
        #region Constructor
        public MercatorProjectionViewModel(GTransViewModelService viewModelService, MercatorProjection mercatorProjection)
            :base(viewModelService, mercatorProjection)
		{
			// Using the EllipsoidViewModel setter links the child and writes its ellipsoid back to
			// the model. Without an ellipsoid, EllipsoidName reports not selected.
			if(MercatorProjection != null && MercatorProjection.Ellipsoid != null)
                EllipsoidViewModel = GenerateViewModels.CreateEllipsoidViewModel(ViewModelService, mercatorProjection.Ellipsoid);
            Initialize();
		}
		#endregion
        ////////////////////////////////////////////////////////////////
        //////////// Private methods
        ////////////////////////////////////////////////////////////////
        #region Methods
        private void Initialize()
        {
            CentralMeridianVM = new CentralMeridianViewModel(this, this.CentralMeridian);
            CentralMeridianVM.GTransStringChanged += GTransStringChangedDelegate;
            // This must exist before the mode is chosen and before any user change of
            // SecondParameter, because the parallel branch of that setter writes through
            // StandardParallelVM.
            StandardParallelVM = new AngleViewModel(this, this.StandardParallel);
            // The mode is inferred from the stored factor. The setter sees no change for a factor
            // (the field's default), and the parallel mode is set on the field, so neither the
            // stored factor nor the stored parallel is replaced by the setter's defaults.
            if (ScaleReductionFactor.HasValue)
                SecondParameter = SecondParameterEnum.ScaleReductionFactor;
            else
                _secondParameter = SecondParameterEnum.StandardParallel;
            // Subscribed after the mode has been set, so parallel edits from then on flow into
            // StandardParallel.
            StandardParallelVM.GTransStringChanged += StandardParallelStringChangedDelegate;
        }
        #endregion
        private void StandardParallelStringChangedDelegate(string newString)
        {
            StandardParallel = newString;
        }
        #region ICoordinateOperator property overrides
        public override string DisplayName { get => Properties.ResourceKeys.MercatorProjection; }
        #endregion
        #region MercatorProjection specific propeties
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
        private AngleViewModel _standardParallelViewModel;
        public AngleViewModel StandardParallelVM
        {
            get => _standardParallelViewModel;
            set
            {
                if (_standardParallelViewModel != value)
                {
                    _standardParallelViewModel = value;
                    OnPropertyChanged(nameof(StandardParallelVM), false);
                }
            }
        }
        /// <summary>
        /// Backing field. Its default value is ScaleReductionFactor, the enum's first member.
        /// </summary>
        private SecondParameterEnum _secondParameter;
        /// <summary>
        /// The two modes of the second parameter. Each member carries a resource key for its
        /// description, and the enum is given a converter type for those descriptions.
        /// </summary>
        [TypeConverter(typeof(BindingEnums.EnumDescriptionTypeConverter))]
        public enum SecondParameterEnum
        {
            [BindingEnums.LocalizedDescription(nameof(Properties.ResourceKeys.ScaleReductionFactor), typeof(Properties.ResourceKeys))]
            ScaleReductionFactor,
            [BindingEnums.LocalizedDescription(nameof(Properties.ResourceKeys.StandardParallel), typeof(Properties.ResourceKeys))]
            StandardParallel,
        }
        public SecondParameterEnum SecondParameter
        {
            get { return _secondParameter; }
            // Switching mode resets both values. Entering factor mode sets the factor to 1 and
            // clears the parallel. Entering parallel mode sets the editor's angle to 0 in degrees
            // rather than writing StandardParallel directly, then clears the factor.
            // ShowStandardParallel is computed from this mode, so it is notified here too.
            set
            {
                if (_secondParameter != value)
                {
                    _secondParameter = value;
                    if (_secondParameter == SecondParameterEnum.ScaleReductionFactor)
                    {
                        ScaleReductionFactor = 1;
                        StandardParallel = null;
                    }
                    else
                    {
                        StandardParallelVM.AngleString = "0";
                        StandardParallelVM.AngleType = AngleViewModel.AngleTypeEnum.Deg;
                        ScaleReductionFactor = null;
                    }
                    OnPropertyChanged(nameof(SecondParameter), true);
                    OnPropertyChanged(nameof(ShowStandardParallel), false);
                }
            }
        }
        private void GTransStringChangedDelegate(string newString)
        {
            CentralMeridian = newString;
        }
        /// <summary>
        /// True only in standard-parallel mode. The indexer uses it to decide which parameter rule
        /// applies.
        /// </summary>
        public bool ShowStandardParallel {
            get {
                return SecondParameter == SecondParameterEnum.StandardParallel;
            }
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
                var stringBuilder = new StringBuilder();
                // A null or empty columnName runs every rule, and a named column runs only its
                // own. The parallel rule applies only in parallel mode and the factor rules only
                // in factor mode, so the unused parameter may be null.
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
                if (string.IsNullOrEmpty(columnName) || columnName == nameof(StandardParallel))
                {
                    if (ShowStandardParallel && string.IsNullOrEmpty(StandardParallel))
                        stringBuilder.Append(Properties.Resource.CreateEnterStandardParallel + "\n");
                }
                if (string.IsNullOrEmpty(columnName) || columnName == nameof(ScaleReductionFactor))
                {
                    // In factor mode, a missing factor and a non-positive one give different
                    // messages. Null adds the enter message, -2 or 0 adds the positive message,
                    // and 1 passes.
                    if (!ShowStandardParallel && !ScaleReductionFactor.HasValue)
                        stringBuilder.Append(Properties.Resource.CreateEnterScaleReductionFactor + "\n");
                    else if(!ShowStandardParallel && ScaleReductionFactor.HasValue)
                    {
                        if(ScaleReductionFactor.Value <= 0)
                            stringBuilder.Append(Properties.Resource.CreateEnterPositiveScaleReductionFactor + "\n");
                    }
                }
                // Strips the trailing newline from the last message. Null means no errors.
                if (stringBuilder.Length > 0)
                    return stringBuilder.Remove(stringBuilder.Length - 1, 1).ToString();
                return null;
            }
        }
        #endregion
    }
}
