/*
 * Lets the user interface edit a stereographic projection: its ellipsoid, central meridian,
 * latitude of origin, standard parallel, scale reduction factor and aspect. Scalar values pass
 * straight through to the domain object held in GTransObject. The three angles are edited through
 * child angle view models whose GTransStringChanged events write back through the string
 * properties. Picking an aspect fills in fixed latitude, parallel and scale presets and raises
 * change for the visibility and editability flags that depend on it. The indexer reports
 * validation messages for a missing ellipsoid and a non-positive scale factor.
 */
using GTransCLR;

using Prop = Properties;

namespace GTransGUI.ViewModel
{
  public class StereographicProjectionViewModel : CoordinateOperatorViewModel
  {
    /// <summary>
    /// Each member takes its number from the domain's aspect enum, so a plain cast converts between
    /// the two in either direction, as Initialize and ProjectionAspectDisplay do. A domain value
    /// with no member here casts to an unnamed display value.
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(BindingEnums.EnumDescriptionTypeConverter))]
    public enum ProjectionAspectDisplayEnum
    {
      [BindingEnums.LocalizedDescription("NorthPoleDisplay", typeof(Prop.ResourceKeys))]
      NorthPoleDisplay = (int)StereographicProjection.ProjectionAspectEnum.North,

      [BindingEnums.LocalizedDescription("SouthPoleDisplay", typeof(Prop.ResourceKeys))]
      SouthPoleDisplay = (int)StereographicProjection.ProjectionAspectEnum.South,

      [BindingEnums.LocalizedDescription("EquatorialDisplay", typeof(Prop.ResourceKeys))]
      EquatorialDisplay = (int)StereographicProjection.ProjectionAspectEnum.Equatorial,

      [BindingEnums.LocalizedDescription("ObliqueDisplay", typeof(Prop.ResourceKeys))]
      ObliqueDisplay = (int)StereographicProjection.ProjectionAspectEnum.Tilted,
    }

    public enum ProjectionAspectEnum
    {
      Undefined = 0,
      North = 1,
      South = 2,
      Equatorial = 3,
      Tilted = 4,
    }

    private StereographicProjection _stereographicProjection;
    private EllipsoidViewModel _ellipsoidViewModel;
    private RelayCommand _selectEllipsoidCommand;
    private bool _selectedEllipsoidValidate;
    private CommonControls.CentralMeridianViewModel _centralMeridianViewModel;
    private CommonControls.AngleViewModel _latitudeOfOriginViewModel;
    private CommonControls.AngleViewModel _standardParallelViewModel;

    public StereographicProjectionViewModel(GTransViewModelService viewModelService, StereographicProjection stereographicProjection) : base(viewModelService, stereographicProjection)
    {
      // The property checked here already reads the object the base constructor stored, so this
      // tests the same object as the parameter. The ellipsoid view model is built before
      // Initialize, and without an ellipsoid EllipsoidViewModel stays null and
      // HasEllipsoidViewModel stays false.
      if ((StereographicProjection != null) && (StereographicProjection.Ellipsoid != null))
        EllipsoidViewModel = GenerateViewModels.CreateEllipsoidViewModel(ViewModelService, stereographicProjection.Ellipsoid);
      Initialize();
    }

    public StereographicProjection StereographicProjection
    {
      get
      {
        return GTransObject as StereographicProjection;
      }
      set
      {
        // The setter stores the value in the underlying object that the getter reads.
        if (StereographicProjection != value)
        {
          if (StereographicProjection != null)
            StereographicProjection.PropertyChanged -= DomainModelPropertyChanged;
          GTransObject = value;
          OnPropertyChanged(nameof(StereographicProjection));
          if (StereographicProjection != null)
            StereographicProjection.PropertyChanged += DomainModelPropertyChanged;
        }
      }
    }

    public override string ClassName { get { return "StereographicProjection"; } }

    #region Ellipsoid

    /// <summary>
    /// Writes to the domain object without raising a change notification. EllipsoidViewModel raises
    /// EllipsoidName itself after assigning this.
    /// </summary>
    public Ellipsoid Ellipsoid
    {
      get
      {
        return StereographicProjection.Ellipsoid;
      }

      set
      {
        StereographicProjection.Ellipsoid = value;
      }
    }

    public EllipsoidViewModel EllipsoidViewModel
    {
      get
      {
        return _ellipsoidViewModel;
      }

      set
      {
        if (_ellipsoidViewModel != value)
        {
          // The new child gets this view model as its Parent, and _refObject in the base class
          // follows the same child.
          _ellipsoidViewModel = value;
          if (_ellipsoidViewModel != null)
            _ellipsoidViewModel.Parent = this;
          _refObject = _ellipsoidViewModel;
          // The chosen ellipsoid is copied into the projection, so assigning null also clears the
          // projection's ellipsoid.
          Ellipsoid = _ellipsoidViewModel?.Ellipsoid;
          HasEllipsoidViewModel = value != null;
          // EllipsoidName depends on both HasEllipsoidViewModel and the ellipsoid, so all three
          // names are raised together after the flag is updated.
          OnPropertyChanged(nameof(EllipsoidViewModel), false);
          OnPropertyChanged(nameof(HasEllipsoidViewModel), false);
          OnPropertyChanged(nameof(EllipsoidName), false);
        }
      }
    }

    public string EllipsoidName
    {
      get
      {
        // Tests the flag rather than Ellipsoid. The name is read only while a view model is
        // assigned, and the NotSelected text is shown otherwise.
        return HasEllipsoidViewModel ? Ellipsoid.Name : Properties.Resource.NotSelected;
      }
    }

    /// <summary>
    /// Set only by the EllipsoidViewModel setter in this class. Assigning it directly raises no
    /// change notification.
    /// </summary>
    public bool HasEllipsoidViewModel { get; set; }

    public System.Windows.Input.ICommand SelectEllipsoidCommand
    {
      get
      {
        // Created once on first access and reused afterwards; it can always execute.
        return _selectEllipsoidCommand ??
          (_selectEllipsoidCommand = new RelayCommand(param => SelectEllipsoid(),
                param => true));
      }
    }

    private void SelectEllipsoid()
    {
      // A cancelled selection can return null, in which case the current ellipsoid is kept.
      var selectedEllipsoidViewModel = UserSelect.SelectEllipsoid(ViewModelService, true);
      if (selectedEllipsoidViewModel != null)
        EllipsoidViewModel = selectedEllipsoidViewModel;
      // This runs even when nothing new was picked, so the projection's ellipsoid is reset to that
      // of the current view model.
      if (EllipsoidViewModel != null)
        Ellipsoid = EllipsoidViewModel.Ellipsoid;
    }
    #endregion

    public string CentralMeridian
    {
      get
      {
        return StereographicProjection.CentralMeridian;
      }

      set
      {
        // The string is passed on as typed; this property does not parse it. CentralMeridianVM
        // writes here through GTransStringChangedDelegate.
        StereographicProjection.CentralMeridian = value;
        OnPropertyChanged(nameof(CentralMeridian));
      }
    }

    public StereographicProjection.ProjectionAspectEnum ProjectionAspect
    {
      get
      {
        return StereographicProjection.ProjectionAspect;
      }

      set
      {
        StereographicProjection.ProjectionAspect = value;
        OnPropertyChanged(nameof(ProjectionAspect));
      }
    }

    /// <summary>
    /// Null means no factor is set. Polar aspects clear it, and ShowScaleReductionFactor and the
    /// indexer both treat null specially.
    /// </summary>
    public double? ScaleReductionFactor
    {
      get
      {
        return StereographicProjection.ScaleReductionFactor;
      }

      set
      {
        StereographicProjection.ScaleReductionFactor = value;
        OnPropertyChanged(nameof(ScaleReductionFactor));
      }
    }

    public string LatitudeOfOrigin
    {
      get
      {
        return StereographicProjection.LatitudeOfOrigin;
      }

      set
      {
        StereographicProjection.LatitudeOfOrigin = value;
        OnPropertyChanged(nameof(LatitudeOfOrigin));
      }
    }

    public string StandardParallel
    {
      get
      {
        return StereographicProjection.StandardParallel;
      }

      set
      {
        StereographicProjection.StandardParallel = value;
        OnPropertyChanged(nameof(StandardParallel));
      }
    }


    private void Initialize()
    {
      // Each child editor starts with the current string from the projection, and its change event
      // writes back through the matching string property, which raises the change notification.
      CentralMeridianVM = new CommonControls.CentralMeridianViewModel(this, CentralMeridian);
      CentralMeridianVM.GTransStringChanged += GTransStringChangedDelegate;

      LatitudeOfOriginVM = new CommonControls.AngleViewModel(this, LatitudeOfOrigin);
      LatitudeOfOriginVM.GTransStringChanged += LatitudeOfOriginStringChangedDelegate;

      StandardParallelVM = new CommonControls.AngleViewModel(this, StandardParallel);
      StandardParallelVM.GTransStringChanged += StandardParallelStringChangedDelegate;

      // The cast value equals the current aspect, so the ProjectionAspectDisplay setter's
      // comparison finds no change. Loading a projection therefore keeps its stored latitude,
      // parallel and scale instead of applying presets.
      ProjectionAspectDisplay = (ProjectionAspectDisplayEnum)ProjectionAspect;
    }

    public override string DisplayName
    {
      get { return Prop.ResourceKeys.StereographicProjection; }
    }

    public CommonControls.CentralMeridianViewModel CentralMeridianVM
    {
      get
      {
        return _centralMeridianViewModel;
      }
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

    public CommonControls.AngleViewModel LatitudeOfOriginVM
    {
      get
      {
        return _latitudeOfOriginViewModel;
      }
      set
      {
        if (_latitudeOfOriginViewModel != value)
        {
          _latitudeOfOriginViewModel = value;
          OnPropertyChanged(nameof(LatitudeOfOriginVM), false);
        }
      }
    }

    private void LatitudeOfOriginStringChangedDelegate(string newString)
    {
      LatitudeOfOrigin = newString;
    }

    public CommonControls.AngleViewModel StandardParallelVM
    {
      get
      {
        return _standardParallelViewModel;
      }
      set
      {
        if (_standardParallelViewModel != value)
        {
          _standardParallelViewModel = value;
          OnPropertyChanged(nameof(StandardParallelVM), false);
        }
      }
    }

    private void StandardParallelStringChangedDelegate(string newString)
    {
      StandardParallel = newString;
    }

    public ProjectionAspectDisplayEnum ProjectionAspectDisplay
    {
      get
      {
        // Read from the domain object on each access, so it always agrees with ProjectionAspect.
        return (ProjectionAspectDisplayEnum)StereographicProjection.ProjectionAspect;
      }

      set
      {
        // Presets are applied only on a real change. Reselecting the same aspect keeps values the
        // user has typed.
        if (StereographicProjection.ProjectionAspect != (StereographicProjection.ProjectionAspectEnum)value)
        {
          StereographicProjection.ProjectionAspect = (StereographicProjection.ProjectionAspectEnum)value;
          // For North the latitude becomes "90", the scale factor is cleared and the parallel
          // becomes "0". South differs only in latitude "-90". Equatorial and Tilted both set
          // latitude "0", scale 1.0 and clear the parallel. An aspect outside these four is stored
          // but gets no presets. The angles are set through the child editors, not through the
          // string properties.
          if (StereographicProjection.ProjectionAspect == StereographicProjection.ProjectionAspectEnum.North)
          {
            LatitudeOfOriginVM.AngleString = "90";
            ScaleReductionFactor = null;
            StandardParallelVM.AngleString = "0";
          }
          else if (StereographicProjection.ProjectionAspect == StereographicProjection.ProjectionAspectEnum.South)
          {
            LatitudeOfOriginVM.AngleString = "-90";
            ScaleReductionFactor = null;
            StandardParallelVM.AngleString = "0";
          }
          else if (StereographicProjection.ProjectionAspect == StereographicProjection.ProjectionAspectEnum.Equatorial)
          {
            LatitudeOfOriginVM.AngleString = "0";
            ScaleReductionFactor = 1.0;
            StandardParallelVM.AngleString = null;
          }
          else if (StereographicProjection.ProjectionAspect == StereographicProjection.ProjectionAspectEnum.Tilted)
          {
            LatitudeOfOriginVM.AngleString = "0";
            ScaleReductionFactor = 1.0;
            StandardParallelVM.AngleString = null;
          }

          // ShowStandardParallel, ShowScaleReductionFactor and EditLatitude are computed from the
          // aspect, so they must be raised here. No notification is raised for them elsewhere in
          // this class.
          OnPropertyChanged(nameof(ProjectionAspectDisplay));
          OnPropertyChanged(nameof(ShowStandardParallel));
          OnPropertyChanged(nameof(ShowScaleReductionFactor));
          OnPropertyChanged(nameof(EditLatitude));
        }
      }
    }

    public bool ShowStandardParallel
    {
      get
      {
        // True for polar aspects, or when a parallel value exists. For example, Equatorial with
        // the parallel cleared to null gives false.
        return !string.IsNullOrEmpty(StandardParallel) ||
          ProjectionAspectDisplay == ProjectionAspectDisplayEnum.NorthPoleDisplay || ProjectionAspectDisplay == ProjectionAspectDisplayEnum.SouthPoleDisplay;
      }
    }

    public bool ShowScaleReductionFactor
    {
      get
      {
        // True for oblique and equatorial aspects, or whenever a factor is set. Polar aspects
        // clear the factor, so for them this is false unless a factor is entered later.
        return ScaleReductionFactor.HasValue || ProjectionAspectDisplay == ProjectionAspectDisplayEnum.ObliqueDisplay || ProjectionAspectDisplay == ProjectionAspectDisplayEnum.EquatorialDisplay;
      }
    }

    public bool EditLatitude
    {
      get
      {
        // Polar and equatorial aspects fix the latitude through the presets, so it is editable
        // only in the oblique aspect and never when the view is read-only.
        return !IsReadOnly && ProjectionAspectDisplay == ProjectionAspectDisplayEnum.ObliqueDisplay;
      }
    }

    public override string this[string columnName]
    {
      get
      {
        System.Text.StringBuilder name = new System.Text.StringBuilder();
        // An empty or null column name checks every rule; a specific name checks only its own
        // rule.
        if (string.IsNullOrEmpty(columnName) || (columnName == nameof(EllipsoidName)))
        {
          if (EllipsoidViewModel == null)
          {
            name.Append(Properties.Resource.CreateEnterEllipsoid + "\n");
          }
        }
        if (string.IsNullOrEmpty(columnName) || (columnName == nameof(ScaleReductionFactor)))
        {
          // A null factor makes this lifted comparison false, so a missing factor is not an error.
          // A value of 0 or -1 is an error.
          if (ScaleReductionFactor <= 0)
            name.Append(Properties.Resource.CreateEnterPositiveScaleReductionFactor + "\n");
        }
        // Messages are joined with "\n", and the trailing separator is removed. With no ellipsoid
        // and a factor of -1, an empty column name gives two messages separated by a single "\n".
        // With no errors the result is null.
        if (name.Length > 0)
          return name.Remove(name.Length - 1, 1).ToString();
        return null;
      }
    }
  }
}
