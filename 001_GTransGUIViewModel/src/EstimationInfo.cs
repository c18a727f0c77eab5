/*
 * Holds the result of a parameter estimation between coordinate systems so that views can bind to
 * it: counts of matched and used points, the largest residual values, the standard uncertainty,
 * and each estimated unknown with its standard uncertainty. Every numeric setter raises a change
 * notification only when the value actually differs, and also notifies the paired string property
 * whose text is formatted from that value. The string properties are recomputed on each read from
 * the current user precision settings, which is why Handle raises all of them again when those
 * settings change. A fixed color map lets GetInterpolatedColor blend a color for any value between
 * 0 and 1.
 */
using System;
using GTransCLR;

namespace GTransGUI.ViewModel;

public class EstimationInfo : ViewModelBase, ISubscribeTo<Events.UserSettingsChangedEvent>
{
    private IGTServiceProvider _serviceProvider;
    /// <summary>
    /// Source coordinate system; its X precision adjustment widens MaxLengthStr and
    /// StandardUncertaintyStr. Clear sets it to null, after which those two strings use an
    /// adjustment of zero.
    /// </summary>
    private CoordinateSystem _fromSystem;
    private EstimateParameters.EstimationType _estimationType;
    /// <summary>
    /// Set to double.MinValue rather than zero in both the constructor and Clear.
    /// </summary>
    private double _maxVX;
    private double _maxVY;
    private double _maxLength;
    private int _nrMatched;
    private int _nrUsed;
    private double _arrowScale;
    private double _standardUncertainty;
    private int _nrUnknowns;
    private int _nrNormalizedResidualWarnings;
    private double _translationX;
    private double _translationY;
    private double _scaleX;
    private double _scaleY;
    private double _rotation;
    private double _affinity;
    private double _translationXStdUn;
    private double _translationYStdUn;
    private double _scaleXStdUn;
    private double _scaleYStdUn;
    private double _rotationStdUn;
    private double _affinityStdUn;


    /// <summary>
    /// Stops in ascending Range order from exactly 0.0 to exactly 1.0; GetInterpolatedColor depends
    /// on that order and on both end stops.
    /// </summary>
    private RangeColor[] _colorMap;

    public EstimationInfo(IGTServiceProvider serviceProvider, CoordinateSystem fromSystem)
    {
        _serviceProvider = serviceProvider;
        _fromSystem = fromSystem;
        _colorMap = ColorMap();
        _maxVX = double.MinValue;
        _maxVY = double.MinValue;
        // Registers this instance for user settings events so that Handle runs when precision
        // settings change.
        _serviceProvider.Settings.UserSettings.AddSubscriber(this);
    }

    /// <summary>
    /// Resets the counts, summary values and color map and drops the source system. The estimated
    /// unknowns, their uncertainties, NrUnknowns, ArrowScale and EstimationType keep their values.
    /// MaxVX and MaxVY are reset through their fields, so no change notification is raised for
    /// them.
    /// </summary>
    public void Clear()
    {
        _colorMap = ColorMap();
        _maxVX = double.MinValue;
        _maxVY = double.MinValue;
        // From here on the string getters fall back to an adjustment of zero.
        _fromSystem = null!;
        NrUsed = 0;
        NrMatched = 0;
        MaxLength = 0.0;
        NrNormalizedResidualWarnings = 0;
        StandardUncertainty = 0.0;
    }

    public double MaxVX
    {
        get { return _maxVX; }
        set
        {
            if (_maxVX != value)
            {
                _maxVX = value;
                OnPropertyChanged(nameof(MaxVX));
            }
        }
    }

    public double MaxVY
    {
        get { return _maxVY; }
        set
        {
            if (_maxVY != value)
            {
                _maxVY = value;
                OnPropertyChanged(nameof(MaxVY));
            }
        }
    }

