/*
 * Defines a view model that adds nothing to ViewModelBase.
 */
namespace GTransGUI.ViewModel
{
    public class EstimationControlPanelViewModel : ViewModelBase
    {
        public EstimationControlPanelViewModel()
        {
        }
    }
}
