using Properties;

using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace GTransGUI.ViewModel.Dialogs
{
    /// <summary>
    /// View Model definition for a generit progress bar. 
    /// </summary>
    public class GTransProgressBarViewModel : ModalDialogBase
    {
        private BackgroundWorker _worker;
        private RelayCommand _cancelCommand;

        private string _message;
        private bool _cancelEnabled;

        /// <summary>
        /// GTransProgressBarViewModel Constructor
        /// </summary>
        /// <param name="worker">BackgroundWorker object in charge of the background process while this dialog is active</param>
        public GTransProgressBarViewModel(BackgroundWorker worker)
        {
            CancelEnabled = false;
            _worker = worker;
            Message = string.Empty;
        }
        /// <summary>
        /// Triggers the background process by starting BackgroundWorker object. REturns immediately and enabled cancel button.
        /// Dialog control should check the state of the DialogResult to determine when Process is amen to close automatically
        /// </summary>
        /// <param name="argument">Argument to pass to process running in BackgroundWorker's DoWork</param>
        public void StartProcess(object argument)
        {
            // RunWorkerAsync throws InvalidOperationException when the worker is already busy.
            // This guard makes a repeated call harmless.
            if (!_worker.IsBusy)
            {
                _worker.RunWorkerAsync(argument);
            }

            // The cancel button is enabled only while the worker is running. If the worker was
            // already busy before this call, it stays enabled.
            CancelEnabled = _worker.IsBusy;
        }
        /// <summary>
        /// Allows external classes to cancel the progress bar background process
        /// </summary>
        public void CancelProcess()
        {
            Message = "Canceling";
            // An empty property name in a PropertyChanged notification tells bindings that every
            // property changed.
            OnPropertyChanged("", refreshView: true);

            // CancelAsync only sets CancellationPending, and DoWork has to check that flag to
            // stop. IsClosed is set straight away without waiting for the worker to finish.
            // CancelAsync throws if the worker does not support cancellation.
            _worker.CancelAsync();
            IsClosed = true;
        }

        /// <summary>
        /// Gets command to cancel progress bar dialog.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    // CanExecute is tied to CancelEnabled, so the cancel button stays disabled
                    // until StartProcess has started the worker.
                    _cancelCommand = new RelayCommand(
                        param => this.OnRequestCancel(),
                        param => CancelEnabled);
                }

                return _cancelCommand;
            }
        }
        private void OnRequestCancel()
        {
            CancelProcess();
        }

        /// <summary>
        /// Gets or sets the progress bar caption
        /// </summary>
        public string Caption { get; set; }
        /// <summary>
        /// Gets or sets the progress bar title
        /// </summary>
        public string Header { get; set; }
        /// <summary>
        /// Gets or sets the progress bar message
        /// </summary>
        public string Message
        {
            get { return _message; }
            set
            {
                // Notification is raised only when the value actually changes, so setting the same
                // value again does not refresh the view.
                if (_message != value)
                {
                    _message = value;
                    OnPropertyChanged("Message", refreshView: true);
                }
            }
        }
        /// <summary>
        /// Gets or sets control to enable cancel button
        /// </summary>
        public bool CancelEnabled
        {
            get { return _cancelEnabled; }
            set
            {
                if (_cancelEnabled != value)
                {
                    _cancelEnabled = value;
                    OnPropertyChanged("CancelEnabled", refreshView: true);
                }
            }
        }
    }

}