    public double MaxLength
    {
        get { return _maxLength; }
        set
        {
            if (_maxLength != value)
            {
                _maxLength = value;
                OnPropertyChanged(nameof(MaxLength));
                OnPropertyChanged(nameof(MaxLengthStr));
            }
        }
    }

    /// <summary>
    /// The precision is the user's extra plane precision plus the source system's X adjustment. For
    /// example, an extra precision of 2 with an adjustment of 1 passes 3 to DistanceCoordinate,
    /// while with no source system it passes 2.
    /// </summary>
    public string MaxLengthStr
    {
        get
        {
            int adjustPrecisionDisplayX = 0;
            if (_fromSystem != null)
            {
                adjustPrecisionDisplayX = _fromSystem.CoordinateState.AdjustPrecisionX;
            }
            int ExtraPrecision = _serviceProvider.Settings.UserSettings.ExtraPrecisionPlane + adjustPrecisionDisplayX;
            return Utilities.ConversionAndValidationUtilities.DistanceCoordinate(MaxLength, ExtraPrecision);
        }
    }

    public int NrUsed
    {
        get { return _nrUsed; }
        set
        {
            if (_nrUsed != value)
            {
                _nrUsed = value;
                OnPropertyChanged(nameof(NrUsed));
            }
        }
    }

    public int NrMatched
    {
        get { return _nrMatched; }
        set
        {
            if (_nrMatched != value)
            {
                _nrMatched = value;
                OnPropertyChanged(nameof(NrMatched));
            }
        }
    }

    public int NrUnknowns
    {
        get { return _nrUnknowns; }
        set
        {
            if (_nrUnknowns != value)
            {
                _nrUnknowns = value;
                OnPropertyChanged(nameof(NrUnknowns));
            }
        }
    }

    public int NrNormalizedResidualWarnings
    {
        get { return _nrNormalizedResidualWarnings; }
        set
        {
            if (_nrNormalizedResidualWarnings != value)
            {
                _nrNormalizedResidualWarnings = value;
                OnPropertyChanged(nameof(NrNormalizedResidualWarnings));
            }
        }
    }

    public double ArrowScale
    {
        get { return _arrowScale; }
        set
        {
            if (_arrowScale != value)
            {
                _arrowScale = value;
                OnPropertyChanged(nameof(ArrowScale));
            }
        }
    }

    public double StandardUncertainty
    {
        get { return _standardUncertainty; }
        set
        {
            if (_standardUncertainty != value)
            {
                _standardUncertainty = value;
                OnPropertyChanged(nameof(StandardUncertainty));
                OnPropertyChanged(nameof(StandardUncertaintyStr));
            }
        }
    }

    /// <summary>
    /// Uses the same precision rule as MaxLengthStr, including the fallback to zero adjustment when
    /// no source system is set.
    /// </summary>
    public string StandardUncertaintyStr
    {
        get
        {
            int adjustPrecisionDisplayX = 0;
            if (_fromSystem != null)
            {
                adjustPrecisionDisplayX = _fromSystem.CoordinateState.AdjustPrecisionX;
            }
            int ExtraPrecision = _serviceProvider.Settings.UserSettings.ExtraPrecisionPlane + adjustPrecisionDisplayX;
            return Utilities.ConversionAndValidationUtilities.DistanceCoordinate(StandardUncertainty, ExtraPrecision);
        }
    }

    //unknowns
    public double TranslationX
    {
        set
        {
            if (_translationX != value)
            {
                _translationX = value;
                OnPropertyChanged(nameof(TranslationX));
                OnPropertyChanged(nameof(TranslationXStr));
            }
        }
        get { return _translationX; }
    }

    /// <summary>
    /// Unlike MaxLengthStr, the translation strings and their uncertainties use only the user's
    /// extra plane precision, with no source system adjustment.
    /// </summary>
    public string TranslationXStr
    {
        get
        {
            return Utilities.ConversionAndValidationUtilities.DistanceCoordinate(TranslationX, _serviceProvider.Settings.UserSettings.ExtraPrecisionPlane);
        }
    }

