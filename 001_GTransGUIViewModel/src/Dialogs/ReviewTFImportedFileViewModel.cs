/*
 * Lets the user review a coordinate conversion read from a transformation file before it is
 * stored. For both the source and the target system, the coordinate part and the height part can
 * each be created from the imported data or replaced by a system already in the database, and
 * heights can also be dropped. The constructor loads the database lists. Setting
 * RemoveHeightIfPossible then builds a working deep copy of the imported conversion, tries to drop
 * both heights and fuzzy-matches the system names. Every selection change calls ResetViewModel,
 * which rewrites the working copy's parts and rebuilds the read-only tree view; GetConversion
 * returns that copy and the indexer reports clashes and errors.
 */
using GTransCLR;
using GTransGUI.ViewModel.CommonControls;
using GTransGUI.ViewModel.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Input;

namespace GTransGUI.ViewModel.Dialogs
{
    public class ReviewTFImportedFileViewModel : ModalDialogBase
    {
        private IGTServiceProvider _serviceProvider;

        /// <summary>
        /// The imported conversion. Every rebuild starts from deep copies of it, so edits to the
        /// working copy never accumulate across toggles of RemoveHeightIfPossible.
        /// </summary>
        private CoordinateConversion _originalconversion;
        /// <summary>
        /// The working copy that the selections rewrite and GetConversion returns. It stays null
        /// until RemoveHeightIfPossible is first set in the constructor.
        /// </summary>
        private CoordinateConversion _conversion;

        /// <summary>
        /// Existing conversions, used only to reject a ConversionName that is already taken.
        /// </summary>
        private List<CoordinateConversionMetaData> _allConversionsList;
        private List<CoordinateSystem> _allSystemList;
        /// <summary>
        /// Database systems without a height reference, i.e. pure coordinate systems. They are the
        /// candidates for name matching and for the coordinate selections.
        /// </summary>
        private List<CoordinateSystem> _coordinateSystemList;
        private List<CoordinateSystem> _heightList;
        /// <summary>
        /// One system per distinct HeightFullName, keeping the first one met, so the height choice
        /// list shows no duplicates while _heightList still holds them all.
        /// </summary>
        private List<CoordinateSystem> _heightListUnique;

        private ReferenceSystem[] _referenceSystemList;

        private List<string> _coordinateSystemStringList;
        private List<string> _heightStringList;

        private CoordinateConversionTreeViewVM _coordinateConversionTreeViewVM;
        /// <summary>
        /// Its default of false makes the constructor's assignment of true count as a change, so
        /// the setter's full rebuild runs.
        /// </summary>
        private bool _removeHeightIfPossible;

        private bool _canChangeFromHeight;
        private bool _canChangeToHeight;

        private string _selectedFromSystem;
        private string _selectedToSystem;
        private string _selectedFromHeight;
        private string _selectedToHeight;

        /// <summary>
        /// The database system chosen last for each side. When both heights are not used,
        /// GetConversion puts these objects back in place of the working copy's systems.
        /// </summary>
        private CoordinateSystem _latestMatchedFromSystem;
        private CoordinateSystem _latestMatchedToSystem;

        private RelayCommand _resetCommand;

