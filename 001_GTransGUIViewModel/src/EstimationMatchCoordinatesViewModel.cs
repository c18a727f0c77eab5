/*
 * Lets the user load a "from" and a "to" set of plane coordinates through an import dialog, pairs
 * their points by index or by point id, and publishes the usable pairs to subscribers.
 * SelectFromData and SelectToData both go through SelectData, which shows the import dialog,
 * checks or converts the container with CheckAndFixContainer and builds InputCoordinate arrays.
 * The coordinate setters hook each point's PropertyChanged, so ticking a row's Used box reruns
 * MatchCoordinates. MatchCoordinates rebuilds the grid view and the published result array, but
 * only once both sides are loaded and their systems have different names. ClearCoordinates and
 * LoadCoordinates let outside code reset or restore this state.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Collections.ObjectModel;
using MvvmDialogs;
using GTransCLR;
using GTransGUI.ViewModel.CommonControls;
using GTransGUI.ViewModel.Dialogs;
using GTransGUI.ViewModel.GeodeticEstimation;
using GTransGUI.ViewModel.Utilities;


namespace GTransGUI.ViewModel
{
    /// <summary>
    /// Holds both point sets, their coordinate systems and display info, and the matching mode;
    /// every change is announced through ToolViewModel's OnPropertyChanged.
    /// </summary>
    public class EstimationMatchCoordinatesViewModel : ToolViewModel
    {
        #region Private members
        private IGTServiceProvider _serviceProvider = null;
        private RelayCommand _selectFromCommand = null;
        private RelayCommand _selectToCommand = null;
        private CoordinateSystem _fromCoordinateSystem = null;
        private CoordinateSystem _toCoordinateSystem = null;
        private CoordinateSystemInfo _fromSystemInfo = null;
        private CoordinateSystemInfo _toSystemInfo = null;        
        private InputCoordinate[] _fromCoordinates = null;
        private InputCoordinate[] _toCoordinates = null;
        private ObservableCollection<MatchedCoordinate> _matchedCoordinates = null;
        private ICollectionView _matchedCoordinatesView = null;
        private string _fromContainerName = null;
        private string _toContainerName = null;
        /// <summary>
        /// The two mode flags; turning either on through its setter turns the other off, and
        /// MatchCoordinates checks IndexMatching first.
        /// </summary>
        private bool _indexMatching = false;
        private bool _idMatching = false;
        /// <summary>
        /// Set from the container's UsingIds on each selection; id matching is switched on
        /// automatically only when both are true.
        /// </summary>
        private bool _fromCoordsHasId = false;
        private bool _toCoordsHasId = false;
        /// <summary>
        /// Created in the constructor; AddSubscriber is the only way to register listeners for
        /// match results.
        /// </summary>
        private EventAggregator _eventAggregator = null;
        #endregion

        #region Constructor
        public EstimationMatchCoordinatesViewModel(IGTServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
            // Goes through the setter: _indexMatching starts false, so the setter clears
            // _idMatching and calls MatchCoordinates, which returns at once because no points are
            // loaded yet.
            IndexMatching = true;
            _fromCoordsHasId = false;
            _toCoordsHasId = false;
            _eventAggregator = new EventAggregator();
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Subscribers receive the MatchedCoordinatesChangedEvent published by MatchCoordinates and
        /// ClearCoordinates; LoadCoordinates publishes nothing.
        /// </summary>
        public void AddSubscriber<T>(ISubscribeTo<T> subscriber)
        {
            _eventAggregator.AddSubscriber<T>(subscriber);
        }
        #endregion

        #region Public commands

        public ICommand SelectFromCommand
        {
            get
            {
                if (_selectFromCommand == null)
                {                    
                    // Built on first access and cached; the can-execute delegate returns true, so
                    // the command is always enabled.
                    _selectFromCommand = new RelayCommand(
                        param => { SelectFromData(); },
                        param => { return true; });
                }
                return _selectFromCommand;
            }
        }

        public ICommand SelectToCommand
        {
            get
            {
                if (_selectToCommand == null)
                {
                    // Same lazy, always-enabled pattern as SelectFromCommand, for the target side.
                    _selectToCommand = new RelayCommand(
                        param => { SelectToData(); },
                        param => { return true; });
                }
                return _selectToCommand;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// If the dialog is cancelled or the container is rejected, nothing changes.
        /// _fromCoordsHasId must be set before IsPointIdMatchingPossible is asked, and
        /// FromCoordinates before any matching runs.
        /// </summary>
        private void SelectFromData()
        {
            CoordinateContainer container;
            InputCoordinate[] data;
            if (SelectData(out container, out data))               
            {
                _fromCoordsHasId = container.UsingIds;
                FromContainerName = container.Name;
                FromCoordinates = data;                
                FromCoordinateSystem = container.InCoordinateSystem;
                // Setting IdMatching to true runs MatchCoordinates from its setter, so the else
                // branch keeps the match from running twice. Example: both sides carry ids while
                // index mode is on, so id mode is switched on and matches; if the to side had no
                // ids, the current mode is kept and matching runs directly.
                if (IsPointIdMatchingPossible() && !IdMatching)
                {
                    IdMatching = true;
                }
                else
                {
                    MatchCoordinates();
                }
            }
        }

        /// <summary>
        /// True only when the containers last loaded on both sides reported UsingIds.
        /// </summary>
        private bool IsPointIdMatchingPossible()
        {
            if (_fromCoordsHasId && _toCoordsHasId)            
                return true;            
            else
                return false;
        }

        /// <summary>
        /// Mirror of SelectFromData for the target side, with the same ordering needs.
        /// </summary>
        private void SelectToData()
        {
            CoordinateContainer container;
            InputCoordinate[] data;
            if (SelectData(out container, out data))            
            {
                _toCoordsHasId = container.UsingIds;
                ToContainerName = container.Name;
                ToCoordinates = data;                
                ToCoordinateSystem = container.InCoordinateSystem;
                if (IsPointIdMatchingPossible() && !IdMatching)
                {
                    IdMatching = true;
                }
                else
                {
                    MatchCoordinates();
                }
            }
        }

        /// <summary>
        /// Accepts only containers that have X and Y and hold plane coordinates in meters, in
        /// either a 2D or a 2+1D system. Any other case, such as geographic coordinates, another
        /// unit or missing X or Y, returns false and SelectData shows an error.
        /// </summary>
        private bool CheckAndFixContainer(CoordinateContainer container)
        {
            if (container.HasCoordinatesX && container.HasCoordinatesY &&
               (container.InCoordinateSystem.Is2dSystem) &&
               (container.InCoordinateSystem.CoordinateState.CoordinateType == CoordinateState.CoordinateTypeEnum.PlaneCoordinate) &&
               (container.InCoordinateSystem.CoordinateState.CoordinateUnit.Name == CoordinateState.UnitNameEnum.Meter))
            {
                // This is ok!
                return true;
            }
            else if (container.HasCoordinatesX && container.HasCoordinatesY &&
               (container.InCoordinateSystem.Is2p1dSystem) &&
               (container.InCoordinateSystem.CoordinateState.CoordinateType == CoordinateState.CoordinateTypeEnum.PlaneCoordinate) &&
               (container.InCoordinateSystem.CoordinateState.CoordinateUnit.Name == CoordinateState.UnitNameEnum.Meter))
            {
                // It is 21/2D system so, give a warning that height will not be used.
                GTransMessageBoxViewModel notification = new GTransMessageBoxViewModel();
                // The 2+1D case warns the user first and then strips the height by editing the
                // container's own coordinate system object in place.
                notification.Caption = Properties.ResourceKeys.Warning;
                notification.OkOnly = true;
                notification.Message = "### Removing height ###";
                notification.Header = Properties.ResourceKeys.Message;
                // The dialog's result is ignored because it offers OK only; the height is removed
                // whatever the user does.
                _serviceProvider.DialogService.ShowDialog(this, notification);
                // Now modify container coordinates to 2D.
                container.InCoordinateSystem.HeightName = "";
                container.InCoordinateSystem.HeightReferenceSystem = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the user confirmed the import and the container passed
        /// CheckAndFixContainer. If the check fails, container is still set while data stays null,
        /// so callers use the out values only on true.
        /// </summary>
        private bool SelectData(out CoordinateContainer container, out InputCoordinate[] data)
        {
            container = null;
            data = null;
            // Create a new Lua helper.
            GTransHelperLuaCLR serviceLua = new GTransHelperLuaCLR(_serviceProvider.Settings.AppSettings.DataPath);
            serviceLua.OpenExtendedLuaLibs();

            // Load coordinate container.
            ImportCoordinatesViewModel viewModel = new ImportCoordinatesViewModel(_serviceProvider, serviceLua, null);

            // ShowDialog returns a nullable bool; null and false both mean the import was not
            // confirmed and fall through to return false.
            bool? result = _serviceProvider.DialogService.ShowDialog(this, viewModel);
            if (result.HasValue && result.Value)
            {
                // Get the loaded container.
                ObservableCollection<CoordinateContainerVM> loadedContainers = viewModel.Containers;
                // Only the first loaded container is used; First throws if the dialog produced
                // none.
                container = loadedContainers.First().Container;
                // Check container and fix if 2D.
                if(CheckAndFixContainer(container))
                {
                    // Transform data to input coordinates.
                    data = new InputCoordinate[container.NrCoordinates];

                    // Each point starts as Used, with Index equal to its position k and Id taken
                    // from container.Ids only when the container uses ids. Only X and Y are
                    // copied.
                    for (int k = 0; k < container.NrCoordinates; k++)
                    {
                        data[k] = new InputCoordinate(_serviceProvider, container.InCoordinateSystem, true)
                        {
                            Used = true,
                            X = container.X[k],
                            Y = container.Y[k],
                            Index = k,
                            Id = container.UsingIds ? container.Ids[k]: null
                        };
                    }

                    return true;
                }
                else
                {
                    GTransMessageBoxViewModel notification = new GTransMessageBoxViewModel();
                    notification.Caption = Properties.ResourceKeys.Error;
                    notification.OkOnly = true;
                    // Rejected containers leave both out values unusable and the current selection
                    // untouched.
                    notification.Message = Properties.Resource.EstimationCoordinateStateError;
                    notification.Header = Properties.ResourceKeys.Message;
                    _serviceProvider.DialogService.ShowDialog(this, notification);
                }
            }
            return false;
        }

        private void MatchCoordinates()
        {
            // Matching waits until both sides are loaded, which is why the constructor and the
            // first selection produce no result.
            if (_fromCoordinates == null || _toCoordinates == null)
                return;

            // Systems are compared by Name only. With equal names an error is shown, and the
            // previous grid view and last published event stay as they were.
            if (_fromCoordinateSystem.Name == _toCoordinateSystem.Name)
            {
                GTransMessageBoxViewModel notification = new GTransMessageBoxViewModel();
                notification.Caption = "Error";
                notification.OkOnly = true;
                notification.Message = "Must select two different coordinate systems!";
                notification.Header = "Message";
                _serviceProvider.DialogService.ShowDialog(this, notification);
            }
            else
            {
                // IndexMatching wins if both flags were set; the setters keep at most one of them
                // true.
                MatchedCoordinate[] matchedCoordinates = null;
                if (IndexMatching)
                {
                    matchedCoordinates = CoordinateMatching.MatchIndex(_fromCoordinates, _toCoordinates);
                }
                else if(IdMatching)
                {
                    matchedCoordinates = CoordinateMatching.MatchId(_fromCoordinates, _toCoordinates);
                }
                // Results are built and published with the current systems before the grid's
                // collection and view are replaced.
                ResultCoordinate[] resultCoordinates = CreateResultCoordinates(matchedCoordinates);
                _eventAggregator.PublishEvent(new MatchedCoordinatesChangedEvent() { ResultCoordinates = resultCoordinates, FromCoordinateSystem = FromCoordinateSystem, ToCoordinateSystem = ToCoordinateSystem });
                // A new collection is made on each run, so the view is new and the
                // MatchedCoordinatesView setter notifies the grid.
                _matchedCoordinates = new ObservableCollection<MatchedCoordinate>(matchedCoordinates);
                MatchedCoordinatesView = System.Windows.Data.CollectionViewSource.GetDefaultView(_matchedCoordinates);
                return;
            }       
        }

        /// <summary>
        /// Resets through the setters, so point handlers are unhooked and system info is cleared.
        /// Subscribers are then told there are no results and no systems.
        /// </summary>
        public void ClearCoordinates()
        {
            // Set these to null to remove dependence to coordinate systems.
            FromCoordinateSystem = null;
            ToCoordinateSystem = null;
            FromContainerName = null;
            ToContainerName = null;
            FromCoordinates = null;
            ToCoordinates = null;
            // The null check covers the case where no match has ever been made; the existing
            // collection is emptied rather than replaced.
            _matchedCoordinates?.Clear();

            MatchedCoordinatesView = System.Windows.Data.CollectionViewSource.GetDefaultView(_matchedCoordinates);
            _eventAggregator.PublishEvent(new MatchedCoordinatesChangedEvent() { ResultCoordinates = null, FromCoordinateSystem = null, ToCoordinateSystem = null });
        }

        /// <summary>
        /// Restores a given state without MatchCoordinates, so there is no system-name check, no
        /// dialog and no published event. The id flags _fromCoordsHasId and _toCoordsHasId are left
        /// unchanged.
        /// </summary>
        public void LoadCoordinates(bool indexMatching, bool idMatching, InputCoordinate[] fromCoords, InputCoordinate[] toCoords, CoordinateSystem fromSystem, CoordinateSystem toSystem)
        {
            FromCoordinateSystem = fromSystem;
            ToCoordinateSystem = toSystem;
            // The setters unhook the earlier points, hook the loaded ones and refresh the grids.
            FromCoordinates = fromCoords;
            ToCoordinates = toCoords;

            MatchedCoordinate[] matchedCoordinates = null;
            // The backing fields are written directly so the IndexMatching and IdMatching setters
            // cannot run MatchCoordinates a second time; both notifications are raised by hand at
            // the end.
            if (indexMatching)
            {
                matchedCoordinates = CoordinateMatching.MatchIndex(_fromCoordinates, _toCoordinates);
                _indexMatching = true;
                _idMatching = false;
            }
            else if (idMatching)
            {
                matchedCoordinates = CoordinateMatching.MatchId(_fromCoordinates, _toCoordinates);
                _indexMatching = false;
                _idMatching = true;
            }
            _matchedCoordinates = new ObservableCollection<MatchedCoordinate>(matchedCoordinates);
            MatchedCoordinatesView = System.Windows.Data.CollectionViewSource.GetDefaultView(_matchedCoordinates);
            this.OnPropertyChanged(nameof(IndexMatching), true);
            this.OnPropertyChanged(nameof(IdMatching), true);
        }

        /// <summary>
        /// Works in two passes: the first counts the pairs where both sides exist and are Used, so
        /// the result array has exactly that size, and the second fills it. Example: 4 matches
        /// where match 1 has an unused from point and match 3 has no to point give nrMatches = 2.
        /// Matches 2 and 4 then become results with Index 0 and 1, their position in the result
        /// array.
        /// </summary>
        private ResultCoordinate[] CreateResultCoordinates(MatchedCoordinate[] matchedCoordinates)
        {
            // First count usable number of matches.
            int nrMatches = 0;
            foreach (MatchedCoordinate mc in matchedCoordinates)
            {
                if (mc.FromCoordinate != null && mc.ToCoordinate != null && mc.FromCoordinate.Used && mc.ToCoordinate.Used)
                    nrMatches++;
            }

            // Now create result coordinates.
            ResultCoordinate[] usedMatches = new ResultCoordinate[nrMatches];
            int usedMatchesIndex = 0;
            for (int i = 0; i < matchedCoordinates.Length; i++)
            {
                MatchedCoordinate mc = matchedCoordinates[i];
                // This test must stay identical to the counting test above, or the fill runs past
                // the array or leaves null slots.
                if (mc.FromCoordinate != null && mc.ToCoordinate != null && mc.FromCoordinate.Used && mc.ToCoordinate.Used)
                {
                    // Each side is taken through ShallowCopy, Used is always true and Result
                    // starts null for the later estimation to fill.
                    usedMatches[usedMatchesIndex] = new ResultCoordinate()
                    {
                        FromCoordinate = mc.FromCoordinate.ShallowCopy(),
                        ToCoordinate = mc.ToCoordinate.ShallowCopy(),
                        Index = usedMatchesIndex,
                        Name = mc.Name,
                        Used = true,
                        Result = null
                    };                      
                    usedMatchesIndex++;
                }                
            }
            // Done.
            return usedMatches;
        }
        #endregion

        #region Public properties

        /// <summary>
        /// The setter notifies only when a different view object is assigned.
        /// </summary>
        public ICollectionView MatchedCoordinatesView
        {
            get
            {
                return _matchedCoordinatesView;
            }
            set
            {
                if (_matchedCoordinatesView != value)
                {
                    _matchedCoordinatesView = value;
                    OnPropertyChanged(nameof(MatchedCoordinatesView), true);
                }
            }
        }

        /// <summary>
        /// The setter does nothing when the same array is assigned again. It unhooks the old points
        /// before replacing them, so a discarded point can no longer trigger matching, then hooks
        /// the new ones. It never runs matching itself.
        /// </summary>
        public InputCoordinate[] FromCoordinates
        {
            get
            {
                return _fromCoordinates;
            }
            set
            {
                // Remove hooked event if previously had coordinates.
                if(_fromCoordinates != value)
                {
                    if (_fromCoordinates != null)
                    {
                        foreach (InputCoordinate ic in _fromCoordinates)
                            ic.PropertyChanged -= InputCoordinateChangedEvent;
                    }
                    _fromCoordinates = value;
                    // Add new hooked event.
                    if (_fromCoordinates != null)
                    {
                        foreach (InputCoordinate ic in _fromCoordinates)
                            ic.PropertyChanged += InputCoordinateChangedEvent;
                    }
                    OnPropertyChanged(nameof(FromCoordinates), true);                    
                }
            }
        }

        /// <summary>
        /// Same unhook, replace and hook sequence as FromCoordinates, for the target points.
        /// </summary>
        public InputCoordinate[] ToCoordinates
        {
            get
            {
                return _toCoordinates;
            }
            set
            {
                if (_toCoordinates != value)
                {
                    if (_toCoordinates != null)
                    {
                        foreach (InputCoordinate ic in _toCoordinates)
                            ic.PropertyChanged -= InputCoordinateChangedEvent;
                    }
                    _toCoordinates = value;
                    if(_toCoordinates != null)
                    {
                        foreach(InputCoordinate ic in _toCoordinates)
                            ic.PropertyChanged += InputCoordinateChangedEvent;
                    }
                    OnPropertyChanged(nameof(ToCoordinates), true);
                }
            }
        }

        /// <summary>
        /// Only a change to Used reruns matching. Unticking a row therefore republishes the results
        /// with that pair left out, and other property changes are ignored.
        /// </summary>
        private void InputCoordinateChangedEvent(object sender, PropertyChangedEventArgs e)
        {
            // Update match if the user changes checked status in any row.
            if(e.PropertyName == nameof(InputCoordinate.Used))       
                MatchCoordinates();
        }

        /// <summary>
        /// Turning the mode on clears _idMatching without an IdMatching notification and rematches.
        /// Turning it off does nothing more, so both modes can end up off.
        /// </summary>
        public bool IndexMatching
        {
            get
            {
                return _indexMatching;
            }
            set
            {
                if (_indexMatching != value)
                {
                    _indexMatching = value;
                    if (IndexMatching)
                    {
                        _idMatching = false;
                        MatchCoordinates();
                    }
                    OnPropertyChanged(nameof(IndexMatching), true);
                }
            }
        }

        /// <summary>
        /// Mirror of IndexMatching: turning it on clears _indexMatching directly and rematches.
        /// </summary>
        public bool IdMatching
        {
            get
            {
                return _idMatching;
            }
            set
            {
                if (_idMatching != value)
                {
                    _idMatching = value;
                    if (IdMatching)
                    {
                        _indexMatching = false;
                        MatchCoordinates();
                    }
                    OnPropertyChanged(nameof(IdMatching), true);
                }
            }
        }

        /// <summary>
        /// The getter shows the NotSet resource for a null or empty name, while the setter compares
        /// and stores the raw value.
        /// </summary>
        public string FromContainerName
        {
            get
            {
                if (!string.IsNullOrEmpty(_fromContainerName))
                    return _fromContainerName;
                else
                    return Properties.ResourceKeys.NotSet;
            }
            set
            {
                if (_fromContainerName != value)
                {
                    _fromContainerName = value;
                    OnPropertyChanged(nameof(FromContainerName), true);
                }
            }
        }

        /// <summary>
        /// Same placeholder rule as FromContainerName, for the target container.
        /// </summary>
        public string ToContainerName
        {
            get
            {
                if (!string.IsNullOrEmpty(_toContainerName))
                    return _toContainerName;
                else
                    return Properties.ResourceKeys.NotSet;
            }
            set
            {
                if (_toContainerName != value)
                {
                    _toContainerName = value;
                    OnPropertyChanged(nameof(ToContainerName), true);
                }
            }
        }

        /// <summary>
        /// Each new non-null system refreshes FromSystemInfo through SetSystemInfo.Apply, and null
        /// clears it. The info is updated before the system change is announced.
        /// </summary>
        public CoordinateSystem FromCoordinateSystem
        {
            get
            {
                return _fromCoordinateSystem;
            }
            set
            {
                if (_fromCoordinateSystem != value)
                {
                    _fromCoordinateSystem = value;
                    if (value != null)
                    {
                        CoordinateSystemInfo info = null;
                        SetSystemInfo.Apply(FromCoordinateSystem, out info, _serviceProvider);
                        FromSystemInfo = info;
                    }
                    else
                        FromSystemInfo = null;
                    OnPropertyChanged(nameof(FromCoordinateSystem), true);
                }
            }
        }

        /// <summary>
        /// Same as FromCoordinateSystem: the info is refreshed or cleared before ToCoordinateSystem
        /// is announced.
        /// </summary>
        public CoordinateSystem ToCoordinateSystem
        {
            get
            {
                return _toCoordinateSystem;
            }
            set
            {
                if (_toCoordinateSystem != value)
                {
                    _toCoordinateSystem = value;
                    if (value != null)
                    {
                        CoordinateSystemInfo info = null;
                        SetSystemInfo.Apply(ToCoordinateSystem, out info, _serviceProvider);
                        ToSystemInfo = info;
                    }
                    else
                        ToSystemInfo = null;
                    OnPropertyChanged(nameof(ToCoordinateSystem), true);
                }
            }
        }

        /// <summary>
        /// Set only by the FromCoordinateSystem setter; it notifies on reference change.
        /// </summary>
        public CoordinateSystemInfo FromSystemInfo
        {
            get
            {
                return _fromSystemInfo;
            }
            set
            {
                if (_fromSystemInfo != value)
                {
                    _fromSystemInfo = value;
                    OnPropertyChanged(nameof(FromSystemInfo), true);
                }
            }
        }
        /// <summary>
        /// Set only by the ToCoordinateSystem setter; it notifies on reference change.
        /// </summary>
        public CoordinateSystemInfo ToSystemInfo
        {
            get
            {
                return _toSystemInfo;
            }
            set
            {
                if (_toSystemInfo != value)
                {
                    _toSystemInfo = value;
                    OnPropertyChanged(nameof(ToSystemInfo), true);
                }
            }
        }
        #endregion
    }
}