    public double TranslationXStdUn
    {
        set
        {
            if (_translationXStdUn != value)
            {
                _translationXStdUn = value;
                OnPropertyChanged(nameof(TranslationXStdUn));
                OnPropertyChanged(nameof(TranslationXStdUnStr));
            }
        }
        get { return _translationXStdUn; }
    }

    public string TranslationXStdUnStr
    {
        get
        {
            return Utilities.ConversionAndValidationUtilities.DistanceCoordinate(TranslationXStdUn, _serviceProvider.Settings.UserSettings.ExtraPrecisionPlane);
        }
    }

    public double TranslationY
    {
        set
        {
            if (_translationY != value)
            {
                _translationY = value;
                OnPropertyChanged(nameof(TranslationY));
                OnPropertyChanged(nameof(TranslationYStr));
            }
        }
        get { return _translationY; }
    }

    public string TranslationYStr
    {
        get
        {
            return Utilities.ConversionAndValidationUtilities.DistanceCoordinate(TranslationY, _serviceProvider.Settings.UserSettings.ExtraPrecisionPlane);
        }
    }

    public double TranslationYStdUn
    {
        set
        {
            if (_translationYStdUn != value)
            {
                _translationYStdUn = value;
                OnPropertyChanged(nameof(TranslationYStdUn));
                OnPropertyChanged(nameof(TranslationYStdUnStr));
            }
        }
        get { return _translationYStdUn; }
    }

    public string TranslationYStdUnStr
    {
        get
        {
            return Utilities.ConversionAndValidationUtilities.DistanceCoordinate(TranslationYStdUn, _serviceProvider.Settings.UserSettings.ExtraPrecisionPlane);
        }
    }
    public double Rotation
    {
        set
        {
            if (_rotation != value)
            {
                _rotation = value;
                OnPropertyChanged(nameof(Rotation));
                OnPropertyChanged(nameof(RotationStr));
            }
        }
        get { return _rotation; }
    }

    /// <summary>
    /// Rotation and affinity, and both of their uncertainties, are formatted by the Rotation helper
    /// using the user's extra precision for non-plane quantities.
    /// </summary>
    public string RotationStr
    {
        get
        {
            return Utilities.ConversionAndValidationUtilities.Rotation(Rotation, _serviceProvider.Settings.UserSettings.ExtraPrecisionOthers);
        }
    }

    public double RotationStdUn
    {
        set
        {
            if (_rotationStdUn != value)
            {
                _rotationStdUn = value;
                OnPropertyChanged(nameof(RotationStdUn));
                OnPropertyChanged(nameof(RotationStdUnStr));
            }
        }
        get { return _rotationStdUn; }
    }

    public string RotationStdUnStr
    {
        get
        {
            return Utilities.ConversionAndValidationUtilities.Rotation(RotationStdUn, _serviceProvider.Settings.UserSettings.ExtraPrecisionOthers);
        }
    }

    public double Affinity
    {
        set
        {
            if (_affinity != value)
            {
                _affinity = value;
                OnPropertyChanged(nameof(Affinity));
                OnPropertyChanged(nameof(AffinityStr));
            }
        }
        get { return _affinity; }
    }

    /// <summary>
    /// Affinity goes through the same rotation formatter, so it is shown in the same form as the
    /// rotation.
    /// </summary>
    public string AffinityStr
    {
        get
        {
            return Utilities.ConversionAndValidationUtilities.Rotation(Affinity, _serviceProvider.Settings.UserSettings.ExtraPrecisionOthers);
        }
    }
    public double AffinityStdUn
    {
        set
        {
            if (_affinityStdUn != value)
            {
                _affinityStdUn = value;
                OnPropertyChanged(nameof(AffinityStdUn));
                OnPropertyChanged(nameof(AffinityStdUnStr));
            }
        }
        get { return _affinityStdUn; }
    }