        /// <summary>
        /// The order below matters. The lists must exist before RemoveHeightIfPossible is set,
        /// because the setter matches names against them, and ResetViewModel needs the working copy
        /// that the setter creates.
        /// </summary>
        public ReviewTFImportedFileViewModel(IGTServiceProvider serviceProvider, CoordinateConversion conversion)
        {
            _serviceProvider = serviceProvider;

            _originalconversion = conversion;

            _allConversionsList = _serviceProvider.DatabaseHandler.CoordinateConversionsMetaData.ToList();
            _allSystemList = _serviceProvider.DatabaseHandler.CoordinateSystems.ToList();
            _coordinateSystemList = _allSystemList.Where(s => s.HeightReferenceSystem == null).ToList();
            _coordinateSystemStringList = _coordinateSystemList.Select(s => s.Name).ToList();
            // The create-new entry sits at index 0, ahead of the database names, and is what every
            // coordinate selection falls back to.
            _coordinateSystemStringList.Insert(0, Properties.ResourceKeys.CreateNew);
            _heightList = _allSystemList.Where(s => s.HeightReferenceSystem != null).ToList();
            _heightListUnique = _heightList.GroupBy(s => s.HeightFullName).Select(g => g.First()).ToList();
            _heightStringList = _heightListUnique.Select(s => s.HeightFullName).ToList();
            _heightStringList.Insert(0, Properties.ResourceKeys.CreateNew);
            // Height choices are laid out as create-new first, then the unique height names, then
            // not-used last.
            _heightStringList.Add(Properties.ResourceKeys.NotUsed);

            _referenceSystemList = _serviceProvider.DatabaseHandler.ReferenceSystems;

            RemoveHeightIfPossible = true;

            ResetViewModel();
        }
        /// <summary>
        /// Returns the working copy as it is, without the swap that GetConversion applies.
        /// </summary>
        public CoordinateConversion Conversion
        {
            get { return _conversion; }
        }
        /// <summary>
        /// Rewrites the coordinate parts before the height parts. The height step then lays its
        /// parts onto the freshly set coordinate part, and a new read-only tree view is built over
        /// the result.
        /// </summary>
        private void ResetViewModel()
        {
            SetCoordState();
            SetHeightState();
            var service = new GTransViewModelService()
            {
                DialogService = _serviceProvider.DialogService,
                DatabaseHandler = _serviceProvider.DatabaseHandler,
                Owner = this,
                IsReadOnly = true,
                Settings = _serviceProvider.Settings,
            };
            CoordinateConversionViewModel conversionViewModel = new CoordinateConversionViewModel(service, _conversion);
            CoordinateConversionTreeViewVM = new CoordinateConversionTreeViewVM(conversionViewModel, conversionViewModel);
        }

