/*
 * Makes a residual surface plane object bindable for the user interface. Every property passes
 * straight through to the object kept in the base class's GTransObject, and each setter then
 * raises a change notification named after the property. Swapping the whole object moves the
 * DomainModelPropertyChanged handler across, so changes made inside the domain object keep
 * reaching this view model.
 */
using GTransCLR;

using Prop = Properties;

namespace GTransGUI.ViewModel
{
  public class ResidualSurfacePlaneViewModel : CoordinateOperatorViewModel
  {
    private ResidualSurfacePlane _residualSurfacePlane;

    public ResidualSurfacePlaneViewModel(GTransViewModelService viewModelService, ResidualSurfacePlane residualSurfacePlane) : base(viewModelService, residualSurfacePlane)
    {
      Initialize();
    }

    public ResidualSurfacePlane ResidualSurfacePlane
    {
      get
      {
        // The as cast returns null when GTransObject is unset or is not a plane object, and the
        // setter's null tests rely on that.
        return GTransObject as ResidualSurfacePlane;
      }
      set
      {
        // The setter stores the value in the underlying object that the getter reads.
        if (ResidualSurfacePlane != value)
        {
          // The old object is unsubscribed before the assignment and the new one subscribed after
          // it. Without this, a discarded object would still raise events here, or the new one
          // would raise none.
          if (ResidualSurfacePlane != null)
            ResidualSurfacePlane.PropertyChanged -= DomainModelPropertyChanged;
          GTransObject = value;
          OnPropertyChanged(nameof(ResidualSurfacePlane));
          if (ResidualSurfacePlane != null)
            ResidualSurfacePlane.PropertyChanged += DomainModelPropertyChanged;
        }
      }
    }


    /// <summary>
    /// A constant type name, kept separate from the localized DisplayName.
    /// </summary>
    public override string ClassName { get { return "ResidualSurfacePlane"; } }

    public string AffineTransformation2D
    {
      get
      {
        return ResidualSurfacePlane.AffineTransformation2D;
      }

      set
      {
        ResidualSurfacePlane.AffineTransformation2D = value;
        OnPropertyChanged(nameof(AffineTransformation2D));
      }
    }

    public ResidualSurfacePlaneCoordinate[] ResidualSurfacePlaneCoordinates
    {
      get
      {
        // The array is handed out as the domain object holds it. Only replacing it through the
        // setter raises ResidualSurfacePlaneCoordinates; editing an element of the returned array
        // raises nothing from this class.
        return ResidualSurfacePlane.ResidualSurfacePlaneCoordinates;
      }

      set
      {
        ResidualSurfacePlane.ResidualSurfacePlaneCoordinates = value;
        OnPropertyChanged(nameof(ResidualSurfacePlaneCoordinates));
      }
    }

    public ResidualSurfacePlaneTriangle[] ResidualSurfacePlaneTriangles
    {
      get
      {
        return ResidualSurfacePlane.ResidualSurfacePlaneTriangles;
      }

      set
      {
        ResidualSurfacePlane.ResidualSurfacePlaneTriangles = value;
        OnPropertyChanged(nameof(ResidualSurfacePlaneTriangles));
      }
    }

    public int[] ResidualSurfacePlaneHull
    {
      get
      {
        return ResidualSurfacePlane.ResidualSurfacePlaneHull;
      }

      set
      {
        ResidualSurfacePlane.ResidualSurfacePlaneHull = value;
        OnPropertyChanged(nameof(ResidualSurfacePlaneHull));
      }
    }

    private void Initialize()
    {

    }

    public override string DisplayName
    {
      // Returns the ResourceKeys entry, not text from Resource.
      get { return Prop.ResourceKeys.ResidualSurfacePlane; }
    }
  }
}
