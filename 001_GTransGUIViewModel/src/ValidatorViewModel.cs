/*
 * Exposes a Validator domain object that is read-only with no parent and otherwise mirrors the
 * parent's IsReadOnly, ignoring the base class rules.
 */
namespace GTransGUI.ViewModel {
    using GTransCLR;

    public class ValidatorViewModel : GTransObjectViewModel {
        public ValidatorViewModel(GTransViewModelService viewModelService, Validator validator) : base(viewModelService, validator) { }
        /// <summary>
        /// This getter skips the base logic and so never raises the IsReadOnly change notification
        /// itself.
        /// </summary>
        public override bool IsReadOnly {
            get {
                if (Parent == null) {
                    return true;
                }

                return Parent.IsReadOnly;
            }
        }
    }
}