        /// <summary>
        /// Fills each side's coordinate part from the selected database system, looked up by Name,
        /// or from the imported system when create-new is selected. A null selection becomes
        /// create-new through the property setter, which re-enters ResetViewModel once with the new
        /// value.
        /// </summary>
        private void SetCoordState()
        {
            if (SelectedFromSystem == null)
            {
                SelectedFromSystem = Properties.ResourceKeys.CreateNew;
            }
            if (SelectedToSystem == null)
            {
                SelectedToSystem = Properties.ResourceKeys.CreateNew;
            }
            // Only a selection other than create-new is looked up. A name with no match in the
            // list falls back to the imported system below.
            if (SelectedFromSystem != Properties.ResourceKeys.CreateNew)
            {
                // Explicit cast to CoordinateSystem because apparently it thinks that CoordinateSystemWTrans is the correct object. 
                CoordinateSystem system = _coordinateSystemList.Where(s => s.Name == SelectedFromSystem).FirstOrDefault() as CoordinateSystem;
                if (system != null)
                {
                    Conversion.FromCoordinateSystem.SetCoordinatePart(system.DeepCopy(false));
                    _latestMatchedFromSystem = system;
                }
                else
                {
                    // Should never happen, but just in case set the original one.
                    Conversion.FromCoordinateSystem.SetCoordinatePart(_originalconversion.FromCoordinateSystem.DeepCopy(false));
                    _latestMatchedFromSystem = _originalconversion.FromCoordinateSystem;
                }
            }
            else
            {
                Conversion.FromCoordinateSystem.SetCoordinatePart(_originalconversion.FromCoordinateSystem.DeepCopy(false));
                _latestMatchedFromSystem = _originalconversion.FromCoordinateSystem;
            }
            if (SelectedToSystem != Properties.ResourceKeys.CreateNew)
            {
                // Explicit cast to CoordinateSystem because apparently it thinks that CoordinateSystemWTrans is the correct object. 
                CoordinateSystem system = _coordinateSystemList.Where(s => s.Name == SelectedToSystem).FirstOrDefault() as CoordinateSystem;
                if (system != null)
                {
                    Conversion.ToCoordinateSystem.SetCoordinatePart(system.DeepCopy(false));
                    _latestMatchedToSystem = system;
                }
                else
                {
                    // Should never happen, but just in case set the original one.
                    Conversion.ToCoordinateSystem.SetCoordinatePart(_originalconversion.ToCoordinateSystem.DeepCopy(false));
                    _latestMatchedToSystem = _originalconversion.ToCoordinateSystem;
                }
            }
            else
            {
                Conversion.ToCoordinateSystem.SetCoordinatePart(_originalconversion.ToCoordinateSystem.DeepCopy(false));
                _latestMatchedToSystem = _originalconversion.ToCoordinateSystem;
            }
            OnPropertyChanged("ConversionName", true);
        }
        /// <summary>
        /// Applies each side's height selection in turn. Not-used clears the height part;
        /// create-new takes the height from the imported system; any other entry takes the first
        /// system in _heightList whose HeightFullName equals it.
        /// </summary>
        private void SetHeightState()
        {
            if (SelectedFromHeight == null)
            {
                SelectedFromHeight = Properties.ResourceKeys.CreateNew;
            }
            if (SelectedToHeight == null)
            {
                SelectedToHeight = Properties.ResourceKeys.CreateNew;
            }
            if(SelectedFromHeight == Properties.ResourceKeys.NotUsed)
            {
                _conversion.FromCoordinateSystem.ClearHeightPart();
            }
            if (SelectedToHeight == Properties.ResourceKeys.NotUsed)
            {
                _conversion.ToCoordinateSystem.ClearHeightPart();
            }
            if(SelectedFromHeight == Properties.ResourceKeys.CreateNew)
            {
                Conversion.FromCoordinateSystem.SetHeightPart(_originalconversion.FromCoordinateSystem.DeepCopy(false));
            }
            if (SelectedToHeight == Properties.ResourceKeys.CreateNew)
            {
                Conversion.ToCoordinateSystem.SetHeightPart(_originalconversion.ToCoordinateSystem.DeepCopy(false));
            }
            // Named height entries are resolved here. A name not found in _heightList falls back
            // to the imported height part.
            if (SelectedFromHeight != Properties.ResourceKeys.NotUsed && SelectedFromHeight != Properties.ResourceKeys.CreateNew)
            {
                CoordinateSystem system = _heightList.Where(s => s.HeightFullName == SelectedFromHeight).FirstOrDefault() as CoordinateSystem;
                if (system != null)
                {
                    Conversion.FromCoordinateSystem.SetHeightPart(system.DeepCopy(false));
                }
                else
                {
                    Conversion.FromCoordinateSystem.SetHeightPart(_originalconversion.FromCoordinateSystem.DeepCopy(false));
                }
            }
            
            if (SelectedToHeight != Properties.ResourceKeys.NotUsed && SelectedToHeight != Properties.ResourceKeys.CreateNew)
            {
                CoordinateSystem system = _heightList.Where(s => s.HeightFullName == SelectedToHeight).FirstOrDefault() as CoordinateSystem;
                if (system != null)
                {
                    Conversion.ToCoordinateSystem.SetHeightPart(system.DeepCopy(false));
                }
                else
                {
                    Conversion.ToCoordinateSystem.SetHeightPart(_originalconversion.ToCoordinateSystem.DeepCopy(false));
                }
            }
            OnPropertyChanged("ConversionName", true);
        }

        /// <summary>
        /// Removes both height parts and keeps the result only if the library still accepts the
        /// conversion. On success the height controls are locked and both heights are set to
        /// not-used. On failure the working copy is reloaded from the original with its heights
        /// intact, and the flags and selections keep their earlier values.
        /// </summary>
        private void TryToRemoveHeight()
        {
            if (_conversion.FromCoordinateSystem.HeightReferenceSystem != null)
            {
                _conversion.FromCoordinateSystem.ClearHeightPart();
            }
            if (_conversion.ToCoordinateSystem.HeightReferenceSystem != null)
            {
                _conversion.ToCoordinateSystem.ClearHeightPart();
            }
            // The unmanaged conversion is reset before CorrectConversion so that the check runs on
            // the parts as they are now, without their height.
            ConversionInformation info = ConversionInformation.MakeConversionInformation();
            _conversion.resetUnmanagedConversion();
            if (_conversion.CorrectConversion(info))
            {
                CanChangeFromHeight = false;
                CanChangeToHeight = false;
                // The backing fields are written directly to avoid the setters' ResetViewModel.
                // The RemoveHeightIfPossible setter raises the change notices afterwards.
                _selectedFromHeight = Properties.ResourceKeys.NotUsed;
                _selectedToHeight = Properties.ResourceKeys.NotUsed;
                return;
            }
            else
            {
                _conversion = _originalconversion.DeepCopy(true);
            }
        }

