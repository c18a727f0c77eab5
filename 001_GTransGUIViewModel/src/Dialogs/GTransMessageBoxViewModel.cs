using System;
using System.Windows.Input;

namespace GTransGUI.ViewModel.Dialogs
{
    /// <summary>
    /// View model definition for the Generic Message Dialog
    /// </summary>
    public class GTransMessageBoxViewModel : ModalDialogBase
    {
        /// <summary>
        /// Created on first read of CloseCommand and reused after that, so every binding gets the
        /// same command instance.
        /// </summary>
        private RelayCommand _closeCommand;

        /// <summary>
        /// GTransMessageBoxViewModel Constructor
        /// </summary>
        public GTransMessageBoxViewModel()
        {

        }
        /// <summary>
        /// Gets or set the title for this dialog
        /// </summary>
        public string Caption { get; set; }
        /// <summary>
        /// Gets or sets the Header of this dialog
        /// </summary>
        public string Header { get; set; }
        /// <summary>
        /// Gets or sets the main message to show in this dialog
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// Gets or sets flag indicating if the dialog should only present an "OK' button
        /// </summary>
        public bool OkOnly { get; set; }
        /// <summary>
        /// Gets the command to execute on the OK button click
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                {
                    _closeCommand = new RelayCommand(param => this.OnRequestClose());
                }

                return _closeCommand;
            }
        }

        /// <summary>
        /// Event to send signal to close this dialog
        /// </summary>
        public event EventHandler RequestClose;
        /// <summary>
        /// Raises RequestClose. If nothing has subscribed, nothing happens, so the view has to
        /// subscribe for the dialog to close.
        /// </summary>
        private void OnRequestClose()
        {
            // Copying the delegate to a local means a handler removed between the null check and
            // the call cannot cause a null invocation.
            EventHandler handler = this.RequestClose;
            if (handler != null)
            {
                handler(this, EventArgs.Empty); 
            }
        }
        /// <summary>
        /// Event to  request the property of this class to refresh
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Gets the status of the dialog when closed.  is true when closed by hitting "OK" button
        /// </summary>
        public bool? DialogResult
        {
            get;
            private set;
        }
    }
}
