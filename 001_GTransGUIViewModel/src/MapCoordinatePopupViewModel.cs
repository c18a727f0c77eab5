/*
 * Feeds a map popup for one result coordinate. It exposes the coordinate's name and the formatted
 * residual length and components of its result. Every change on the coordinate is passed on as an
 * all-properties notice.
 */
using System.ComponentModel;

namespace GTransGUI.ViewModel
{
    public class MapCoordinatePopupViewModel : ViewModelBase
    {
        private ResultCoordinate _coord;
        private EstimationResultControlViewModel _resultControl;

        public MapCoordinatePopupViewModel(ResultCoordinate coord, EstimationResultControlViewModel resultControl)
        {
            _coord = coord;
            _resultControl = resultControl;
            _coord.PropertyChanged += _coord_PropertyChanged;
        }

        private void _coord_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An empty property name marks every property as changed, so one handler refreshes
            // Residual, Vx, Vy and Name.
            OnPropertyChanged("");
        }

        public ResultCoordinate ResultCoord
        {
            get
            {
                return _coord;
            }
        }

        public EstimationResultControlViewModel ResultControl
        {
            get
            {
                return _resultControl;
            }
        }

        public string Residual
        {
            get
            {
                // If ResultCoord or its Result is null, the null-conditional chain returns null
                // instead of throwing.
                return ResultCoord?.Result?.StrLength;
            }
        }

        public string Vx
        {
            get
            {
                return ResultCoord?.Result?.StrVX;
            }
        }

        public string Vy
        {
            get
            {
                return ResultCoord?.Result?.StrVY;
            }
        }

        public string Name
        {
            get
            {
                return _coord.Name;
            }
        }
    }
}
