/*
 * Edits a central meridian held as text made of an offset letter, a value and a Deg or Gon unit,
 * such as "G 3 Deg". For non-empty text, the constructor splits the original text, stores the
 * value through AngleString and records the unit. Each later edit of the value or the unit
 * rebuilds the full text and passes it to GTransStringChanged. The offset is taken from the first
 * token of the edited value: S stays S, and anything else becomes G. The indexer reports a missing
 * value unless Optional is set.
 */
using System;
using System.Text;

namespace GTransGUI.ViewModel.CommonControls
{
    public class CentralMeridianViewModel: ViewModelBase
    {
        private GTransObjectViewModel _owner;
        private string _originalString;

        /// <summary>
        /// This is the offset letter written at the front of the rebuilt text. It stays null after
        /// empty original text until AngleString is set.
        /// </summary>
        private string _offset;
        private string _angleType;
        private string _angle;

        private bool _optional;
        private AngleTypeEnum _angleTypeEnum;
        public enum AngleTypeEnum
        {
            Deg,
            Gon
        }

        public delegate void GTransStringChangedDelegate(string newString);
        public GTransStringChangedDelegate GTransStringChanged { get; set; }

        public CentralMeridianViewModel(GTransObjectViewModel owner, string originalString)
        {
            _owner = owner;
            _originalString = originalString;
            Optional = false;
            ParseOriginalString(_originalString);
        }

        public GTransObjectViewModel Owner => _owner;

        public bool IsReadOnly => true;

        private void ParseOriginalString(string originalString)
        {
            // Ex. G 3 Deg
            if (string.IsNullOrEmpty(originalString))
            {
                // Empty input starts with an empty angle in degrees, matching the default AngleType.
                _angle = string.Empty;
                _angleType = "Deg";
                return;
            }
            var tokens = originalString.Split();
            _offset = tokens[0];
            // The unit token is stored before AngleString is set, so the refresh that the setter
            // triggers already uses the parsed unit text as written.
            _angleType = tokens[tokens.Length - 1];
            // With a G offset, the first two characters ("G ") and the last four (" Deg" or "
            // Gon") are cut. "G 3 Deg" has length 7, so Substring(2, 1) leaves "3".
            if (_offset.Equals("G", StringComparison.CurrentCultureIgnoreCase))
            {
                AngleString = originalString.Substring(2, originalString.Length - 2 - 4);
            }
            else
            {
                // Any other first token stays in the value: "S 3 Deg" leaves "S 3", and the
                // AngleString setter then takes S as the offset.
                AngleString = originalString.Substring(0, originalString.Length - 4);
            }
            if (_angleType.Equals("Deg", StringComparison.CurrentCultureIgnoreCase))
            {
                // The enum field is written directly rather than through the AngleType setter, so
                // no further refresh or property notice happens here.
                _angleTypeEnum = AngleTypeEnum.Deg;
            }
            else if (_angleType.Equals("Gon", StringComparison.CurrentCultureIgnoreCase))
            {
                _angleTypeEnum = AngleTypeEnum.Gon;
            }
            else
            {
                throw new Exception("Unknown angle type.");
            }
        }

        public bool OkString => true;

        public string AngleString
        {
            get => _angle;
            set
            {
                if (_angle != value)
                {
                    _angle = value;
                    // Only the first whitespace token decides the offset: "S 3" gives S, while
                    // "3", "G 3" or an empty value give G.
                    string[] tokens = _angle.Split();
                    _offset = tokens[0];
                    if (_offset.Equals("S", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _offset = "S";
                    }
                    else
                    {
                        _offset = "G";
                    }
                    RefreshGTransString();
                    OnPropertyChanged(nameof(AngleString), true);
                }
            }
        }

        public AngleTypeEnum AngleType
        {
            get => _angleTypeEnum;
            set
            {
                if (_angleTypeEnum != value)
                {
                    _angleTypeEnum = value;
                    switch (AngleType)
                    {
                        case AngleTypeEnum.Deg:
                            _angleType = "Deg";
                            break;
                        case AngleTypeEnum.Gon:
                            _angleType = "Gon";
                            break;
                        default:
                            throw new Exception("Unknown angle type");
                    }
                    RefreshGTransString();
                    OnPropertyChanged(nameof(AngleType), true);
                }
            }
        }

        public bool Optional
        {
            get => _optional;
            set
            {
                if (_optional != value)
                {
                    _optional = value;
                    OnPropertyChanged(nameof(Optional), true);
                }
            }
        }

        private void RefreshGTransString()
        {
            string angleString = _angle;
            // A leading G or S is dropped together with the character after it. Math.Min keeps
            // Substring in range for a one-character value such as "S", which leaves an empty
            // string.
            if (_angle.StartsWith("G", StringComparison.CurrentCultureIgnoreCase))
            {
                angleString = _angle.Substring(Math.Min(2, _angle.Length));
            }
            if (_angle.StartsWith("S", StringComparison.CurrentCultureIgnoreCase))
            {
                angleString = _angle.Substring(Math.Min(2, _angle.Length));
            }
            // The offset always comes first: "S 3" with unit Deg becomes "S 3 Deg", and "3"
            // becomes "G 3 Deg".
            string gTransString = _offset + " " + angleString + " " + _angleType;
            if (GTransStringChanged != null)
            {
                GTransStringChanged(gTransString);
            }
        }

        public override string this[string columnName]
        {
            get
            {
                StringBuilder errorMessage = new StringBuilder();
                if (string.IsNullOrEmpty(columnName) || columnName == nameof(AngleString))
                {
                    if ((!Optional) && string.IsNullOrEmpty(AngleString))
                    {
                        errorMessage.Append("Must enter a value\n");
                    }
                }
                if (errorMessage.Length != 0)
                {
                    // The trailing newline is removed. With no message the result is null.
                    return errorMessage.Remove(errorMessage.Length - 1, 1).ToString();
                }
                return null;
            }
        }
    }
}
