using System;
using System.Text;
using GTransSettings;
using System.Windows;
using MvvmDialogs;
using System.Windows.Input;
using GTransCLR;

namespace GTransGUI.ViewModel.Dialogs
{
    /// <summary>
    /// ViewModel for the dialog showing all settings used at startup or set by the user. 
    /// </summary>
    public class SettingsDialogViewModel : ModalDialogBase
    {
        /// <summary>
        /// The fields hold a working copy of the user settings for binding; SetValues refills them
        /// from the settings source.
        /// </summary>
        private IGTServiceProvider _serviceProvider;
        private ISettings _settings;
        private IUserSettings.LatLongPresentationEnum _latLongPresentation;
        private int _extraPrecisionHeight;
        private int _extraPrecisionPlane;
        private int _extraPrecisionCart;
        private int _extraPrecisionLatLong;
        private int _extraPrecisionOthers;
        private int _mapCoordinateSize;
        private int _mapTextSize;
        private int _maxNrIterationsEstimationPlane;
        private double _normalizedResidualsWarning;
        private string _username;
        private string _computer;

        private RelayCommand _resetUserSettingsCommand;

        /// <summary>
        /// Values are read once here and again only after a confirmed reset, so later changes to
        /// the settings source are not picked up while the dialog is open.
        /// </summary>
        public SettingsDialogViewModel(IGTServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
            _settings = serviceProvider.Settings;
            SetValues();
            _username = Environment.UserName;
            _computer = Environment.MachineName;
        }

        /// <summary>
        /// Goes through the property setters so each changed value raises a change notification;
        /// values equal to the current ones raise nothing.
        /// </summary>
        private void SetValues()
        {
            LatLongPresentation = _settings.UserSettings.LatLongPresentation;
            ExtraPrecisionLatLong = _settings.UserSettings.ExtraPrecisionLatLong;
            ExtraPrecisionHeight = _settings.UserSettings.ExtraPrecisionHeight;
            ExtraPrecisionPlane = _settings.UserSettings.ExtraPrecisionPlane;
            ExtraPrecisionCart = _settings.UserSettings.ExtraPrecisionCart;
            ExtraPrecisionOthers = _settings.UserSettings.ExtraPrecisionOthers;
            MapCoordinateSize = _settings.UserSettings.MapCoordinateSize;
            MapTextSize = _settings.UserSettings.MapTextSize;
            MaxNrIterationsEstimationPlane = _settings.UserSettings.EstimationPlaneMaxNrIterations;
            NormalizedResidualsWarning = _settings.UserSettings.EstimationPlaneNormalizedResidualsWarning;
        }

        /// <summary>
        /// Getter for the current active user name in the system.
        /// </summary>
        public string Username
        {
            get { return _username; }
        }

        /// <summary>
        /// Getter for the name of the current machine/computer.
        /// </summary>
        public string Computer
        {
            get { return _computer; }
        }

        /// <summary>
        /// The reset user setttings command that executes the code for resetting the values 
        /// of the user settings to the factory defaults
        /// </summary>
        public ICommand ResetUserSettingsCommand
        {
            get
            {
                // The command is created lazily on first access and then reused, so every binding
                // shares one instance.
                if (_resetUserSettingsCommand == null)
                {
                    // The can-execute predicate always returns true, so reset is always available.
                    _resetUserSettingsCommand = new RelayCommand(param => this.ResetUserSettings(),
                    param => true);
                }
                return _resetUserSettingsCommand;
            }
        }

        /// <summary>
        /// method called when the user is about to reset the settings
        /// provides a warning to te user that manually set settings will be removed.
        /// </summary>
        private void ResetUserSettings()
        {
            var vmdialog = new GTransMessageBoxViewModel()
            {
                Caption = Properties.ResourceKeys.Warning,
                Message = Properties.Resource.ResetUserSettingsWarning,
                Header = Properties.ResourceKeys.Message
            };

            if (_serviceProvider.DialogService.ShowDialog(this, vmdialog) == true)
            {
                // The reset goes to the shared settings object first, and SetValues then reads the
                // new defaults back into the dialog.
                _serviceProvider.Settings.ResetUserSettings();
                SetValues();
            }
        }

        /// <summary>
        /// Setting or getter for the general Latitude Loongitude Presentation between deg and deg,min,sec 
        /// but in a specific string format, both are based on ISO6709
        /// </summary>
        public IUserSettings.LatLongPresentationEnum LatLongPresentation
        {
            get { return _latLongPresentation; }
            set
            {
                // The equality guard keeps a value that is set to itself from raising a change
                // event.
                if (_latLongPresentation != value)
                {
                    _latLongPresentation = value;
                    OnPropertyChanged("LatLongPresentation", true);
                }
            }
        }
        /// <summary>
        /// Setting or getter for the string associated with the LatLongPresentation
        /// </summary>
        public string LatLongPresentationString
        {
            // This label and its tool tip are looked up by key name at run time, so renaming the
            // resource entry returns null here instead of failing at build time.
            get { return Properties.Resource.ResourceManager.GetString("SettingsLatLongPresentationString"); }
        }

