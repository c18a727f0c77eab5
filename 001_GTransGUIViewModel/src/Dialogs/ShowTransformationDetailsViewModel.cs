using GTransCLR;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace GTransGUI.ViewModel.Dialogs
{
    /// <summary>
    /// ViewModel for the dialog showing the error and the report of a conversion. 
    /// </summary>
    public class ShowTransformationDetailsViewModel : ModalDialogBase
    {
        /// <summary>
        /// Shows the error and the JSON report of one conversion.
        /// </summary>
        private IGTServiceProvider _serviceProvider;
        private string _json;
        private TreeViewItem _jsonTree;
        private string _errorMessage;
        private List<string> _warnings;
        private ConversionInformation _conversionInformation;

        /// <summary>
        /// conversionInformation must not be null, since it is dereferenced at once.
        /// </summary>
        public ShowTransformationDetailsViewModel(IGTServiceProvider serviceProvider, ConversionInformation conversionInformation)
        {
            _serviceProvider = serviceProvider;
            
            _conversionInformation = conversionInformation;
            // The text report is stored directly in the field, so setting it here raises no change
            // event; JsonTree and Warnings are left unset.
            _json = _conversionInformation.JsonReport;
            // show the error message
            if (_conversionInformation.Error == null || string.IsNullOrEmpty(_conversionInformation.Error.Error))
            {
                ErrorMessage = Properties.ResourceKeys.NoError;
            }
            else
            {
                // The raw library error code is translated into a readable message before it is
                // shown.
                ErrorMessage = _serviceProvider.GTransUtilities.TranslateGTransLibCode(_conversionInformation.Error.Error);
            }
        }
        /// <summary>
        /// Getter for the overall error message after a conversion.
        /// </summary>
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                if (_errorMessage != value)
                {
                    _errorMessage = value;
                    OnPropertyChanged(nameof(ErrorMessage), true);
                }
            }
        }

        /// <summary>
        /// Getter for a list of warning messages after a conversion.
        /// </summary>
        public List<string> Warnings
        {
            get { return _warnings; }
            set
            {
                // Reference comparison: assigning a new list with the same contents still raises
                // the event.
                if (_warnings != value)
                {
                    _warnings = value;
                    OnPropertyChanged(nameof(Warnings), true);
                }
            }
        }
      
        /// <summary>
        /// Gives the copy of the JSON messages in a tree form (different from the version with text).
        /// </summary>
        public TreeViewItem JsonTree
        {
            get { return _jsonTree; }
            set
            {
                if (_jsonTree != value)
                {
                    _jsonTree = value;
                    OnPropertyChanged(nameof(JsonTree), true);
                }
            }
        }

        /// <summary>
        /// Gives the copy of the JSON messages in text form (different from the version with three view instance!).
        /// </summary>
        public string JsonString
        {
            get { return _json; }
            set
            {
                if (_json != value)
                {
                    _json = value;
                    OnPropertyChanged(nameof(JsonString), true);

                }
            }
        }


    }
}