    public string AffinityStdUnStr
    {
        get
        {
            return Utilities.ConversionAndValidationUtilities.Rotation(AffinityStdUn, _serviceProvider.Settings.UserSettings.ExtraPrecisionOthers);
        }
    }

    public double ScaleX
    {
        set
        {
            if (_scaleX != value)
            {
                _scaleX = value;
                OnPropertyChanged(nameof(ScaleX));
                OnPropertyChanged(nameof(ScaleXStr));
            }
        }
        get { return _scaleX; }
    }

    /// <summary>
    /// The scale values and their uncertainties use the Scale helper with the same non-plane
    /// precision as rotation.
    /// </summary>
    public string ScaleXStr
    {
        get
        {
            return Utilities.ConversionAndValidationUtilities.Scale(ScaleX, _serviceProvider.Settings.UserSettings.ExtraPrecisionOthers);
        }
    }

    public double ScaleXStdUn
    {
        set
        {
            if (_scaleXStdUn != value)
            {
                _scaleXStdUn = value;
                OnPropertyChanged(nameof(ScaleXStdUn));
                OnPropertyChanged(nameof(ScaleXStdUnStr));
            }
        }
        get { return _scaleXStdUn; }
    }

    public string ScaleXStdUnStr
    {
        get
        {
            return Utilities.ConversionAndValidationUtilities.Scale(ScaleXStdUn, _serviceProvider.Settings.UserSettings.ExtraPrecisionOthers);
        }
    }

    public double ScaleY
    {
        set
        {
            if (_scaleY != value)
            {
                _scaleY = value;
                OnPropertyChanged(nameof(ScaleY));
                OnPropertyChanged(nameof(ScaleYStr));
            }
        }
        get { return _scaleY; }
    }

    public string ScaleYStr
    {
        get
        {
            return Utilities.ConversionAndValidationUtilities.Scale(ScaleY, _serviceProvider.Settings.UserSettings.ExtraPrecisionOthers);
        }
    }

    public double ScaleYStdUn
    {
        set
        {
            if (_scaleYStdUn != value)
            {
                _scaleYStdUn = value;
                OnPropertyChanged(nameof(ScaleYStdUn));
                OnPropertyChanged(nameof(ScaleYStdUnStr));
            }
        }
        get { return _scaleYStdUn; }
    }

    public string ScaleYStdUnStr
    {
        get
        {
            return Utilities.ConversionAndValidationUtilities.Scale(ScaleYStdUn, _serviceProvider.Settings.UserSettings.ExtraPrecisionOthers);
        }
    }

    /// <summary>
    /// Raises only its own change notification. EstimationInfoControlViewModel reads this in its
    /// SetupData to choose which unknowns to show.
    /// </summary>
    public EstimateParameters.EstimationType EstimationType
    {
        get
        {
            return _estimationType;
        }
        set
        {
            if (_estimationType != value)
            {
                _estimationType = value;
                OnPropertyChanged(nameof(EstimationType));
            }
        }
    }

    private void ChangedEstimationType()
    {
    }