        /// <summary>
        /// Setting or getter for the tool tip string associated with the LatLongPresentation
        /// </summary>
        public string LatLongPresentationToolTip
        {
            get { return Properties.Resource.ResourceManager.GetString("SettingsLatLongPresentationToolTip"); }
        }

        /// <summary>
        /// Getter for the extra height decimals to present in a result in the coordinate conversion grid, in addition to the original ones.
        /// </summary>
        public int ExtraPrecisionHeight
        {
            get { return _extraPrecisionHeight; }
            set
            {
                if (_extraPrecisionHeight != value)
                {
                    _extraPrecisionHeight = value;
                    OnPropertyChanged("ExtraPrecisionHeight", true);
                }
            }
        }
        /// <summary>
        /// Getter for the string associated with the ExtraPrecisionHeight
        /// </summary>
        public string ExtraPrecisionHeightString
        {
            get { return Properties.Resource.ResourceManager.GetString("SettingsExtraPrecisionHeightString"); }
        }

        /// <summary>
        /// Getter for the tool tip string associated with the ExtraHeight
        /// </summary>
        public string ExtraPrecisionHeightToolTip
        {
            get { return Properties.Resource.ResourceManager.GetString("SettingsExtraPrecisionHeightToolTip"); }
        }

        /// <summary>
        /// Getter for the extra plane decimals to present in a result in the coordinate conversion grid, in addition to the original ones.
        /// </summary>
        public int ExtraPrecisionPlane
        {
            get { return _extraPrecisionPlane; }
            set
            {
                if (_extraPrecisionPlane != value)
                {
                    _extraPrecisionPlane = value;
                    OnPropertyChanged("ExtraPrecisionPlane", true);
                }
            }
        }
        /// <summary>
        /// Getter for the string associated with the ExtraPrecisionPlane
        /// </summary>
        public string ExtraPrecisionPlaneString
        {
            get { return Properties.Resource.ResourceManager.GetString("SettingsExtraPrecisionPlaneString"); }
        }

        /// <summary>
        /// Getter for the tool tip string associated with the ExtraPrecisionPlane
        /// </summary>
        public string ExtraPrecisionPlaneToolTip
        {
            get { return Properties.Resource.ResourceManager.GetString("SettingsExtraPrecisionPlaneToolTip"); }
        }


        /// <summary>
        /// Getter for the extra catesian decimals to present in a result in the coordinate conversion grid, in addition to the original ones.
        /// </summary>
        public int ExtraPrecisionCart
        {
            get { return _extraPrecisionCart; }
            set
            {
                if (_extraPrecisionCart != value)
                {

                    _extraPrecisionCart = value;
                    OnPropertyChanged("ExtraPrecisionCart", true);
                }
            }
        }
        /// <summary>
        /// Getter for the string associated with the ExtraPrecisionCart
        /// </summary>
        public string ExtraPrecisionCartString
        {
            get { return Properties.Resource.ResourceManager.GetString("SettingsExtraPrecisionCartString"); }
        }

        /// <summary>
        /// Getter for the tool tip string associated with the ExtraPrecisionCart
        /// </summary>
        public string ExtraPrecisionCartToolTip
        {
            get { return Properties.Resource.ResourceManager.GetString("SettingsExtraPrecisionCartToolTip"); }
        }
         /// <summary>
        /// Getter for the extra lat/long decimals to present in a result in the coordinate conversion grid, in addition to the original ones.
        /// </summary>
        public int ExtraPrecisionLatLong
        {
            get { return _extraPrecisionLatLong; }
            set
            {
                if (_extraPrecisionLatLong != value)
                {

                    _extraPrecisionLatLong = value;
                    OnPropertyChanged("ExtraPrecisionLatLong", true);
                }
            }
        }
        /// <summary>
        /// Getter for the string associated with the ExtraPrecisionLatLong
        /// </summary>
        public string ExtraPrecisionLatLongString
        {
            get { return Properties.Resource.ResourceManager.GetString("SettingsExtraPrecisionLatLongString"); }
        }

