/*
 * Base view model for modal dialogs. It holds the DialogResult and IsClosed pair used to close a
 * dialog and return its outcome, and offers an OK command that sets both. Subclasses can override
 * IsOkEnabled to control whether OK can run, and only subclasses can change IsReadOnly.
 */
using GTransGUI.ViewModel.Dialogs;
using MathNet.Numerics.LinearAlgebra;
using MvvmDialogs;
using System.Windows.Input;

namespace GTransGUI.ViewModel.Dialogs
{
    public class ModalDialogBase : ViewModelBase, MvvmDialogs.IModalDialogViewModel
    {
        private bool? _isClosed;
        private RelayCommand _okClickedCommand;
        private bool _isReadOnly;


        #region IModalDialogVM

        public bool? DialogResult { get; set; }

        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            // The change is raised on every set, even when the value is the same.
            protected set { _isReadOnly = value; OnPropertyChanged(nameof(IsReadOnly)); }
        }

        public string Name { get; set; }

        public ICommand OkClickedCommand
        {
            get
            {
                if (_okClickedCommand == null)
                {
                    _okClickedCommand = new RelayCommand(param => OkClicked(), param => IsOkEnabled);
                }
                return _okClickedCommand;
            }
        }

        public virtual bool IsOkEnabled { get { return true; } }

        /// <summary>
        /// Null until the dialog is closed through one of the commands.
        /// </summary>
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
            // DialogResult is set before IsClosed, so the result is in place when the close is
            // raised.
            DialogResult = true;
            IsClosed = true;
        }

    }
}
