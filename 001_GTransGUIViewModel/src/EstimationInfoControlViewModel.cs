/*
 * Controls which estimated unknowns a result panel shows, based on the wrapped EstimationInfo's
 * estimation type and whether any points were used. SetupData sets six Show flags at construction
 * and again on each Refresh. This class holds no subscription to EstimationInfo, so the flags and
 * the Name notification only follow a changed result when Refresh is called.
 */
namespace GTransGUI.ViewModel;

public class EstimationInfoControlViewModel : ViewModelBase
{
    private IGTServiceProvider _serviceProvider;

    private EstimationInfo _info;
    private bool _showTranslationX;
    private bool _showTranslationY;
    private bool _showScaleX;
    private bool _showScaleY;
    private bool _showRotation;
    private bool _showAffinity;

    public EstimationInfoControlViewModel(IGTServiceProvider serviceProvider, EstimationInfo info)
    {
        _serviceProvider = serviceProvider;
        _info = info;
        SetupData();
    }

    public EstimationInfo EstimationInfo
    {
        get { return _info; }
    }

    /// <summary>
    /// With no result this returns the no-estimation text. Otherwise it formats the title resource
    /// with the localized name found under the enum name of the estimation type, so Helmert looks
    /// up the key "Helmert".
    /// </summary>
    public string Name
    {
        get
        {
            if (!HasResult)
            {
                return Properties.ResourceKeys.NoEstimation;
            }
            else
            {
                return string.Format(Properties.Resource.EstimationInfoTitle, Properties.ResourceKeys.ResourceManager.GetString(_info.EstimationType.ToString()));
            }
        }
    }

    /// <summary>
    /// A result counts only when at least one point was used. EstimationInfo.Clear sets NrUsed to
    /// 0, so after Clear and Refresh the panel reports no estimation.
    /// </summary>
    public bool HasResult
    {
        get { return _info.NrUsed > 0; }
    }

    public void Refresh()
    {
        SetupData();
        this.OnPropertyChanged(nameof(Name));
    }

    private void SetupData()
    {
        // With no used points every unknown is hidden, whatever the estimation type.
        if (_info.NrUsed == 0)
        {
            ShowTranslationX = false;
            ShowTranslationY = false;
            ShowScaleX = false;
            ShowScaleY = false;
            ShowRotation = false;
            ShowAffinity = false;
            return;
        }
        // Each type shows a larger set: Translation shows both translations, Unitary adds
        // rotation, Helmert adds a single scale, and Affine adds the second scale and affinity. A
        // type not listed here leaves the flags as they were set by the previous call.
        switch (_info.EstimationType)
        {
            case EstimateParameters.EstimationType.Identity:
                ShowTranslationX = false;
                ShowTranslationY = false;
                ShowScaleX = false;
                ShowScaleY = false;
                ShowRotation = false;
                ShowAffinity = false;
                break;
            case EstimateParameters.EstimationType.Translation:
                ShowTranslationX = true;
                ShowTranslationY = true;
                ShowScaleX = false;
                ShowScaleY = false;
                ShowRotation = false;
                ShowAffinity = false;
                break;
            case EstimateParameters.EstimationType.Unitary:
                ShowTranslationX = true;
                ShowTranslationY = true;
                ShowScaleX = false;
                ShowScaleY = false;
                ShowRotation = true;
                ShowAffinity = false;
                break;
            case EstimateParameters.EstimationType.Helmert:
                ShowTranslationX = true;
                ShowTranslationY = true;
                ShowScaleX = true;
                ShowScaleY = false;
                ShowRotation = true;
                ShowAffinity = false;
                break;
            case EstimateParameters.EstimationType.Affine:
                ShowTranslationX = true;
                ShowTranslationY = true;
                ShowScaleX = true;
                ShowScaleY = true;
                ShowRotation = true;
                ShowAffinity = true;
                break;

        }
    }

    public bool ShowTranslationX
    {
        set
        {
            if (_showTranslationX != value)
            {
                _showTranslationX = value;
                OnPropertyChanged(nameof(ShowTranslationX));
            }
        }
        get { return _showTranslationX; }
    }

    public bool ShowTranslationY
    {
        set
        {
            if (_showTranslationY != value)
            {
                _showTranslationY = value;
                OnPropertyChanged(nameof(ShowTranslationY));
            }
        }
        get { return _showTranslationY; }
    }

    /// <summary>
    /// With a single scale, as for Helmert, the label reads as a plain scale. Only when ScaleY is
    /// also shown, as for Affine, is it labelled as the X scale.
    /// </summary>
    public string ScaleXDisplay
    {
        get
        {
            if (!ShowScaleY)
            {
                return Properties.ResourceKeys.Scale;
            }
            else
            {
                return Properties.ResourceKeys.ScaleX;
            }
        }
    }

    public bool ShowScaleX
    {
        set
        {
            if (_showScaleX != value)
            {
                _showScaleX = value;
                OnPropertyChanged(nameof(ShowScaleX));
            }
        }
        get { return _showScaleX; }
    }

    public bool ShowScaleY
    {
        set
        {
            if (_showScaleY != value)
            {
                _showScaleY = value;
                OnPropertyChanged(nameof(ShowScaleY));
                // ScaleXDisplay is derived from this flag, so its change is raised here as well.
                OnPropertyChanged(nameof(ScaleXDisplay));
            }
        }
        get { return _showScaleY; }
    }

    public bool ShowRotation
    {
        set
        {
            if (_showRotation != value)
            {
                _showRotation = value;
                OnPropertyChanged(nameof(ShowRotation));
            }
        }
        get { return _showRotation; }
    }

    public bool ShowAffinity
    {
        set
        {
            if (_showAffinity != value)
            {
                _showAffinity = value;
                OnPropertyChanged(nameof(ShowAffinity));
            }
        }
        get { return _showAffinity; }
    }
}
