/*
 * Asks the user for a single text value. The display texts are plain auto-properties and only
 * Parameter raises change notifications. CloseCommand raises RequestClose so a subscriber can
 * close the view, and nothing happens when nobody has subscribed.
 */
using MvvmDialogs;
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace GTransGUI.ViewModel.Dialogs
{
    public class GTransGetParameterViewModel : ModalDialogBase
    {
		private string _parameter;
		private RelayCommand _closeCommand;

		public GTransGetParameterViewModel()
        {
        }

		public string Caption { get; set; }
		public string Header { get; set; }
		public string PreMessage { get; set; }
		public string PostMessage { get; set; }
		public bool OkOnly { get; set; }

		public string Parameter
		{
			get
			{
				return _parameter;
			}
			set
			{
				if (_parameter != value)
				{
					_parameter = value;
					OnPropertyChanged("Parameter");
				}
			}
		}

		public ICommand CloseCommand
		{
			get
			{
				if (_closeCommand == null)
				{
					_closeCommand = new RelayCommand(
						(param) =>
						{
							OnRequestClose();
						}
						);
				}

				return _closeCommand;
			}
		}
		public event EventHandler RequestClose;

		private void OnRequestClose()
		{
			// Copying the delegate to a local first keeps the null check and the call on the same
			// handler list even if a subscriber detaches in between.
			EventHandler handler = this.RequestClose;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		#region Boilerplate code
		public event PropertyChangedEventHandler PropertyChanged;
		public bool? DialogResult { get; private set; }
        #endregion

    }
}
