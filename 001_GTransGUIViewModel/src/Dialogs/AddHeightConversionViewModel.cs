/*
 * Builds a new coordinate conversion that adds a height conversion to an existing one. The user
 * picks a height system on the from side, the to side, or both. Setup copies the original
 * conversion's systems and loads the height names for each side whose coordinate type supports
 * height. Changing UseBestMethod or either selected height name calls UpdateChains, which rebuilds
 * the candidate chains, selects the first one and refreshes the derived properties. OK generates
 * the conversion from the selected chain on a BackgroundWorker while a progress dialog is shown,
 * and GetHeightConversionResult then returns it.
 */
using GTransCLR;
using GTransGUI.ViewModel.Utilities;
using MvvmDialogs;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace GTransGUI.ViewModel.Dialogs
{
	public class AddHeightConversionViewModel : ModalDialogBase
	{
		private BackgroundWorker _backgroundWorker;
		private IGTServiceProvider _serviceProvider;
		private CoordinateConversionViewModel _coordinateConversionVM;
		private HeightConversionUtils _heightConversionUtils;
		private CoordinateSystem _fromCoordinateSystem;
		private CoordinateSystem _toCoordinateSystem;
		private CoordinateConversionChainViewModel _selectedCoordinateConversionChainViewModel;
		private CoordinateConversionChainViewModel[] _allChains;
		private string[] _fromHeightNames;
		private string[] _toHeightNames;
		private string _selectedFromHeightName;
		private string _selectedToHeightName;
		private bool _useBestMethod;
		private GTransProgressBarViewModel _progressBar;

		/// <summary>
		/// Written on the worker thread by worker_DoWork and stays null until OK has run.
		/// </summary>
		private CoordinateConversionViewModel _resultConversion;

		public AddHeightConversionViewModel(CoordinateConversionViewModel coordinateConversionVM, IGTServiceProvider serviceProvider)
		{
			_serviceProvider = serviceProvider;
			_heightConversionUtils = new HeightConversionUtils(serviceProvider);
			_coordinateConversionVM = coordinateConversionVM;
			// Setup must run before UseBestMethod is set, because UpdateChains reads the height
			// names and systems it fills in.
			Setup();

			// need to set UseBestMethod to tigger update chains in right order
			UseBestMethod = false;
			// The field starts false, so only this assignment changes the value and runs
			// UpdateChains on the best-method path. No height name is selected yet, so when either
			// side has names CanCompute is false and the chains start out cleared.
			UseBestMethod = true;
			OnPropertyChanged("UseBestMethod");
		}

		/// <summary>
		/// Returns false when neither side has a reference system, or when an enabled side yields
		/// no height names. A disabled side keeps a null names array, which CanCompute reads as "no
		/// selection needed on this side".
		/// </summary>
		private bool Setup()
		{
			_fromCoordinateSystem = _coordinateConversionVM.FromCoordinateSystem;
			_toCoordinateSystem = _coordinateConversionVM.ToCoordinateSystem;

			if( FromCoordinateReferenceSystem == null && ToCoordinateReferenceSystem == null)
			{
				return false;
			}

			// get height names for from and to systems
			if( IsFromHeightEnabled)
			{
				FromHeightNames = _heightConversionUtils.HeightNames(FromCoordinateReferenceSystem);
				if( FromHeightNames == null || FromHeightNames.Length == 0)
				{
					return false;
				}
			}
			if( IsToHeightEnabled)
			{
				ToHeightNames = _heightConversionUtils.HeightNames(ToCoordinateReferenceSystem);
				if( ToHeightNames == null || ToHeightNames.Length == 0)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Worked out from the from system's coordinate type on every read, so it follows whatever
		/// Setup last copied into _fromCoordinateSystem.
		/// </summary>
		public bool IsFromHeightEnabled
		{
			get
			{
				return HeightConversionUtils.IsCoordinateTypeHeightEnabled(_fromCoordinateSystem);
			}

		}
		public bool IsToHeightEnabled
		{
			get
			{
				return HeightConversionUtils.IsCoordinateTypeHeightEnabled(_toCoordinateSystem);
			}

		}

		public CoordinateConversionChainViewModel SelectedCoordinateConversionChainViewModel
		{
			get
			{
				return _selectedCoordinateConversionChainViewModel;
			}
			set
			{
				if( _selectedCoordinateConversionChainViewModel != value)
				{
					_selectedCoordinateConversionChainViewModel = value;
					OnPropertyChanged("SelectedCoordinateConversionChainViewModel");
				}
			}
		}

		public ReferenceSystem FromCoordinateReferenceSystem
		{
			get
			{
				return _fromCoordinateSystem.CoordinateReferenceSystem;
			}
		}
		public ReferenceSystem ToCoordinateReferenceSystem
		{
			get
			{
				return _toCoordinateSystem.CoordinateReferenceSystem;
			}
		}

		public string OriginalCoordinateConversionName
		{
			get
			{
				return _coordinateConversionVM.Name;
			}
		}
		public string OriginalFromSystem
		{
			get
			{
				return _coordinateConversionVM.FromCoordinateSystem.Name;
			}
		}
		public string OriginalToSystem
		{
			get
			{
				return _coordinateConversionVM.ToCoordinateSystem.Name;
			}
		}

		public bool UseBestMethod
		{
			get { return _useBestMethod; }
			set
			{
				if (_useBestMethod != value)
				{
					_useBestMethod = value;
					OnPropertyChanged("UseBestMethod");

					UpdateChains();
				}
			}
		}

		public string[] FromHeightNames
		{
			get
			{
				return _fromHeightNames;
			}
			set
			{
				if (_fromHeightNames != value)
				{
					_fromHeightNames = value;
					OnPropertyChanged("FromHeightNames");
				}
			}
		}

		public string[] ToHeightNames
		{
			get
			{
				return _toHeightNames;
			}
			set
			{
				if (_toHeightNames != value)
				{
					_toHeightNames = value;
					OnPropertyChanged("ToHeightNames");
				}
			}
		}


		public string SelectedFromHeightName
		{
			get
			{
				return _selectedFromHeightName;
			}
			set
			{
				if (_selectedFromHeightName != value)
				{
					_selectedFromHeightName = value;
					// UpdateChains runs before this property's notification, so bound views
					// already see the new chains when the selection change arrives.
					UpdateChains();
					OnPropertyChanged("SelectedFromHeightName");
				}
			}
		}

		public string SelectedToHeightName
		{
			get
			{
				return _selectedToHeightName;
			}
			set
			{
				if (_selectedToHeightName != value)
				{
					_selectedToHeightName = value;
					UpdateChains();
					OnPropertyChanged("SelectedToHeightName");
				}
			}
		}


		public string FromCoordinateSystemName
		{
			get
			{
				if( SelectedCoordinateConversionChainViewModel != null)
				{
					// Shows the source system of the selected chain's selected metadata entry, or
					// a resource text when no chain matched.
					return SelectedCoordinateConversionChainViewModel.SelectedCoordinateConversionMetaDataViewModel.FromSystem;
				}

				return Properties.ResourceKeys.NoHeightChainFound;
			}
		}

		public string ToCoordinateSystemName
		{
			get
			{
				if (SelectedCoordinateConversionChainViewModel != null)
				{
					return SelectedCoordinateConversionChainViewModel.SelectedCoordinateConversionMetaDataViewModel.ToSystem;
				}

				return Properties.ResourceKeys.NoHeightChainFound;
			}
		}
		
		public string ResultsHeader
		{
			get
			{
				if (_allChains != null)
				{
					// For example, three chains put 3 into the NrResults format string, while a
					// null chain array gives the NoResults text.
					return string.Format(Properties.ResourceKeys.NrResults, _allChains.Length);
				}

				return Properties.ResourceKeys.NoResults;
			}
		}

		/// <summary>
		/// With the best method only one chain is generated and, when it is not null, wrapped in a
		/// one-element array; otherwise every matching chain is generated. A non-empty result
		/// selects its first chain, and any other outcome clears both the selection and AllChains.
		/// </summary>
		private void UpdateChains()
		{
			if (CanCompute)
			{
				CoordinateConversionChainViewModel[] chains = null;

				if (UseBestMethod)
				{
					CoordinateConversionChainViewModel chain = _heightConversionUtils.GenerateNewConversionChainWithHeightConversion(_coordinateConversionVM, SelectedFromHeightName, SelectedToHeightName);
					if (chain != null)
					{
						chains = new CoordinateConversionChainViewModel[] { chain };
					}
				}
				else
				{
					chains = _heightConversionUtils.GenerateNewConversionChainsWithHeightConversions(_coordinateConversionVM, SelectedFromHeightName, SelectedToHeightName); ;
				}

				if (chains != null && chains.Length > 0)
				{
					AllChains = chains;
					SelectedCoordinateConversionChainViewModel = chains[0];
				}
				else
				{
					SelectedCoordinateConversionChainViewModel = null;
					AllChains = null;
				}
			}
			else
			{
				SelectedCoordinateConversionChainViewModel = null;
				AllChains = null;
			}

			// These properties have no setters of their own, so they are notified here after each
			// rebuild.
			OnPropertyChanged("CanCompute");
			OnPropertyChanged("HaveResults");
			OnPropertyChanged("ResultsHeader");
			OnPropertyChanged("FromCoordinateSystemName");
			OnPropertyChanged("ToCoordinateSystemName");
		}

		public CoordinateConversionChainViewModel[] AllChains
		{
			get
			{
				return _allChains;
			}
			set
			{
				if (_allChains != value)
				{
					_allChains = value;
					OnPropertyChanged("AllChains");
				}
			}
		}

		/// <summary>
		/// A side that has height names must have a selection, and the two selections must differ.
		/// For example, from "A" with no to names and a null to selection gives "A" != null, which
		/// is true. Two null name arrays give null == null, which is false, as does "A" to "A".
		/// </summary>
		public bool CanCompute
		{
			get
			{
				if (FromHeightNames != null && string.IsNullOrEmpty(SelectedFromHeightName))
				{
					return false;
				}
				if (ToHeightNames != null && string.IsNullOrEmpty(SelectedToHeightName))
				{
					return false;
				}

				return SelectedFromHeightName != SelectedToHeightName;
			}
		}

		public bool HaveResults
		{
			get
			{
				// Requires a valid selection as well as a chain array, so clearing a selection
				// disables OK even before the chains are refreshed.
				return CanCompute && AllChains != null;
			}
		}
		#region Commands

		RelayCommand _okCommand;
		public ICommand OkCommand
		{
			get
			{
				if (_okCommand == null)
				{
					// OK is enabled only while HaveResults holds.
					_okCommand = new RelayCommand(
						(param) =>
						{
							OkPressed();
						},
						(param) =>
						{
							return HaveResults;
						}
						);
				}

				return _okCommand;
			}
		}

		/// <summary>
		/// The progress view model receives the worker so it can drive and cancel it. The progress
		/// dialog is shown owned by this dialog.
		/// </summary>
		private void OkPressed()
		{
			_backgroundWorker = new BackgroundWorker { WorkerReportsProgress = false, WorkerSupportsCancellation = true };
			_backgroundWorker.DoWork += worker_DoWork;
			_backgroundWorker.RunWorkerCompleted += worker_RunWorkerCompleted;

			_progressBar = new GTransProgressBarViewModel(_backgroundWorker);
			_progressBar.Caption = Properties.ResourceKeys.Working;
			_progressBar.Message = Properties.Resource.GeneratingCoordinateConversion;
			_progressBar.Header = Properties.ResourceKeys.Message;
			_progressBar.StartProcess(null);

			_serviceProvider.DialogService.ShowDialog(this, _progressBar);
		}

		private void worker_DoWork(object sender, DoWorkEventArgs e)
		{
			BackgroundWorker worker = sender as BackgroundWorker;
			var args = e.Argument as object[];

			// Runs on the worker thread and uses the chain that was selected when OK was pressed.
			CoordinateConversionChainViewModel conversionChainVM = SelectedCoordinateConversionChainViewModel;
			CoordinateConversionViewModel result = _heightConversionUtils.GenerateNewConversionFromChain(conversionChainVM);
			_resultConversion = result;

			// Cancellation is checked only after generation has finished, and _resultConversion is
			// already stored at that point.
			if (worker.CancellationPending)
			{
				e.Cancel = true;
			}
		}

		/// <summary>
		/// On cancel or error DialogResult is set to false but IsClosed is not, so this dialog
		/// stays open. On success it closes, and DialogResult is true only when a conversion was
		/// produced.
		/// </summary>
		private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			_progressBar.IsClosed = true;

			if (e.Cancelled)
			{
				DialogResult = false;
				return;
			}

			if (e.Error != null)
			{
				DialogResult = false;
				return;
			}

			DialogResult = _resultConversion != null;
			IsClosed = true;
		}



		#endregion
		public CoordinateConversionViewModel GetHeightConversionResult()
		{
			return _resultConversion;
		}


	}
}
