/*
 * Forwards two event-bus notifications to an EstimationMapHandler. Changes to the matched
 * coordinates either reset the handler's coordinate systems or clear its layers, and a finished
 * estimation passes its result arrays on for drawing. MapHandler must be assigned before either
 * event arrives, since both handlers call it without a null check.
 */
using GTransCLR;
using GTransGUI.DomainModel;
using GTransGUI.DomainModel.Services;
using Mapsui.Layers;
using System.Windows.Controls;

namespace GTransGUI.ViewModel
{
    public class EstimationMapViewModel : ToolViewModel, ISubscribeTo<MatchedCoordinatesChangedEvent>, ISubscribeTo<EstimationCompletedEvent>

    {
        private IWorkspaceHandler _workspaceHandler;
        private MvvmDialogs.IDialogService _dialogService;

        private EstimationMapHandler _mapHandler;

        private IGTServiceProvider _serviceProvider;

        public EstimationMapViewModel(IGTServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public IGTServiceProvider ServiceProvider
        {
            get { return _serviceProvider; }
        }        

        public EstimationMapHandler MapHandler
        {
            get { return _mapHandler; }
            set
            {
                if (_mapHandler != value)
                {
                    _mapHandler = value;
                    OnPropertyChanged("MapHandler");
                }
            }
        }

        public void Handle(MatchedCoordinatesChangedEvent e)
        {
            // Only the two coordinate systems are passed on; the coordinates themselves reach the
            // map through EstimationCompletedEvent. A missing coordinate list or a missing system
            // clears the layers instead.
            if ((e.ResultCoordinates != null) &&
                (e.FromCoordinateSystem != null) &&
                (e.ToCoordinateSystem != null))
            {
                _mapHandler.SetNewCoordinateSystems(e.FromCoordinateSystem, e.ToCoordinateSystem);
            }
            else
            {
                _mapHandler.Clear();
            }
            
        }

        public void Handle(EstimationCompletedEvent e)
        {
            // All, used and triangle results go over in one call, so the handler builds the points
            // before the triangles.
            _mapHandler.EstimationCompletedEvent(e.AllCoordinates, e.UsedCoordinates, e.ResidualTriangles);
        }
    }
}
