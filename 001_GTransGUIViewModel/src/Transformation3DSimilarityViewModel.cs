/*
 * Makes a 3D similarity transformation's local origin, translation, rotation, scale and inverse
 * flag bindable. Vector and scalar properties pass straight through to the domain object in
 * GTransObject. A parallel set of string properties formats each component using the user's
 * extra-precision settings and parses typed text back into it. When user settings change, Handle
 * raises change for every string property, so the displayed text is reformatted with the new
 * precision.
 */
using System;

using GTransCLR;
using GTransGUI.ViewModel.Events;
using GTransGUI.ViewModel.Utilities;

using Prop = Properties;

namespace GTransGUI.ViewModel
{
  public class Transformation3DSimilarityViewModel : CoordinateOperatorViewModel
  {
    private Transformation3DSimilarity _transformation3DSimilarity;

    public Transformation3DSimilarityViewModel(GTransViewModelService viewModelService, Transformation3DSimilarity transformation3DSimilarity) : base(viewModelService, transformation3DSimilarity)
    {
      Initialize();
    }

    public Transformation3DSimilarity Transformation3DSimilarity
    {
      get
      {
        // The as cast gives null when GTransObject is unset or holds another type, which is what
        // the setter's null tests handle.
        return GTransObject as Transformation3DSimilarity;
      }
      set
      {
        // The setter stores the value in the underlying object that the getter reads.
        if (Transformation3DSimilarity != value)
        {
          // The handler moves from the old object to the new one, so only the current domain
          // object reports changes to this view model.
          if (Transformation3DSimilarity != null)
            Transformation3DSimilarity.PropertyChanged -= DomainModelPropertyChanged;
          GTransObject = value;
          OnPropertyChanged(nameof(Transformation3DSimilarity));
          if (Transformation3DSimilarity != null)
            Transformation3DSimilarity.PropertyChanged += DomainModelPropertyChanged;
        }
      }
    }


    /// <summary>
    /// A constant type name, separate from the localized DisplayName.
    /// </summary>
    public override string ClassName { get { return "Transformation3DSimilarity"; } }

    public Vector3<double> LocalOrigo
    {
      get
      {
        // The vector is returned as the domain object holds it. The component string setters write
        // into this same vector in place rather than assigning a new one through this setter.
        return Transformation3DSimilarity.LocalOrigo;
      }

      set
      {
        Transformation3DSimilarity.LocalOrigo = value;
        OnPropertyChanged(nameof(LocalOrigo));
      }
    }

    public Vector3<double> Translation
    {
      get
      {
        return Transformation3DSimilarity.Translation;
      }

      set
      {
        Transformation3DSimilarity.Translation = value;
        OnPropertyChanged(nameof(Translation));
      }
    }

    public Vector3<double> Rotation
    {
      get
      {
        return Transformation3DSimilarity.Rotation;
      }

      set
      {
        Transformation3DSimilarity.Rotation = value;
        OnPropertyChanged(nameof(Rotation));
      }
    }

    public double Scale
    {
      get
      {
        // Read directly from the domain object. ScaleStr parses text and assigns through this
        // setter, so Scale and ScaleStr are both raised.
        return Transformation3DSimilarity.Scale;
      }

      set
      {
        Transformation3DSimilarity.Scale = value;
        OnPropertyChanged(nameof(Scale));
      }
    }

    public bool InverseParam
    {
      get
      {
        return Transformation3DSimilarity.InverseParam;
      }

      set
      {
        Transformation3DSimilarity.InverseParam = value;
        OnPropertyChanged(nameof(InverseParam));
      }
    }

    private void Initialize()
    {

    }

    public override string DisplayName
    {
      get { return Prop.ResourceKeys.Transformation3DSimilarity; }
    }

    public String TranslationXStr
    {
      // Translation and local-origin components use the ExtraPrecisionPlane setting, while
      // rotation and scale use ExtraPrecisionOthers. The setting is read on every get, so a change
      // takes effect at the next notification.
      get { int iPrec = ViewModelService.Settings.UserSettings.ExtraPrecisionPlane; return ConversionAndValidationUtilities.DistanceCoordinate(Translation.X, iPrec); }
      set
      {
        // Parsing follows the current culture. Unparsable text leaves the component as it was, but
        // the notification is still raised so the box shows the formatted current value again.
        // Writing to the component bypasses the Translation setter, so only this string property
        // is raised.
        if (Double.TryParse(value, out double dOut))
          Translation.X = dOut;
        OnPropertyChanged(nameof(TranslationXStr));
      }
    }

    public String TranslationYStr
    {
      get { int iPrec = ViewModelService.Settings.UserSettings.ExtraPrecisionPlane; return ConversionAndValidationUtilities.DistanceCoordinate(Translation.Y, iPrec); }
      set
      {
        if (Double.TryParse(value, out double dOut))
          Translation.Y = dOut;
        OnPropertyChanged(nameof(TranslationYStr));
      }
    }

