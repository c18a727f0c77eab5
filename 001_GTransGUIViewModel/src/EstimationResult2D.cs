/*
 * Holds one point's 2D residual vector (VX, VY), its standard uncertainty and its normalized
 * residual, and gives each as a formatted string. Every string uses the same precision: the user's
 * extra plane digits plus the coordinate system's X adjustment. Setting a value raises change
 * notices for both the number and its string. Length and Angle are set only by Refresh, so callers
 * must call Refresh after changing VX or VY. The instance subscribes to user-settings changes in
 * its constructor, and each such change re-raises some string notices and re-checks the warning
 * flag against the settings threshold.
 */
using GTransCLR;
using GTransGUI.ViewModel.Events;
using GTransGUI.ViewModel.Utilities;
using System;

namespace GTransGUI.ViewModel
{
    public class EstimationResult2D : ViewModelBase, ISubscribeTo<UserSettingsChangedEvent>
    {
        private IGTServiceProvider _serviceProvider;
        private CoordinateSystem _coordinateSystem;
        private double _vx;
        private double _vy;
        private double _length;
        private double _angle;
        private double _stdUncertainty;
        private double _normalizedResidual;
        // Calculated based on e.g. normalized residuals...
        private bool _hasWarning;

        public EstimationResult2D(IGTServiceProvider serviceProvider, CoordinateSystem coordinateSystem)
        {
            _serviceProvider = serviceProvider;
            _coordinateSystem = coordinateSystem;
            // Registers this instance so that Handle runs whenever the user settings change.
            _serviceProvider.Settings.UserSettings.AddSubscriber(this);
            _hasWarning = false;
        }

        public IGTServiceProvider ServiceProvider
        {
            get
            {
                return _serviceProvider;
            }
        }

        public double VX
        {
            get
            {
                return _vx;
            }
            set
            {
                if (_vx != value)
                {
                    _vx = value;
                    OnPropertyChanged("VX");
                    OnPropertyChanged("StrVX");
                }
            }
        }

        public string StrVX
        {
            get
            {
                // StrVY, StdUncertaintyStr, NormalizedResidualStr and StrLength all add
                // AdjustPrecisionX, the X adjustment, to the user's extra digits, just as this
                // getter does.
                var precision = _serviceProvider.Settings.UserSettings.ExtraPrecisionPlane + _coordinateSystem.CoordinateState.AdjustPrecisionX;
                return ConversionAndValidationUtilities.DistanceCoordinate(VX, precision);
            }
        }

        public double VY
        {
            get
            {
                return _vy;
            }
            set
            {
                if (_vy != value)
                {
                    _vy = value;
                    OnPropertyChanged("VY");
                    OnPropertyChanged("StrVY");
                }
            }
        }

        public string StrVY
        {
            get
            {
                var precision = _serviceProvider.Settings.UserSettings.ExtraPrecisionPlane + _coordinateSystem.CoordinateState.AdjustPrecisionX;
                return ConversionAndValidationUtilities.DistanceCoordinate(VY, precision);
            }
        }

        public double StdUncertainty
        {
            get
            {
                return _stdUncertainty;
            }
            set
            {
                if (_stdUncertainty != value)
                {
                    _stdUncertainty = value;
                    OnPropertyChanged("StdUncertainty");
                    OnPropertyChanged("StdUncertaintyStr");
                }
            }
        }

        public string StdUncertaintyStr
        {
            get
            {
                var precision = _serviceProvider.Settings.UserSettings.ExtraPrecisionPlane + _coordinateSystem.CoordinateState.AdjustPrecisionX;
                return ConversionAndValidationUtilities.DistanceCoordinate(StdUncertainty, precision);
            }
        }

        public double NormalizedResidual
        {
            get
            {
                return _normalizedResidual;
            }
            set
            {
                if (_normalizedResidual != value)
                {
                    _normalizedResidual = value;
                    // The warning flag is updated before the notices go out, so a listener on
                    // NormalizedResidual already reads the current HasWarning.
                    UpdateWarningStatus();
                    OnPropertyChanged("NormalizedResidual");
                    OnPropertyChanged("NormalizedResidualStr");
                }
            }
        }

        public string NormalizedResidualStr
        {
            get
            {
                var precision = _serviceProvider.Settings.UserSettings.ExtraPrecisionPlane + _coordinateSystem.CoordinateState.AdjustPrecisionX;
                return ConversionAndValidationUtilities.DistanceCoordinate(NormalizedResidual, precision);
            }
        }

        private void UpdateWarningStatus()
        {
            // The comparison is strictly greater. With a threshold of 3.0, a residual of 3.0 gives
            // no warning and 3.1 gives a warning.
            if (NormalizedResidual > _serviceProvider.Settings.UserSettings.EstimationPlaneNormalizedResidualsWarning)
            {
                HasWarning = true;
            }
            else
            {
                HasWarning = false;
            }
        }

        public bool HasWarning
        {
            get
            {
                return _hasWarning;
            }
            set
            {
                if (_hasWarning != value)
                {
                    _hasWarning = value;
                    OnPropertyChanged("HasWarning");
                }
            }
        }

        /// <summary>
        /// Length and Angle are not recomputed when VX or VY are set. Until this runs, Length,
        /// StrLength and Angle keep their old values.
        /// </summary>
        public void Refresh()
        {
            Angle = CalcAngle;
            Length = CalcLength;
        }

        public void Handle(UserSettingsChangedEvent e)
        {
            // Only the strings for VX, VY and Length are re-raised here. UpdateWarningStatus then
            // applies the threshold again, because the threshold may have changed.
            OnPropertyChanged("StrVX", false);
            OnPropertyChanged("StrVY", false);
            OnPropertyChanged("StrLength", false);
            UpdateWarningStatus();
        }

        public double Length
        {
            get
            {
                return _length;
            }
            // The setter is private, so Length changes only through Refresh.
            private set
            {
                if (_length != value)
                {
                    _length = value;
                    OnPropertyChanged("Length");
                    OnPropertyChanged("StrLength");
                }
            }
        }

        public string StrLength
        {
            get
            {
                var precision = _serviceProvider.Settings.UserSettings.ExtraPrecisionPlane + _coordinateSystem.CoordinateState.AdjustPrecisionX;
                return ConversionAndValidationUtilities.DistanceCoordinate(Length, precision);
            }
        }

        public double Angle
        {
            get
            {
                return _angle;
            }
            private set
            {
                if (_angle != value)
                {
                    _angle = value;
                    OnPropertyChanged("Angle");
                }
            }
        }

        private double CalcLength
        {
            get
            {
                // This is the Euclidean length: VX = 3 and VY = 4 give 5.
                return Math.Sqrt(VX * VX + VY * VY);
            }
        }

        // calculates the angle in degrees from up direction (up is 0 and right is 90 etc.)
        private double CalcAngle
        {
            get
            {
                // Atan2 takes VX as its first argument, so the angle turns from +Y toward +X.
                // VX=1, VY=0 gives 90; VX=0, VY=-1 gives 180; VX=-1, VY=0 gives -90. Results
                // therefore lie in (-180, 180].
                return (180.0 / Math.PI) * Math.Atan2(VX, VY);
            }
        }
    }
}
