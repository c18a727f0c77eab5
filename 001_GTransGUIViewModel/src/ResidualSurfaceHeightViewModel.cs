/*
 * Makes a residual surface height object editable from the user interface as bindable properties.
 * The object is held in the base class's GTransObject, and nothing is cached here. Each property
 * reads from and writes to that object on every access, and each setter then raises a change
 * notification under its own name. Replacing the object moves the DomainModelPropertyChanged
 * subscription from the old object to the new one.
 */
using GTransCLR;

using Prop = Properties;

namespace GTransGUI.ViewModel
{
  public class ResidualSurfaceHeightViewModel : CoordinateOperatorViewModel
  {
    private ResidualSurfaceHeight _residualSurfaceHeight;

    public ResidualSurfaceHeightViewModel(GTransViewModelService viewModelService, ResidualSurfaceHeight residualSurfaceHeight) : base(viewModelService, residualSurfaceHeight)
    {
      Initialize();
    }

    public ResidualSurfaceHeight ResidualSurfaceHeight
    {
      get
      {
        // The as cast gives null when GTransObject is empty or holds a different type, so the null
        // checks in the setter cover both cases.
        return GTransObject as ResidualSurfaceHeight;
      }
      set
      {
        // The setter stores the value in the underlying object that the getter reads.
        if (ResidualSurfaceHeight != value)
        {
          // The handler is detached before the swap and attached after it. The view model
          // therefore listens to one domain object at a time, and a replaced object no longer
          // raises events into it.
          if (ResidualSurfaceHeight != null)
            ResidualSurfaceHeight.PropertyChanged -= DomainModelPropertyChanged;
          GTransObject = value;
          OnPropertyChanged(nameof(ResidualSurfaceHeight));
          if (ResidualSurfaceHeight != null)
            ResidualSurfaceHeight.PropertyChanged += DomainModelPropertyChanged;
        }
      }
    }


    /// <summary>
    /// A fixed type name that does not depend on the localized DisplayName.
    /// </summary>
    public override string ClassName { get { return "ResidualSurfaceHeight"; } }

    public string AffineTransformation2D
    {
      get
      {
        return ResidualSurfaceHeight.AffineTransformation2D;
      }

      set
      {
        ResidualSurfaceHeight.AffineTransformation2D = value;
        OnPropertyChanged(nameof(AffineTransformation2D));
      }
    }

    public ResidualSurfaceHeightCoordinate[] ResidualSurfaceHeightCoordinates
    {
      get
      {
        // The array is returned as the domain object holds it. Assigning through the setter
        // replaces the whole array and raises one notification, but changing an element of the
        // returned array raises no notification from this class.
        return ResidualSurfaceHeight.ResidualSurfaceHeightCoordinates;
      }

      set
      {
        ResidualSurfaceHeight.ResidualSurfaceHeightCoordinates = value;
        OnPropertyChanged(nameof(ResidualSurfaceHeightCoordinates));
      }
    }

    public ResidualSurfaceHeightTriangle[] ResidualSurfaceHeightTriangles
    {
      get
      {
        return ResidualSurfaceHeight.ResidualSurfaceHeightTriangles;
      }

      set
      {
        ResidualSurfaceHeight.ResidualSurfaceHeightTriangles = value;
        OnPropertyChanged(nameof(ResidualSurfaceHeightTriangles));
      }
    }

    public int[] ResidualSurfaceHeightHull
    {
      get
      {
        return ResidualSurfaceHeight.ResidualSurfaceHeightHull;
      }

      set
      {
        ResidualSurfaceHeight.ResidualSurfaceHeightHull = value;
        OnPropertyChanged(nameof(ResidualSurfaceHeightHull));
      }
    }

    private void Initialize()
    {

    }

    public override string DisplayName
    {
      // Returns the entry from ResourceKeys rather than text from Resource, which the other view
      // models use for their messages.
      get { return Prop.ResourceKeys.ResidualSurfaceHeight; }
    }
  }
}