        /// <summary>
        /// Replaces each side of the working copy with its closest database coordinate system when
        /// one is near enough in name. Otherwise that side is marked create-new.
        /// </summary>
        private void TryToMatchCoordinateSystems()
        {
            CoordinateSystem from = _conversion.FromCoordinateSystem;
            CoordinateSystem to = _conversion.ToCoordinateSystem;
            bool matchFromSystem = MatchSystem(ref from, _coordinateSystemList);
            bool matchToSystem = MatchSystem(ref to, _coordinateSystemList);

            if (matchFromSystem)
            {
                _latestMatchedFromSystem = from;
                _conversion.FromCoordinateSystem = from.DeepCopy(false);
                // The replacing copy gets a new Uuid, so the working conversion does not reuse the
                // identifier of the database system it was copied from.
                _conversion.FromCoordinateSystem.UUID = new Uuid();
                _selectedFromSystem = from.CoordinateFullName;
            }
            else
            {
                _latestMatchedFromSystem = null;
                _selectedFromSystem = Properties.ResourceKeys.CreateNew;
            }
            if (matchToSystem)
            {
                _latestMatchedToSystem = to;
                _conversion.ToCoordinateSystem = to.DeepCopy(false);
                _conversion.ToCoordinateSystem.UUID = new Uuid();
                _selectedToSystem = to.CoordinateFullName;
            }
            else
            {
                _latestMatchedToSystem = null;
                _selectedToSystem = Properties.ResourceKeys.CreateNew;
            }
            // The selection fields were set directly above, so the bindings are told about them
            // here.
            OnPropertyChanged("SelectedFromSystem", true);
            OnPropertyChanged("SelectedToSystem", true);
        }
        /// <summary>
        /// Picks the entry of allSystems with the smallest Levenshtein distance to the cleaned name
        /// and accepts it only at distance 0 or 1. On a match, system is replaced by a deep copy of
        /// that entry. For example, "UTM  33" becomes "UTM 33" and matches "UTM 33" at 0, or "UTM
        /// 32" at 1, but not "UTM 3" plus two more changes.
        /// </summary>
        private bool MatchSystem(ref CoordinateSystem system, List<CoordinateSystem> allSystems)
        {
            // Trimming and collapsing runs of spaces keep stray whitespace from costing edits. "A
            // B " becomes "A B".
            string systemName = Regex.Replace(system.Name.Trim(), " {2,}", " "); // Replace multiple spaces with a single space.
            int minDistance = int.MaxValue;
            CoordinateSystem bestMatch = null;
            foreach (CoordinateSystem system2 in allSystems)
            {
                int distance = ConversionAndValidationUtilities.LevenshteinDistance(systemName, system2.Name, true);
                // The strict comparison keeps the first entry on a tie. With an empty list
                // minDistance stays at int.MaxValue, so the method returns false without touching
                // bestMatch.
                if (distance < minDistance)
                {
                    minDistance = distance;
                    bestMatch = system2;
                }
            }
            if (minDistance < 2)
            {
                system = bestMatch.DeepCopy(false);
                return true;
            }
            else
            {
                return false;
            }
        }
        public string ConversionName
        {
            get { return _conversion.Name; }
            set
            {
                if (_conversion.Name != value)
                {
                    _conversion.Name = value;
                    OnPropertyChanged("Name", true);
                }
            }
        }
        public List<string> CoordinateSystemStringList { get { return _coordinateSystemStringList; } }
        public List<string> HeightStringList { get { return _heightStringList; } }
        /// <summary>
        /// Each real change restarts from a fresh copy of the original. True tries to drop the
        /// heights; false re-enables the height choices and sets both to create-new. Matching and a
        /// full rebuild follow either way.
        /// </summary>
        public bool RemoveHeightIfPossible
        {
            get { return _removeHeightIfPossible; }
            set
            {
                if (_removeHeightIfPossible != value)
                {
                    _removeHeightIfPossible = value;
                    _conversion = _originalconversion.DeepCopy(true);
                    if (RemoveHeightIfPossible)
                    {
                        TryToRemoveHeight();
                    }
                    else
                    {
                        // Without height removal the heights default to create-new, so both height
                        // parts come from the imported data.
                        CanChangeFromHeight = true;
                        CanChangeToHeight = true;
                        _selectedFromHeight = Properties.ResourceKeys.CreateNew;
                        _selectedToHeight = Properties.ResourceKeys.CreateNew;
                    }
                    TryToMatchCoordinateSystems();
                    ResetViewModel();
                    OnPropertyChanged("RemoveHeightIfPossible", true);
                    OnPropertyChanged("SelectedFromHeight", true);
                    OnPropertyChanged("SelectedToHeight", true);
                }
            }
        }
        /// <summary>
        /// When neither side uses a height, each side matched to an existing database system is
        /// handed back as that system object instead of the working copy's duplicate. The returned
        /// conversion then refers to the stored systems rather than to new ones.
        /// </summary>
        public CoordinateConversion GetConversion()
        {
            if (SelectedFromHeight == Properties.ResourceKeys.NotUsed && SelectedToHeight == Properties.ResourceKeys.NotUsed)
            {
                // Use the same systems if available.
                if (SelectedFromSystem != Properties.ResourceKeys.CreateNew)
                {
                    _conversion.FromCoordinateSystem = _latestMatchedFromSystem;
                }
                if (SelectedToSystem != Properties.ResourceKeys.CreateNew)
                {
                    _conversion.ToCoordinateSystem = _latestMatchedToSystem;
                }
            }
            return _conversion;
        }
        public CoordinateConversionTreeViewVM CoordinateConversionTreeViewVM
        {
            get { return _coordinateConversionTreeViewVM; }
            set
            {
                if (_coordinateConversionTreeViewVM != value)
                {
                    _coordinateConversionTreeViewVM = value;
                    OnPropertyChanged("CoordinateConversionTreeViewVM", true);
                }
            }
        }
        /// <summary>
        /// This setter and the three selection setters below rebuild the whole working copy and the
        /// tree view on every change, not just the part they name.
        /// </summary>
        public string SelectedFromSystem
        {
            get { return _selectedFromSystem; }
            set
            {
                if (_selectedFromSystem != value)
                {
                    _selectedFromSystem = value;
                    ResetViewModel();
                    OnPropertyChanged("SelectedFromSystem", true);
                }
            }
        }
        public string SelectedToSystem
        {
            get { return _selectedToSystem; }
            set
            {
                if (_selectedToSystem != value)
                {
                    _selectedToSystem = value;
                    ResetViewModel();
                    OnPropertyChanged("SelectedToSystem", true);
                }
            }
        }
        public string SelectedFromHeight
        {
            get { return _selectedFromHeight; }
            set
            {
                if (_selectedFromHeight != value)
                {
                    _selectedFromHeight = value;
                    ResetViewModel();
                    OnPropertyChanged("SelectedFromHeight", true);
                }
            }
        }
        public string SelectedToHeight
        {
            get { return _selectedToHeight; }
            set
            {
                if (_selectedToHeight != value)
                {
                    _selectedToHeight = value;
                    ResetViewModel();
                    OnPropertyChanged("SelectedToHeight", true);
                }
            }
        }
        public bool CanChangeFromHeight
        {
            get { return _canChangeFromHeight; }
            set
            {
                if (_canChangeFromHeight != value)
                {
                    _canChangeFromHeight = value;
                    OnPropertyChanged("CanChangeFromHeight", true);
                }
            }
        }
        public bool CanChangeToHeight
        {
            get { return _canChangeToHeight; }
            set
            {
                if (_canChangeToHeight != value)
                {
                    _canChangeToHeight = value;
                    OnPropertyChanged("CanChangeToHeight", true);
                }
            }
        }

