/*
 * Holds a GTransObject together with a ReferenceObject that callers set; this link plays no part
 * in the base validity or status rules.
 */
namespace GTransGUI.ViewModel {
    using GTransCLR;

    public class NameViewModel : GTransObjectViewModel {
        public NameViewModel(GTransViewModelService viewModelService, GTransObject obj) : base(viewModelService, obj) { }
        public GTransObjectViewModel ReferenceObject { get; set; }
    }
}
