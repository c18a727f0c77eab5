/*
 * Pairs a source and a target input coordinate under a name. Replacing either coordinate or the
 * name raises a change notice.
 */
using GTransCLR;

namespace GTransGUI.ViewModel
{
    public class MatchedCoordinate : ViewModelBase
    {
        private InputCoordinate _fromCoordinate;
        private InputCoordinate _toCoordinate;
        private string _name;

        public MatchedCoordinate()
        {
        }
        public InputCoordinate FromCoordinate
        {
            get
            {
                return _fromCoordinate;
            }
            set
            {
                // The comparison is by reference, so a different InputCoordinate instance with
                // equal values still raises the notice.
                if (this._fromCoordinate != value)
                {
                    this._fromCoordinate = value;
                    OnPropertyChanged("FromCoordinate");
                }
            }
        }

        public InputCoordinate ToCoordinate
        {
            get
            {
                return _toCoordinate;
            }
            set
            {
                if (this._toCoordinate != value)
                {
                    this._toCoordinate = value;
                    OnPropertyChanged("ToCoordinate");
                }
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// This is true only when both coordinates exist and both are marked Used. No notice is
        /// raised for BothUsed, so bindings are not told when Used changes on either coordinate.
        /// </summary>
        public bool BothUsed
        {
            get
            {
                return FromCoordinate != null && ToCoordinate != null && FromCoordinate.Used && ToCoordinate.Used;
            }        
        }

        /// <summary>
        /// Every pair reports itself as valid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return true;
            }
        }
        
    }
}