        /// <summary>
        /// Created once on first access; the command is always enabled.
        /// </summary>
        public ICommand ResetCommand
        {
            get
            {
                if (_resetCommand == null)
                {
                    _resetCommand = new RelayCommand(param => Reset(), param => true);
                }
                return _resetCommand;
            }
        }
        /// <summary>
        /// The setter only acts on a real change, so turning the option off and on forces a fresh
        /// copy, height removal and matching whatever the current value is. ResetViewModel then
        /// runs once more on the result.
        /// </summary>
        private void Reset()
        {
            RemoveHeightIfPossible = false;
            RemoveHeightIfPossible = true;
            ResetViewModel();
        }
        /// <summary>
        /// OK depends only on the conversion name being new. Errors found by the indexer do not
        /// disable it.
        /// </summary>
        public override bool IsOkEnabled
        {
            get
            {
                return CheckIfUniqueName();
            }
        }
        /// <summary>
        /// Exact, case-sensitive comparison against the stored conversion names.
        /// </summary>
        private bool CheckIfUniqueName()
        {
            int index = _allConversionsList.FindIndex(n => n.Name == ConversionName);
            if (index >= 0)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns the validation errors for one bound property, or for all of them when columnName
        /// is null or empty, as one newline-separated message. It returns null when there are none.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                if (string.IsNullOrEmpty(columnName) || columnName == "ConversionName")
                {
                    if (!CheckIfUniqueName())
                    {
                        sb.Append(Properties.Resource.ErrorConversionNameAlreadyExists + "\n");
                    }
                    // Validating the name also runs the library check on the whole working copy,
                    // resetting its unmanaged state first, and translates the error code it
                    // reports.
                    ConversionInformation info = ConversionInformation.MakeConversionInformation();
                    Conversion.resetUnmanagedConversion();
                    if (!Conversion.CorrectConversion(info))
                    {
                        sb.Append(_serviceProvider.GTransUtilities.TranslateGTransLibCode(info.Error.Error) + "\n");
                    }
                }
                if (string.IsNullOrEmpty(columnName) || columnName == "SelectedFromSystem")
                {
                    // Only a system that will be created needs a free name. It must clash neither
                    // with an existing coordinate system nor with a reference system.
                    if(SelectedFromSystem == Properties.ResourceKeys.CreateNew)
                    {
                        if(_allSystemList.Any(n => n.Name == Conversion.FromCoordinateSystem.Name))
                        {
                            sb.Append(Properties.Resource.ErrorCoordinateSystemNameAlreadyExists + "\n");
                        }
                        if (_referenceSystemList.Any(n => n.Name == Conversion.FromCoordinateSystem.Name))
                        {
                            sb.Append(Properties.Resource.ErrorReferenceSystemNameAlreadyExists + "\n");
                        }
                    }
                }
                if (string.IsNullOrEmpty(columnName) || columnName == "SelectedToSystem")
                {
                    if (SelectedToSystem == Properties.ResourceKeys.CreateNew)
                    {
                        if (_allSystemList.Any(n => n.Name == Conversion.ToCoordinateSystem.Name))
                        {
                            sb.Append(Properties.Resource.ErrorCoordinateSystemNameAlreadyExists + "\n");
                        }
                        if (_referenceSystemList.Any(n => n.Name == Conversion.ToCoordinateSystem.Name))
                        {
                            sb.Append(Properties.Resource.ErrorReferenceSystemNameAlreadyExists + "\n");
                        }
                    }
                }
                if (string.IsNullOrEmpty(columnName) || columnName == "SelectedFromHeight")
                {
                    if (SelectedFromHeight == Properties.ResourceKeys.CreateNew)
                    {
                        // A new height system is compared by HeightFullName against every height
                        // system, not just the unique list.
                        if (_heightList.Any(n => n.HeightFullName == Conversion.FromCoordinateSystem.HeightFullName))
                        {
                            sb.Append(Properties.Resource.ErrorHeightSystemNameAlreadyExists + "\n");
                        }
                    }
                }
                if (string.IsNullOrEmpty(columnName) || columnName == "SelectedToHeight")
                {
                    if (SelectedToHeight == Properties.ResourceKeys.CreateNew)
                    {
                        if (_heightList.Any(n => n.HeightFullName == Conversion.ToCoordinateSystem.HeightFullName))
                        {
                            sb.Append(Properties.Resource.ErrorHeightSystemNameAlreadyExists + "\n");
                        }
                    }
                }
                // Each message ends in "\n", so the last one is dropped. For example, "A\nB\n"
                // becomes "A\nB".
                if (sb.Length != 0)
                {
                    return sb.Remove(sb.Length - 1, 1).ToString();
                }
                return null;
            }
        }
    }
}
