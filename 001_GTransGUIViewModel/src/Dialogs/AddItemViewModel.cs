/*
 * Shows one object in a titled dialog and allows OK unless the object's current status is Broken.
 */
namespace GTransGUI.ViewModel.Dialogs
{
	public class AddItemViewModel : ModalDialogBase
	{
		private GTransObjectViewModel _gtransObject;
		private string _title;

		public AddItemViewModel(GTransObjectViewModel gtransObject, string title = "")
		{
			SelectedItem = gtransObject;
			Title = title;
		}

		public string Title
		{
			get
			{
				return _title;
			}
			set
			{
				if (_title != value)
				{
					_title = value;
					OnPropertyChanged("Title", false);
				}
			}
		}

		public override bool IsOkEnabled
		{
			get
			{
				// Read from the item's status each time, so it assumes SelectedItem has been set.
				return SelectedItem.CurrentStatus != GTransObjectViewModel.ObjectStatus.Broken;
			}
		}
		public GTransObjectViewModel SelectedItem
		{
			get 
			{
				return _gtransObject;
			}
			set
			{
				if (_gtransObject != value)
				{
					_gtransObject = value;
					OnPropertyChanged("SelectedItem");
				}
			}
		}
	}

}
