/*
 * Exposes a LuaCoordinateOperator's script text for editing. Every property change raised by the
 * domain object is forwarded as a value change, so script edits update the status and refresh the
 * parent chain.
 */
namespace GTransGUI.ViewModel {
    using GTransCLR;
    using System.ComponentModel;

    public class LuaCoordinateOperatorViewModel : CoordinateOperatorViewModel {
        private LuaCoordinateOperator _luaCoordinateOperator;
        public LuaCoordinateOperatorViewModel(GTransViewModelService viewModelService, LuaCoordinateOperator luaCoordinateOperator) 
            : base(viewModelService, luaCoordinateOperator) {
            _luaCoordinateOperator = luaCoordinateOperator;
            // This subscribes the class's private handler, which passes every property name on
            // with isValue true, including IsLocked.
            _luaCoordinateOperator.PropertyChanged += DomainModelPropertyChanged;
        }
        public override string ClassName {
            get {
                return "LuaCoordinateOperator";
            }
        }
        public override string DisplayName {
            get {
                return Properties.ResourceKeys.LuaCoordinateOperator;
            }
        }

        // Getters setters
        public string LuaCode {
            get {
                return _luaCoordinateOperator.LuaCode;
            }
            set {
                // The comparison keeps an unchanged script from marking the object Modified.
                if (LuaCode != value) {
                    _luaCoordinateOperator.LuaCode = value;
                    OnPropertyChanged("LuaCode", true);
                }
            }
        }

        // Observers
        private void DomainModelPropertyChanged(object sender, PropertyChangedEventArgs e) {
            OnPropertyChanged(e.PropertyName, true);
        }
    }
}
