/*
 * Immutable pair of CoordinateSystemInfo values for the source and target coordinate systems of a
 * grid; both are fixed by the constructor and only exposed for reading.
 */
using GTransGUI.ViewModel.Utilities;

namespace GTransGUI.ViewModel
{
    public class GridMetaInfo: ViewModelBase
    {
        #region Fields
        private CoordinateSystemInfo _fromSystemInfo;
        private CoordinateSystemInfo _toSystemInfo;
        #endregion Fields

        #region Constructor

        /// <summary>
        /// Stores both arguments as given, with no null checks.
        /// </summary>
        public GridMetaInfo(CoordinateSystemInfo fromSystemInfo, CoordinateSystemInfo toSystemInfo)
        {            
            _fromSystemInfo = fromSystemInfo;
            _toSystemInfo = toSystemInfo;
        }
        #endregion Constructor

        #region Properites
        public CoordinateSystemInfo FromSystemInfo { get => _fromSystemInfo; }

        public CoordinateSystemInfo ToSystemInfo { get => _toSystemInfo; }
        #endregion Properites
    }
}
