/*
 * A view model for one input point's X and Y. Both values live in a two-element array that Values
 * returns directly. The formatted strings use the user's extra plane digits plus the coordinate
 * system's X adjustment. When presenting is true, which is the default, the instance subscribes to
 * user-settings changes and re-raises its string notices on each change. ShallowCopy builds a copy
 * that does not subscribe.
 */
using GTransCLR;
using GTransGUI.ViewModel.Events;
using GTransGUI.ViewModel.Utilities;

namespace GTransGUI.ViewModel
{
    public class InputCoordinate : ViewModelBase, ISubscribeTo<UserSettingsChangedEvent>
    {
        private IGTServiceProvider _serviceProvider;
        private CoordinateSystem _coordinateSystem;
        private bool _used;
        private string _id;
        private int _index;
        private readonly double[] _v;

        public InputCoordinate(IGTServiceProvider serviceProvider, CoordinateSystem coordinateSystem, bool presenting = true)
        {
            this._serviceProvider = serviceProvider;
            this._coordinateSystem = coordinateSystem;
            // Copies made with presenting set to false never register for settings changes, so
            // Handle is never called on them.
            if (presenting)
                this._serviceProvider.Settings.UserSettings.AddSubscriber(this);
            // This array backs X and Y. Values returns this same array, so writing through Values
            // changes X and Y without any change notice.
            this._v = new double[2];
        }

        /// <summary>
        /// The copy gets X, Y, Index and Used in a new array and does not subscribe to settings. Id
        /// is not copied, so the copy's Id is null.
        /// </summary>
        public InputCoordinate ShallowCopy()
        {
            return new InputCoordinate(this._serviceProvider, this._coordinateSystem, false)
            {
                X = X,
                Y = Y,
                Index = Index,
                Used = Used
            };
        }

        public void Handle(UserSettingsChangedEvent e)
        {
            this.OnPropertyChanged("StrX");
            this.OnPropertyChanged("StrY");
        }

        public double[] Values
        {
            get
            {
                return this._v;
            }
        }

        public double X
        {
            get
            {
                return this._v[0];
            }
            set
            {
                // The comparison is exact, so assigning an equal value raises nothing. NaN never
                // equals itself, so assigning NaN always raises both notices.
                if (this._v[0] != value)
                {
                    this._v[0] = value;
                    this.OnPropertyChanged("X");
                    this.OnPropertyChanged("StrX");
                }
            }
        }

        public string StrX
        {
            get
            {
                var precision = this._serviceProvider.Settings.UserSettings.ExtraPrecisionPlane + this._coordinateSystem.CoordinateState.AdjustPrecisionX;
                return ConversionAndValidationUtilities.DistanceCoordinate(this.X, precision);
            }
        }

        public double Y
        {
            get
            {
                return this._v[1];
            }
            set
            {
                if (this._v[1] != value)
                {
                    this._v[1] = value;
                    this.OnPropertyChanged("Y");
                    this.OnPropertyChanged("StrY");
                }
            }
        }

        public string StrY
        {
            get
            {
                // StrY also uses AdjustPrecisionX, the same sum as StrX.
                var precision = this._serviceProvider.Settings.UserSettings.ExtraPrecisionPlane + this._coordinateSystem.CoordinateState.AdjustPrecisionX;
                return ConversionAndValidationUtilities.DistanceCoordinate(this.Y, precision);
            }
        }

        public string Id
        {
            get
            {
                return this._id;
            }
            set
            {
                if (value != this._id)
                {
                    this._id = value;
                    this.OnPropertyChanged("Id");
                }
            }
        }

        public int Index
        {
            get
            {
                return this._index;
            }
            set
            {
                if (this._index != value)
                {
                    this._index = value;
                    this.OnPropertyChanged("Index");
                }
            }
        }

        public bool Used
        {
            get
            {
                return this._used;
            }
            set
            {
                if (value != this._used)
                {
                    this._used = value;
                    this.OnPropertyChanged("Used");
                }
            }
        }
    }
}
