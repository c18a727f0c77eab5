/*
 * Keeps the second step of an estimation: it takes matched coordinate pairs, shows them in a
 * collection view, fits a plane transformation to the pairs marked Used, and publishes the outcome
 * with a triangle mesh of the used points. Data enters through the MatchedCoordinatesChangedEvent
 * handler or LoadResults. It then passes through SetResultCoordinates, InitEstimation and
 * PrepareForEstimation and reaches StartParallelEstimation, which calls the estimator directly and
 * then EstimationCompleted. Changing EstimationType or a user setting reruns the estimation, and
 * so may toggling a coordinate's Used flag; IsSelected changes redraw the map unless a batch
 * selection is running. Results leave only as an EstimationCompletedEvent through a private
 * EventAggregator that other view models join via AddSubscriber.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using GTransGUI.ViewModel.Events;
using System.Threading.Tasks;
using System.Threading;
using MIConvexHull;
using GTransCLR;

namespace GTransGUI.ViewModel
{
    /// <summary>
    /// Payload from the match view; the handler in this class reads only FromCoordinateSystem and
    /// ResultCoordinates.
    /// </summary>
    public class MatchedCoordinatesChangedEvent
    {
        public ResultCoordinate[] ResultCoordinates;
        public CoordinateSystem FromCoordinateSystem;
        public CoordinateSystem ToCoordinateSystem;
    }

    /// <summary>
    /// Published after every finished estimation; all three arrays are null when the coordinate
    /// list was emptied.
    /// </summary>
    public class EstimationCompletedEvent
    {
        public ResultCoordinate[] AllCoordinates;
        public ResultCoordinate[] UsedCoordinates;
        public ResidualTriangle[] ResidualTriangles;
    }

    public class EstimationResultControlViewModel : ViewModelBase, ISubscribeTo<MatchedCoordinatesChangedEvent>, ISubscribeTo<UserSettingsChangedEvent>
    {
        public delegate void ComputingEstimationComplete(object o, EventArgs e);
        public delegate void StartEstimationDelegate();
        /// <summary>
        /// Invoked first in every StartParallelEstimation call, before the from-system check, so
        /// listeners hear of a run even when no estimation follows.
        /// </summary>
        public StartEstimationDelegate StartEstimation;
        private EstimateParameters.EstimationType _estimationType;
        private IGTServiceProvider _serviceProvider;
        private TransformationPlaneSixParameter _transformationPlaneSixParameter;
        private EstimationInfo _estimationInfo;
        private EstimationInfoControlViewModel _estimationInfoVM;
        private ViewModelBase _parent;
        private EstimationMapHandler _mapHandler;
        private CoordinateSystem _fromCoordinateSystem;
        private EventAggregator _eventAggregator;
        /// <summary>
        /// _resultCoordinates holds every matched pair in list order; _usedCoordinates is the
        /// subset with Used set, rebuilt on each run, and each used cell's Index is its position in
        /// that subset.
        /// </summary>
        private ResultCoordinate[] _resultCoordinates, _usedCoordinates;
        private ResidualTriangle[] _residualTriangles;

        private ObservableCollection<ResultCoordinate> _resultCoordinatesCollection;
        private ICollectionView _resultCoordinatesCollectionView;
        private EstimateParametersParallel _estimateParametersParallel;
        private Task _estimateParametersTask;
        private CancellationTokenSource _cancellationTokenSource;
        private CancellationToken _cancellationToken;

        public event ComputingEstimationComplete OnComputingEstimationComplete;

        /// <summary>
        /// Column visibility starts at name and residual only; subscribing to user settings makes
        /// any settings change rerun the estimation through Handle.
        /// </summary>
        public EstimationResultControlViewModel(IGTServiceProvider serviceProvider, EstimationInfo estimationInfo, ViewModelBase parent)
        {
            _serviceProvider = serviceProvider;
            _estimationInfo = estimationInfo;
            _parent = parent;
            ShowNameColumn = true;
            ShowVxColumn = false;
            ShowVyColumn = false;
            ShowResidualColumn = true;
            ShowStdUncertaintyColumn = false;
            ShowNormalizedResidualColumn = false;
            _disableRenderUpdates = false;

            EstimationInfoVM = new EstimationInfoControlViewModel(_serviceProvider, _estimationInfo);
            _eventAggregator = new EventAggregator();
            _serviceProvider.Settings.UserSettings.AddSubscriber<UserSettingsChangedEvent>(this);
        }

        // _mapHandler should never be null, because the EstimationMapView is inside this view model
        public EstimationInfo EstimationInfo
        {
            get { return _estimationInfo; }
        }

        /// <summary>
        /// The new handler receives SelectResultCoordinates, so points picked on the map are marked
        /// selected here and the map is redrawn once.
        /// </summary>
        public EstimationMapHandler MapHandler
        {
            set
            {
                if (_mapHandler != value)
                {
                    _mapHandler = value;
                    MapHandler.SetSelectResultCoordinatesDelegate(SelectResultCoordinates);
                    OnPropertyChanged(nameof(MapHandler));
                }
            }
            get { return _mapHandler; }
        }

        /// <summary>
        /// Subscribers to EstimationCompletedEvent register here, because the aggregator is private
        /// to this view model.
        /// </summary>
        public void AddSubscriber<T>(ISubscribeTo<T> subscriber)
        {
            _eventAggregator.AddSubscriber(subscriber);
        }

        // Match Coordinates view gives information of every change
        void ISubscribeTo<MatchedCoordinatesChangedEvent>.Handle(MatchedCoordinatesChangedEvent e)
        {
            // Writing the field bypasses the FromCoordinateSystem setter, so no PropertyChanged is
            // raised for it.
            _fromCoordinateSystem = e.FromCoordinateSystem;
            SetResultCoordinates(e.ResultCoordinates);
        }

        /// <summary>
        /// The event's content is not read; every user setting change reruns the estimation.
        /// </summary>
        public void Handle(UserSettingsChangedEvent e)
        {
            StartParallelEstimation();
        }

        public TransformationPlaneSixParameter Transformation
        {
            set
            {
                if (_transformationPlaneSixParameter != value)
                {
                    _transformationPlaneSixParameter = value;
                    OnPropertyChanged(nameof(Transformation));
                }
            }
            get { return _transformationPlaneSixParameter; }
        }

        public EstimationInfoControlViewModel EstimationInfoVM
        {
            set
            {
                if (_estimationInfoVM != value)
                {
                    _estimationInfoVM = value;
                    OnPropertyChanged(nameof(EstimationInfoVM));
                }
            }
            get { return _estimationInfoVM; }
        }

        public EstimateParameters.EstimationType EstimationType
        {
            set
            {
                // The estimation runs before PropertyChanged, so bindings see the new type only
                // after the results were recomputed; PrepareForEstimation also writes this
                // property, which starts a run from inside it.
                if (EstimationType != value)
                {
                    _estimationType = value;
                    StartParallelEstimation();
                    OnPropertyChanged(nameof(EstimationType));
                }
            }
            get { return _estimationType; }
        }

        public ICollectionView ResultCoordinatesCollectionView
        {
            set
            {
                if (_resultCoordinatesCollectionView != value)
                {
                    _resultCoordinatesCollectionView = value;
                    OnPropertyChanged(nameof(ResultCoordinatesCollectionView));
                }
            }
            get { return _resultCoordinatesCollectionView; }
        }

        public ResultCoordinate[] ResultCoordinates
        {
            get { return _resultCoordinates; }
        }

        public ResultCoordinate[] UsedCoordinates
        {
            get { return _usedCoordinates; }
        }

        public ResidualTriangle[] ResidualTriangles
        {
            get { return _residualTriangles; }
        }

        // Here is the starting point of the second step
        private bool InitEstimation(ResultCoordinate[] resultCoordinates)
        {
            // Removing eventhandlers from the old ResultCoordinates list, this is important, because otherwise the 
            // dynamic behavior works incorrectly
            if (_resultCoordinates != null)
            {
                // Detaching first stops Used or IsSelected changes on discarded coordinates from
                // triggering runs for the new list.
                foreach (ResultCoordinate resultCoordinate in _resultCoordinates)
                    resultCoordinate.PropertyChanged -= ResultCoordinateChanged;
            }

            _resultCoordinates = resultCoordinates;

            // Add new eventhandler
            if (_resultCoordinates != null)
            {
                // Here nrUsed counts every coordinate whatever its Used flag; PrepareForEstimation
                // later replaces it with the count of Used ones.
                EstimationInfo.NrMatched = _resultCoordinates.Length;
                int nrUsed = 0;
                foreach (ResultCoordinate resultCoordinate in _resultCoordinates)
                {
                    resultCoordinate.PropertyChanged += ResultCoordinateChanged;
                    nrUsed++;
                }

                 EstimationInfo.NrUsed = nrUsed;
            }
            else
            {
                // Null input empties the info panel and the list and returns false, so
                // SetResultCoordinates stops before any estimation.
                EstimationInfo.Clear();
                EstimationInfoVM.Refresh();

                _resultCoordinatesCollection = new ObservableCollection<ResultCoordinate>();
                ResultCoordinatesCollectionView = CollectionViewSource.GetDefaultView(_resultCoordinatesCollection);
                return false;
            }

            return true;
        }


        // The criteria might be changed here
        private bool PrepareForEstimation()
        {
            // Recounts Used pairs and sets the unknown count of the chosen type, from 0 for
            // Identity up to 6 for Affine.
            if (_resultCoordinates != null)
            {
                EstimationInfo.NrMatched = _resultCoordinates.Length;
                int nrUsed = 0;
                foreach (ResultCoordinate resultCoordinate in _resultCoordinates)
                {
                    if (resultCoordinate.Used)
                        nrUsed++;
                }

                EstimationInfo.NrUsed = nrUsed;
                switch (EstimationType)
                {
                    case EstimateParameters.EstimationType.Identity:
                        EstimationInfo.NrUnknowns = 0;
                        break;
                    case EstimateParameters.EstimationType.Translation:
                        EstimationInfo.NrUnknowns = 2;
                        break;
                    case EstimateParameters.EstimationType.Unitary:
                        EstimationInfo.NrUnknowns = 3;
                        break;
                    case EstimateParameters.EstimationType.Helmert:
                        EstimationInfo.NrUnknowns = 4;
                        break;
                    case EstimateParameters.EstimationType.Affine:
                        EstimationInfo.NrUnknowns = 6;
                        break;
                }

                // Set EstimationType to the type with fewest unknowns, which follow the criteria (when 2-4 unknowns)
                if (EstimationInfo.NrUsed < EstimationInfo.NrUnknowns)
                {
                    // Example: 2 used points with Affine picked give NrUsed 2 < 6 and et1 =
                    // Helmert; if Affine compares greater than Helmert in the enum's order, the
                    // setter lowers the type and runs the estimation, and false keeps the caller
                    // from starting a second run. With 3 to 5 used points et1 stays Affine.
                    var et = EstimationType;
                    var et1 = EstimateParameters.EstimationType.Affine;
                    if (EstimationInfo.NrUsed < 3)
                    {
                        if (EstimationInfo.NrUsed >= 2)
                            et1 = EstimateParameters.EstimationType.Helmert;
                        else if (EstimationInfo.NrUsed >= 1)
                            et1 = EstimateParameters.EstimationType.Translation;
                        // With no used point the type is kept: StartParallelEstimation has nothing to estimate.
                    }

                    if (et > et1)
                    {
                        EstimationType = et1;
                        return false;
                    }
                }
            }
            else
            {
                // Without coordinates all counts are zeroed and false stops the caller.
                EstimationInfo.NrUsed = 0;
                EstimationInfo.NrMatched = 0;
                EstimationInfo.NrUnknowns = 0;
                return false;
            }

            return true;
        }

        private void SetResultCoordinates(ResultCoordinate[] resultCoordinates)
        {
            if (!InitEstimation(resultCoordinates))
                return;
            // Make the observablecollection, that the Result Coordinates are showed in the control EstimationResultView
            // (before PrepareForEstimation: a type it lowers is estimated at once from the view)
            _resultCoordinatesCollection = new ObservableCollection<ResultCoordinate>(_resultCoordinates);
            ResultCoordinatesCollectionView = CollectionViewSource.GetDefaultView(_resultCoordinatesCollection);
            // False means no coordinates, or the type was lowered and the EstimationType setter
            // has already run the estimation.
            if (!PrepareForEstimation())
                return;

            if (_resultCoordinates != null)
            {
                EstimationInfo.NrMatched = _resultCoordinates.Length;

                int nrUsed = 0;
                foreach (ResultCoordinate resultCoordinate in _resultCoordinates)
                {
                    // Each coordinate gets the shared EstimationInfo, which
                    // StartParallelEstimation assigns again on every run.
                    resultCoordinate.EstimationInfo = EstimationInfo;
                    nrUsed++;
                }

                // All available coordinates will be used for estimation.
                EstimationInfo.NrUsed = nrUsed;

                StartParallelEstimation();
            }
            else
            {
                // Publishing an event with null arrays lets subscribers clear what they show.
                _resultCoordinatesCollection = new ObservableCollection<ResultCoordinate>();
                ResultCoordinatesCollectionView = CollectionViewSource.GetDefaultView(_resultCoordinatesCollection);

                EstimationInfo.Clear();
                EstimationInfoVM.Refresh();
                _eventAggregator.PublishEvent(new EstimationCompletedEvent()
                {
                    AllCoordinates = null,
                    UsedCoordinates = null,
                    ResidualTriangles = null
                });
            }
        }

        private void ResultCoordinateChanged(object sender, PropertyChangedEventArgs e)
        {
            // A Used toggle recounts and may lower the type; when PrepareForEstimation returns
            // false, either nothing is estimated or the setter already did it.
            if (e.PropertyName == "Used")
            {
                if (!PrepareForEstimation())
                    return;

                StartParallelEstimation();
            }
            else if (e.PropertyName == "IsSelected" && !_disableRenderUpdates)
                _mapHandler.RedrawCoordinates();
        }

        public void SelectResultCoordinates(ResultCoordinate[] coordinates)
        {
            // If the ResultCoordinate wasn't checked, we should cancel the selected
            _disableRenderUpdates = true;
            // Every flag is cleared and then set for the given points; without the suppression
            // flag each change would redraw the map, and the single redraw below replaces them
            // all.
            foreach (ResultCoordinate resultCoordinate in _resultCoordinates)
                resultCoordinate.IsSelected = false;

            foreach (ResultCoordinate coordinate in coordinates)
                coordinate.IsSelected = true;

            if (_mapHandler != null)
                _mapHandler.RedrawCoordinates();
            _disableRenderUpdates = false;
        }

        /// <summary>
        /// The type goes into the field so its setter starts no run; SetResultCoordinates then
        /// estimates once, and PropertyChanged follows; _mapHandler must already be set.
        /// </summary>
        public void LoadResults(ResultCoordinate[] coordinates, CoordinateSystem fromSystem, EstimateParameters.EstimationType estimationType)
        {
            FromCoordinateSystem = fromSystem;
            _mapHandler.FromSystem = fromSystem;
            _estimationType = estimationType;

            SetResultCoordinates(coordinates);

            OnPropertyChanged(nameof(EstimationType));
        }

        private void StartParallelEstimation()
        {
            if (StartEstimation != null)
                StartEstimation();

            // The file is not yet loaded
            if (FromCoordinateSystem == null)
                return;


            #region _resultCoordinates
            // Enumerating the collection view takes its current order, so a sort in the grid
            // becomes the array order; nulls are dropped and a fresh collection and view replace
            // the old ones.
            _resultCoordinates =
                ResultCoordinatesCollectionView.Cast<ResultCoordinate>().Where(n => n != null).ToArray();
            _resultCoordinatesCollection = new ObservableCollection<ResultCoordinate>(_resultCoordinates);
            ResultCoordinatesCollectionView = CollectionViewSource.GetDefaultView(_resultCoordinatesCollection);
            #endregion

            _usedCoordinates = _resultCoordinates.Where(cell => cell != null && cell.Used).ToArray();

            EstimationInfo.NrMatched = _resultCoordinates.Length;
            EstimationInfo.NrUsed = _usedCoordinates.Length;

            // With no used pair the counts are updated but no event is published and the previous
            // results stay.
            if (_usedCoordinates.Length == 0)
                return;

            var unusedCoordinates = _resultCoordinates.Where(cell => cell != null && !cell.Used);

            // Initialise indices
            int i = 0;
            // Example: five pairs with positions 0, 2 and 4 used get indices 0, 1, 2; the other
            // two get -1 and lose their results.
            foreach(var cell in _usedCoordinates)
            {
                cell.Index = i;
                i++;
            }

            foreach(var cell in unusedCoordinates)
            {
                cell.Result = null;
                cell.Index = -1;
            }

            foreach (var cell in _resultCoordinates)
            {
                // Result objects are created only for used pairs that lack one, so existing
                // results are reused across runs.
                if (cell.Used && cell.Result == null && FromCoordinateSystem != null)
                    cell.Result = new EstimationResult2D(_serviceProvider, FromCoordinateSystem);

                cell.EstimationInfo = _estimationInfo;
            }

            // The estimator works only on the used pairs and writes statistics into the shared
            // EstimationInfo.
            var estimateParameters = new EstimateParametersPlane(_serviceProvider, _usedCoordinates, _estimationType);
            TransformationPlaneSixParameter transformationPlaneSixParameter = estimateParameters.GetResults(_estimationInfo);

            Transformation = transformationPlaneSixParameter;
            // Counts used pairs whose result carries a warning, shown as normalized-residual
            // warnings.
            int nrNormalizedResidualWarnings = _usedCoordinates.Where(cell => cell != null && cell.Used && cell.Result != null && cell.Result.HasWarning).Count();
            EstimationInfo.NrNormalizedResidualWarnings = nrNormalizedResidualWarnings;
            // The estimator's unknown count replaces the value derived from the type in
            // PrepareForEstimation.
            EstimationInfo.NrUnknowns = estimateParameters.NrUnknowns;

            if(!estimateParameters.Converged)
            {
                // A non-converged fit shows a modal warning that includes the configured maximum
                // number of iterations; the results are still published afterwards.
                Dialogs.GTransMessageBoxViewModel messageBoxViewModel = new Dialogs.GTransMessageBoxViewModel()
                {
                    Caption = Properties.ResourceKeys.Warning,
                    OkOnly = true,
                    Message = string.Format(Properties.Resource.WarningEstimationConverge, _serviceProvider.Settings.UserSettings.EstimationPlaneMaxNrIterations),
                    Header = Properties.ResourceKeys.Message
                };

                _serviceProvider.DialogService.ShowDialog(this, messageBoxViewModel);
            }

            EstimationCompleted();
        }

        /// <summary>
        /// With four or more points, MIConvexHull builds a Delaunay triangulation with tolerance
        /// 1e-10, and each cell's three vertices become one triangle. Three points form a single
        /// triangle, fewer give an empty array, and any exception during triangulation also gives
        /// an empty array.
        /// </summary>
        public static ResidualTriangle[] CreateDelaunayTriangulation(ResultCoordinate[] coordinates)
        {
            List<ResidualTriangle> residualTriangleList = new List<ResidualTriangle>();

            if(coordinates.Length >= 4)
            {
                try
                {
                    var triangulation = Triangulation.CreateDelaunay<ResultCoordinate>(coordinates, 1e-10);
                    foreach (var cell in triangulation.Cells)
                    {
                        var newCell = new ResidualTriangle(cell.Vertices[0], cell.Vertices[1], cell.Vertices[2]);
                        residualTriangleList.Add(newCell);
                    }

                    return residualTriangleList.ToArray();
                }
                catch (ConvexHullGenerationException)
                {
                    // MIConvexHull can not handle this data. One possible cause is that the coordinates are 
                    // positioned on a line. Then we can skip to create a mash. 
                    return new ResidualTriangle[] { };
                }
                catch (Exception)
                {
                    return new ResidualTriangle[] { };
                }
            }

            if (coordinates.Length == 3)
            {
                var newCell = new ResidualTriangle(coordinates[0], coordinates[1], coordinates[2]);
                return new ResidualTriangle[] { newCell };
            }

            return new ResidualTriangle[] { };
        }

        /// <summary>
        /// Refreshes the info panel, rebuilds the mesh from the used pairs only, publishes all
        /// three arrays and then releases the task state.
        /// </summary>
        private void EstimationCompleted()
        {
            EstimationInfoVM.Refresh();

            _residualTriangles = CreateDelaunayTriangulation(_usedCoordinates);

            _eventAggregator.PublishEvent(new EstimationCompletedEvent()
            {
                AllCoordinates = _resultCoordinates,
                UsedCoordinates = _usedCoordinates,
                ResidualTriangles = _residualTriangles
            });

            CleanUp();
        }

        public CoordinateSystem FromCoordinateSystem
        {
            set
            {
                if (_fromCoordinateSystem != value)
                {
                    _fromCoordinateSystem = value;
                    OnPropertyChanged(nameof(FromCoordinateSystem));
                }
            }
            get { return _fromCoordinateSystem; }
        }

        /// <summary>
        /// Drops the task reference and detaches EstimationCompleted from the parallel estimator,
        /// if one is set, so it cannot fire again.
        /// </summary>
        private void CleanUp()
        {
            _estimateParametersTask = null;
            if (_estimateParametersParallel != null)
                _estimateParametersParallel.WorkCompletedEvent -= EstimationCompleted;
            _estimateParametersParallel = null;
        }

        #region Properties
        private bool _showNameColumn;
        public bool ShowNameColumn
        {
            set
            {
                if (_showNameColumn != value)
                {
                    _showNameColumn = value;
                    OnPropertyChanged(nameof(ShowNameColumn));
                }
            }
            get { return _showNameColumn; }
        }
        private bool _showVxColumn;
        public bool ShowVxColumn
        {
            set
            {
                if (_showVxColumn != value)
                {
                    _showVxColumn = value;
                    OnPropertyChanged(nameof(ShowVxColumn));
                }
            }
            get { return _showVxColumn; }
        }
        private bool _showVyColumn;
        public bool ShowVyColumn
        {
            set
            {
                if (_showVyColumn != value)
                {
                    _showVyColumn = value;
                    OnPropertyChanged(nameof(ShowVyColumn));
                }
            }
            get { return _showVyColumn; }
        }
        private bool _showResidualColumn;
        public bool ShowResidualColumn
        {
            set
            {
                if (_showResidualColumn != value)
                {
                    _showResidualColumn = value;
                    OnPropertyChanged(nameof(ShowResidualColumn));
                }
            }
            get { return _showResidualColumn; }
        }

        private bool _showStdUncertaintyColumn;
        public bool ShowStdUncertaintyColumn
        {
            set
            {
                if (_showStdUncertaintyColumn != value)
                {
                    _showStdUncertaintyColumn = value;
                    OnPropertyChanged(nameof(ShowStdUncertaintyColumn));
                }
            }
            get { return _showStdUncertaintyColumn; }
        }

        private bool _showNormalizedResidualColumn;
        public bool ShowNormalizedResidualColumn
        {
            set
            {
                if (_showNormalizedResidualColumn != value)
                {
                    _showNormalizedResidualColumn = value;
                    OnPropertyChanged(nameof(ShowNormalizedResidualColumn));
                }
            }
            get { return _showNormalizedResidualColumn; }
        }

        #endregion


        #region ShowCommands

        /// <summary>
        /// True only inside SelectResultCoordinates, where it suppresses the per-coordinate
        /// redraws.
        /// </summary>
        private bool _disableRenderUpdates;
        #endregion
    }
}
