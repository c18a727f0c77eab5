/*
 * Edits one angle held as text such as "0.0123 Deg". The constructor splits the original text into
 * a number part and a Deg or Gon unit. Every later change to either part rebuilds the combined
 * text and hands it to the GTransStringChanged delegate, and an empty number part is passed on as
 * null rather than as text. The indexer reports a missing value unless Optional is set, and
 * IsReadOnly and OkString are fixed at true.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace GTransGUI.ViewModel.CommonControls
{
    public class AngleViewModel: ViewModelBase
    {
        private GTransObjectViewModel _owner;
        private string _originalString;

        private string _angleType;
        private string _angle;

        private bool _optional;
        private AngleTypeEnum _angleTypeEnum;
        public enum AngleTypeEnum
        {
            Deg,
            Gon
        }

        /// <summary>
        /// Receives the rebuilt text after each change to the number or the unit; a null argument
        /// means the number part is empty.
        /// </summary>
        public delegate void GTransStringChangedDelegate(string newString);
        public GTransStringChangedDelegate GTransStringChanged { get; set; }

        public AngleViewModel(GTransObjectViewModel owner, string originalString)
        {
            _owner = owner;
            _originalString = originalString;
            // No handler can be attached to GTransStringChanged while the constructor runs, so the
            // refreshes that parsing triggers reach no one.
            Optional = false;
            ParseOriginalString(_originalString);
        }

        public GTransObjectViewModel Owner => _owner;

        public bool IsReadOnly => true;

        private void ParseOriginalString(string originalString)
        {
            // Ex. 0.0123 Deg
            if (string.IsNullOrEmpty(originalString))
            {
                // Deg is already the enum default, so this assignment changes nothing, and the
                // number part and unit text stay null.
                AngleType = AngleTypeEnum.Deg;
                return;
            }
            // Split with no arguments splits on whitespace, so the first token is the number or an
            // offset letter and the last token is the unit.
            var tokens = originalString.Split();
            string offset = tokens[0];
            _angleType = tokens[tokens.Length - 1];
            // A leading G offset token is refused. Otherwise the last four characters, a space and
            // the three-letter unit, are cut off to leave the number: "0.0123 Deg" leaves
            // "0.0123".
            if (offset.Equals("G", StringComparison.CurrentCultureIgnoreCase))
            {
                throw new Exception("Offset not supported");
            }
            // Set angle field:
            AngleString = originalString.Substring(0, originalString.Length - 4);
            if (_angleType.Equals("Deg", StringComparison.CurrentCultureIgnoreCase))
            {
                AngleType = AngleTypeEnum.Deg;
            }
            else if (_angleType.Equals("Gon", StringComparison.CurrentCultureIgnoreCase))
            {
                AngleType = AngleTypeEnum.Gon;
            }
            else
            {
                // Any unit other than Deg or Gon, in any letter case, ends the parse with an
                // exception after the number has already been stored.
                throw new Exception("Unknown angle type.");
            }
        }

        public bool OkString => true;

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

        public string AngleString
        {
            get => _angle;
            set
            {
                if (_angle != value)
                {
                    _angle = value;
                    // The refresh runs before the property notice, so the delegate gets the new
                    // text before bindings hear of the change.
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
                    // Keeps the unit text field naming the same unit as the enum.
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

        private void RefreshGTransString()
        {
            // Builds "number unit" from the enum name: "12.5" with Gon gives "12.5 Gon". An empty
            // or null number leaves the result null.
            string gTransString = null;
            string angleString = _angle;
            if (!string.IsNullOrEmpty(angleString))
            {
                gTransString =  angleString + " " + AngleType.ToString();
            }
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
                // An empty column name asks for all errors, and here that means the AngleString
                // check only.
                if (string.IsNullOrEmpty(columnName) || columnName == nameof(AngleString))
                {
                    if ((!Optional) && string.IsNullOrEmpty(AngleString))
                    {
                        errorMessage.Append("Must enter a value\n");
                    }
                }
                if (errorMessage.Length != 0)
                {
                    // Each message ends in a newline, so the last newline is cut. With no error
                    // the result is null.
                    return errorMessage.Remove(errorMessage.Length - 1, 1).ToString();
                }
                return null;
            }
        }
    }
}