        /// <summary>
        /// Getter for the tool tip string associated with the ExtraPrecisionLatLong
        /// </summary>
        public string ExtraPrecisionLatLongToolTip
        {
            get { return Properties.Resource.ResourceManager.GetString("SettingsExtraPrecisionLatLongToolTip"); }
        }
        /// <summary>
        /// Getter for the extra other decimals to present in a result in the coordinate conversion grid, in addition to the original ones.
        /// </summary>
        public int ExtraPrecisionOthers
        {
            get { return _extraPrecisionOthers; }
            set
            {
                if (_extraPrecisionOthers != value)
                {

                    _extraPrecisionOthers = value;
                    OnPropertyChanged("ExtraPrecisionOthers", true);
                }
            }
        }
        /// <summary>
        /// Getter for the string associated with the ExtraPrecisionOthers
        /// </summary>
        public string ExtraPrecisionOthersString
        {
            // Unlike the labels above, this and the following labels use the strongly typed
            // resource properties, so a missing entry fails at build time.
            get { return Properties.Resource.SettingsExtraPrecisionOthersString; }
        }

        /// <summary>
        /// Getter for the tool tip string associated with the ExtraPrecisionOthers
        /// </summary>
        public string ExtraPrecisionOthersToolTip
        {
            get { return Properties.Resource.SettingsExtraPrecisionOthersToolTip; }
        }

        /// <summary>
        /// Setting or getter for the max number of iterations when estimating a plane
        /// </summary>
        public int MaxNrIterationsEstimationPlane
        {
            get { return _maxNrIterationsEstimationPlane; }
            set
            {
                if (_maxNrIterationsEstimationPlane != value)
                {

                    _maxNrIterationsEstimationPlane = value;
                    OnPropertyChanged("MaxNrIterationsEstimationPlane", true);
                }
            }
        }

        /// <summary>
        /// Getter for the string associated with the MaxNrIterationsEstimationPlane
        /// </summary>
        public string MaxNrIterationsEstimationPlaneString
        {
            get { return Properties.Resource.SettingsMaxNrIterationsEstimationPlaneString; }
        }

        /// <summary>
        /// Getter for the tool tip string associated with the MaxNrIterationsEstimationPlane
        /// </summary>
        public string MaxNrIterationsEstimationPlaneToolTip
        {
            get { return Properties.Resource.SettingsMaxNrIterationsEstimationPlaneToolTip; }
        }

        /// <summary>
        /// Getter for the string associated with the NormalizedResidualsWarning
        /// </summary>
        public string NormalizedResidualsWarningString
        {
            get { return Properties.Resource.SettingsNormalizedResidualsWarningString; }
        }

        /// <summary>
        /// Getter for the tool tip string associated with the NormalizedResidualsWarning
        /// </summary>
        public string NormalizedResidualsWarningToolTip
        {
            get { return Properties.Resource.SettingsNormalizedResidualsWarningToolTip; }
        }

        /// <summary>
        /// Setter and getter for the limit for NormalizedResidualsWarning
        /// </summary>
        public double NormalizedResidualsWarning
        {
            get { return _normalizedResidualsWarning; }
            set
            {
                // An exact double comparison; any difference at all counts as a change and raises
                // the event.
                if (_normalizedResidualsWarning != value)
                {
                    _normalizedResidualsWarning = value;
                    OnPropertyChanged("NormalizedResidualsWarning", true);
                }
            }
        }

        /// <summary>
        /// Getter for the string associated with the MapCoordinateSize
        /// </summary>
        public string MapCoordinateSizeString
        {
            get { return Properties.Resource.SettingsMapCoordinateSizeString; }
        }

        /// <summary>
        /// Getter for the tool tip string associated with the MapCoordinateSize
        /// </summary>
        public string MapCoordinateSizeToolTip
        {
            get { return Properties.Resource.SettingsMapCoordinateSizeToolTip; }
        }

        /// <summary>
        /// Setter and getter for the point size of coordinates in the map handler (pixels)
        /// </summary>
        public int MapCoordinateSize
        {
            get { return _mapCoordinateSize; }
            set
            {
                if (_mapCoordinateSize != value)
                {
                    _mapCoordinateSize = value;
                    OnPropertyChanged("MapCoordinateSize", true);
                }
            }
        }

        /// <summary>
        /// Getter for the string associated with the MapTextSize
        /// </summary>
        public string MapTextSizeString
        {
            get { return Properties.Resource.SettingsMapTextSizeString; }
        }

        /// <summary>
        /// Getter for the tool tip string associated with the MapTextSize
        /// </summary>
        public string MapTextSizeToolTip
        {
            get { return Properties.Resource.SettingsMapTextSizeToolTip; }
        }

        /// <summary>
        /// Setter and getter for the text size of coordinates presented in the map handler (pixels)
        /// </summary>
        public int MapTextSize
        {
            get { return _mapTextSize; }
            set
            {
                if (_mapTextSize != value)
                {
                    _mapTextSize = value;
                    OnPropertyChanged("MapTextSize", true);
                }
            }
        }
    }
}