    public String TranslationZStr
    {
      get { int iPrec = ViewModelService.Settings.UserSettings.ExtraPrecisionPlane; return ConversionAndValidationUtilities.DistanceCoordinate(Translation.Z, iPrec); }
      set
      {
        if (Double.TryParse(value, out double dOut))
          Translation.Z = dOut;
        OnPropertyChanged(nameof(TranslationZStr));
      }
    }

    public String LocalOrigoXStr
    {
      get { int iPrec = ViewModelService.Settings.UserSettings.ExtraPrecisionPlane; return ConversionAndValidationUtilities.DistanceCoordinate(LocalOrigo.X, iPrec); }
      set
      {
        // As with the translation strings, only the component of the shared vector changes, and
        // the notification is raised whether or not the text parsed.
        if (Double.TryParse(value, out double dOut))
          LocalOrigo.X = dOut;
        OnPropertyChanged(nameof(LocalOrigoXStr));
      }
    }

    public String LocalOrigoYStr
    {
      get { int iPrec = ViewModelService.Settings.UserSettings.ExtraPrecisionPlane; return ConversionAndValidationUtilities.DistanceCoordinate(LocalOrigo.Y, iPrec); }
      set
      {
        if (Double.TryParse(value, out double dOut))
          LocalOrigo.Y = dOut;
        OnPropertyChanged(nameof(LocalOrigoYStr));
      }
    }

    public String LocalOrigoZStr
    {
      get { int iPrec = ViewModelService.Settings.UserSettings.ExtraPrecisionPlane; return ConversionAndValidationUtilities.DistanceCoordinate(LocalOrigo.Z, iPrec); }
      set
      {
        if (Double.TryParse(value, out double dOut))
          LocalOrigo.Z = dOut;
        OnPropertyChanged(nameof(LocalOrigoZStr));
      }
    }

    public String RotationXStr
    {
      get { int iPrec = ViewModelService.Settings.UserSettings.ExtraPrecisionOthers; return ConversionAndValidationUtilities.Rotation(Rotation.X, iPrec); }
      set
      {
        // Rotation text is read back as a plain number through the current culture. Display goes
        // through ConversionAndValidationUtilities.Rotation with the ExtraPrecisionOthers setting.
        if (Double.TryParse(value, out double dOut))
          Rotation.X = dOut;
        OnPropertyChanged(nameof(RotationXStr));
      }
    }

    public String RotationYStr
    {
      get { int iPrec = ViewModelService.Settings.UserSettings.ExtraPrecisionOthers; return ConversionAndValidationUtilities.Rotation(Rotation.Y, iPrec); }
      set
      {
        if (Double.TryParse(value, out double dOut))
          Rotation.Y = dOut;
        OnPropertyChanged(nameof(RotationYStr));
      }
    }

    public String RotationZStr
    {
      get { int iPrec = ViewModelService.Settings.UserSettings.ExtraPrecisionOthers; return ConversionAndValidationUtilities.Rotation(Rotation.Z, iPrec); }
      set
      {
        if (Double.TryParse(value, out double dOut))
          Rotation.Z = dOut;
        OnPropertyChanged(nameof(RotationZStr));
      }
    }

    public String ScaleStr
    {
      get { int iPrec = ViewModelService.Settings.UserSettings.ExtraPrecisionOthers; return ConversionAndValidationUtilities.Scale(Scale, iPrec); }
      set
      {
        // Unlike the vector components, this assigns through the Scale setter, so Scale is raised
        // as well as ScaleStr.
        if (Double.TryParse(value, out double dOut))
          Scale = dOut;
        OnPropertyChanged(nameof(ScaleStr));
      }
    }

    /// <summary>
    /// Only the formatted strings depend on the precision settings. Each of the ten is raised here,
    /// while the numeric properties and InverseParam are left alone.
    /// </summary>
    public override void Handle(UserSettingsChangedEvent e)
    {
      OnPropertyChanged(nameof(TranslationXStr), false);
      OnPropertyChanged(nameof(TranslationYStr), false);
      OnPropertyChanged(nameof(TranslationZStr), false);
      OnPropertyChanged(nameof(RotationXStr), false);
      OnPropertyChanged(nameof(RotationYStr), false);
      OnPropertyChanged(nameof(RotationZStr), false);
      OnPropertyChanged(nameof(LocalOrigoXStr), false);
      OnPropertyChanged(nameof(LocalOrigoYStr), false);
      OnPropertyChanged(nameof(LocalOrigoZStr), false);
      OnPropertyChanged(nameof(ScaleStr), false);
    }
  }
}
