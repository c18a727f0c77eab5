/*
 * Runs one parameter estimation as a cancellable unit of work. Process prepares every input
 * coordinate, hands the coordinates to EstimateParametersPlane, stores the returned transformation
 * and then raises WorkCompletedEvent on the calling thread. Cancellation is checked before
 * preparing, before estimating and again afterwards, and each check throws
 * OperationCanceledException.
 */
using GTransCLR;
using System.Threading;
using static GTransGUI.ViewModel.EstimateParameters;

namespace GTransGUI.ViewModel
{
    public class EstimateParametersParallel
    {
        #region Constructor +++++++++++++++++
        public EstimateParametersParallel(IGTServiceProvider serviceProvider,CoordinateSystem coordinateSystem, CancellationToken cancellationToken, ResultCoordinate[] resultCoordinates, EstimateParameters.EstimationType estimationType, EstimationInfo estimationInfo)
        {
            _serviceProvider = serviceProvider;
            _coordinateSystem = coordinateSystem;
            _cancellationToken = cancellationToken;
            _resultCoordinates = resultCoordinates;
            _estimationType = estimationType;
            _estimationInfo = estimationInfo;
        }
        #endregion
        #region Properties +++++++++++++++++++
        public TransformationPlaneSixParameter Transformation
        {
            get { return _transformationPlaneSixParameter; }
        }
        public EstimationInfo EstimationInfo
        {
            get { return _estimationInfo; }
        }
        #endregion
        #region Methods +++++++++++++++++++++++
        public void Process()
        {
            _cancellationToken.ThrowIfCancellationRequested();

            foreach (var item in _resultCoordinates)
            {
                // A Result is created only for used coordinates that lack one, and only when a
                // coordinate system was supplied. Existing Results are reused.
                if (item.Used && item.Result == null && _coordinateSystem != null)
                {
                    item.Result = new EstimationResult2D(_serviceProvider,_coordinateSystem);
                }
                // Every coordinate, used or not, gets the same EstimationInfo instance that is
                // passed to GetResults.
                item.EstimationInfo = _estimationInfo;
            }
            
            _cancellationToken.ThrowIfCancellationRequested();
            var parameterEstimator = new EstimateParametersPlane(_serviceProvider,_resultCoordinates,_estimationType);
            TransformationPlaneSixParameter transformation = parameterEstimator.GetResults(_estimationInfo);
            // Stored before the final cancellation check, so after a late cancellation
            // Transformation can hold the result even though the event is not raised.
            _transformationPlaneSixParameter = transformation;
            if (_cancellationToken.IsCancellationRequested)
            {
                // another thread decided to cancel
                _cancellationToken.ThrowIfCancellationRequested();
            }
            // Raised on the thread that called Process, and only to handlers subscribed by then.
            WorkCompletedEvent?.Invoke();

        }
        #endregion
        #region Events ++++++++++++++++++++++++
        public delegate void WorkCompletedDelegate();
        public event WorkCompletedDelegate WorkCompletedEvent;
        #endregion

        private IGTServiceProvider _serviceProvider;
        private CoordinateSystem _coordinateSystem;
        private CancellationToken _cancellationToken;
        private ResultCoordinate[] _resultCoordinates;
        private EstimateParameters.EstimationType _estimationType;
        private EstimationInfo _estimationInfo;
        private TransformationPlaneSixParameter _transformationPlaneSixParameter;

    }
}
