/*
 * Shows a list of imported coordinate conversions for review. A tree view model is built for each
 * conversion up front and stored under the conversion's name, so picking a name only swaps in a
 * tree that already exists. It implements the modal dialog interface itself, with an OK command
 * that sets the result and closes the dialog.
 */
using GTransCLR;
using GTransGUI.ViewModel.CommonControls;
using System.Collections.Generic;
using System.Windows.Input;

namespace GTransGUI.ViewModel.Dialogs
{
    public class ReviewAndStoreImportedConversionsViewModel : ViewModelBase, MvvmDialogs.IModalDialogViewModel
    {
        string _selectedCoordinateConversion;
        private bool? _isClosed;
        private RelayCommand _okClickedCommand;
        /// <summary>
        /// Keyed by conversion name. Two conversions with the same name make the dictionary Add in
        /// the constructor throw.
        /// </summary>
        Dictionary<string, CoordinateConversionTreeViewVM> _treeViews;

        public List<CoordinateConversion> CoordinateConversions { get; private set; }
        public int NumberOfConversions { get { return CoordinateConversions.Count; } }
        /// <summary>
        /// The value must be the name of one of the conversions, since a null or unknown name makes
        /// the dictionary lookup throw. The setter also raises the changes for the display name and
        /// the tree, because the tree property is a plain auto-property that raises none of its
        /// own.
        /// </summary>
        public string SelectedCoordinateConversion { get { return _selectedCoordinateConversion; } set { _selectedCoordinateConversion = value; SelectedCoordinateConversionTreeViewModel = _treeViews[value]; OnPropertyChanged(nameof(SelectedConversionName)); OnPropertyChanged(); OnPropertyChanged(nameof(SelectedCoordinateConversionTreeViewModel)); } }

        public ReviewAndStoreImportedConversionsViewModel(List<CoordinateConversion> conversions, GTransViewModelService viewModelService)
        {
            CoordinateConversions = conversions;
            _treeViews = new();

            foreach (CoordinateConversion conversion in CoordinateConversions)
            {
                // The same operator view model is passed as both arguments of the tree view model.
                CoordinateOperatorViewModel vModel = GenerateViewModels.Apply(conversion, viewModelService);
                _treeViews.Add(conversion.Name,new CoordinateConversionTreeViewVM(vModel, vModel));
            }
        }

        public string SelectedConversionName 
        { 
            get 
            { 
                if(SelectedCoordinateConversion != null)
                {
                    return SelectedCoordinateConversion;
                }
                // Shown until a conversion is picked.
                return Properties.ResourceKeys.CoordinateConversionNotSelected;
            }
        }
        
        public CoordinateConversionTreeViewVM SelectedCoordinateConversionTreeViewModel { get;  set; }


        #region IModalDialogVM

        public bool? DialogResult { get; set; }
        public ICommand OkClickedCommand
        {
            get
            {
                if (_okClickedCommand == null)
                {
                    _okClickedCommand = new RelayCommand(param => OkClicked());
                }
                return _okClickedCommand;
            }
        }

        public bool? IsClosed
        {
            get
            {
                return _isClosed;
            }
            set
            {
                if (_isClosed != value)
                {
                    _isClosed = value;
                    OnPropertyChanged();
                }
            }
        }

        #endregion


        private void OkClicked()
        {
            // DialogResult is set first, so it already holds true when the IsClosed change is
            // raised.
            DialogResult = true;
            IsClosed = true;
        }
    }


}
