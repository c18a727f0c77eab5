/*
 * Holds the About dialog's texts, formatted once in the constructor from resources and the
 * application version.
 */
using System;

namespace GTransGUI.ViewModel.Dialogs
{
	public class GTransAboutViewModel : ModalDialogBase
	{
		private string _aboutHeader;
		private string _aboutCopyright;
		private string _aboutLink;
	
		public GTransAboutViewModel(IGTServiceProvider serviceProvider)
		{
			_aboutHeader = string.Format(Properties.Resource.AboutDlgHeader, serviceProvider.Settings.AppSettings.Version);
			int year = 2024;
			_aboutCopyright = string.Format(Properties.Resource.AboutDlgCopyright, year);
			_aboutLink = Properties.Resource.AboutDlgLink;
		}
		public string AboutHeader
		{
			get
			{
				return _aboutHeader;
			}
		}

		public string AboutCopyright
		{
			get
			{
				return _aboutCopyright;
			}
		}

		public string AboutLink
		{
			get
			{
				return _aboutLink;
			}
		}
	}

}