    /// <summary>
    /// Method for getting color corresponding to parameter value
    /// </summary>
    /// <param name="value">value between 0 and 1</param>
    /// <returns>A color interpolated from the color map</returns>
    public System.Drawing.Color GetInterpolatedColor(double value)
    {
        //between 0 and 1.
        if (value <= 0)
        {
            // Values at or below 0 clamp to the first stop (black), and values at or above 1 clamp
            // to the last stop (white), so the search below only sees values strictly between 0
            // and 1.
            return _colorMap[0].Color;
        }
        else if (value >= 1)
        {
            return _colorMap[_colorMap.Length - 1].Color;
        }

        // Finds the first stop whose Range is above the value. Because the value is above the
        // first Range of 0 and below the last Range of 1, the loop always breaks with i at least
        // 1, so both i-1 and i index valid stops.
        int i;
        for (i = 0; i < _colorMap.Length; i++)
        {
            if (value < _colorMap[i].Range)
            {
                break;
            }
        }
        double stop = _colorMap[i].Range;
        double start = _colorMap[i - 1].Range;
        double range = stop - start;
        // corr is the weight of the lower stop and opcorr the weight of the upper one. For
        // example, value 0.575 lies between 0.5 (0,255,0) and 0.6 (255,255,0): corr = 0.025/0.1 =
        // 0.25 and opcorr = 0.75, so R = 255*0.75 = 191.25, which rounds to 191, and the result is
        // (191,255,0).
        double corr = (stop - value) / range;
        double opcorr = 1 - corr;
        System.Drawing.Color color1 = _colorMap[i].Color;
        System.Drawing.Color color2 = _colorMap[i - 1].Color;

        // Only R, G and B are blended, and the three-argument FromArgb always returns a fully
        // opaque color.
        return System.Drawing.Color.FromArgb(Convert.ToInt32(color1.R * opcorr + color2.R * corr), Convert.ToInt32(color1.G * opcorr + color2.G * corr),
            Convert.ToInt32(color1.B * opcorr + color2.B * corr));
    }

    /// <summary>
    /// Builds a new array on every call, with colors running black, blue, cyan, green, yellow, red,
    /// white. The stops are unevenly spaced, so cyan to green covers 0.3 of the range while green
    /// to yellow covers only 0.1.
    /// </summary>
    private RangeColor[] ColorMap()
    {
        return new[]
        {
            new RangeColor{ Range=0.0, Color=System.Drawing.Color.FromArgb(0,0,0)},
            new RangeColor{ Range=0.1, Color=System.Drawing.Color.FromArgb(0,0,255)},
            new RangeColor{ Range=0.2, Color=System.Drawing.Color.FromArgb(0,255,255)},
            new RangeColor{ Range=0.5, Color=System.Drawing.Color.FromArgb(0,255,0)},
            new RangeColor{ Range=0.6, Color=System.Drawing.Color.FromArgb(255,255,0)},
            new RangeColor{ Range=0.8, Color=System.Drawing.Color.FromArgb(255,0,0)},
            new RangeColor{ Range=1.0, Color=System.Drawing.Color.FromArgb(255,255,255)}
        };
    }

    /// <summary>
    /// The numeric values do not change when settings change, but every formatted string depends on
    /// the user precision settings, so each one is notified again and bindings re-read the text.
    /// </summary>
    public void Handle(Events.UserSettingsChangedEvent e)
    {
        OnPropertyChanged(nameof(MaxLengthStr), false);
        OnPropertyChanged(nameof(StandardUncertaintyStr), false);

        OnPropertyChanged(nameof(TranslationXStr), false);
        OnPropertyChanged(nameof(TranslationYStr), false);

        OnPropertyChanged(nameof(ScaleXStr), false);
        OnPropertyChanged(nameof(ScaleYStr), false);

        OnPropertyChanged(nameof(RotationStr), false);
        OnPropertyChanged(nameof(AffinityStr), false);

        OnPropertyChanged(nameof(TranslationXStdUnStr), false);
        OnPropertyChanged(nameof(TranslationYStdUnStr), false);

        OnPropertyChanged(nameof(ScaleXStdUnStr), false);
        OnPropertyChanged(nameof(ScaleYStdUnStr), false);

        OnPropertyChanged(nameof(RotationStdUnStr), false);
        OnPropertyChanged(nameof(AffinityStdUnStr), false);
    }

    /// <summary>
    /// One stop of the color map: Color is the exact color at position Range, and values between
    /// two stops are blended linearly.
    /// </summary>
    private class RangeColor
    {
        public double Range;
        public System.Drawing.Color Color;
    }
}
