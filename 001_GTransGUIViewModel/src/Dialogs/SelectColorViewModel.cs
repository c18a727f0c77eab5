using GTransGUI.ViewModel;
using System.Windows;
using System.Windows.Media;
using ViewModelBaseCore;

namespace GTransGUI.ViewModel.Dialogs
{
    /// <summary>
    /// A <see cref="ModalDialogBase"/> for selecting a color.
    /// </summary>
    public class SelectColorViewModel : ModalDialogBase
    {
        private IGTServiceProvider _serviceProvider;
        private Color _selectedColor;
        /// <summary>
        /// The constructor.
        /// </summary>
        public SelectColorViewModel(IGTServiceProvider serviceProvider, Color currentColor)
        {
            _serviceProvider = serviceProvider;
            // Goes through the setter, so the initial colour also raises the change notification,
            // unless it equals the default colour.
            SelectedColor = currentColor;
        }

        /// <summary>
        /// Get or set the selected color.
        /// </summary>
        public Color SelectedColor
        {
            get{ return _selectedColor; }
            set
            {
                if(_selectedColor != value)
                {
                    _selectedColor = value;
                    OnPropertyChanged("SelectedColor", true);
                }
            }
        }

    }
}
