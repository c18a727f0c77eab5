/*
 * Wraps an MgrsConversion domain object so its origin corner and output precision can be bound and
 * edited. The typed property reads the base-held object with an as-cast. Its setter swaps the
 * object and moves the domain change subscription along with it.
 */
namespace GTransGUI.ViewModel {
    using GTransCLR;
    using System.ComponentModel;

    public class MgrsConversionViewModel : CoordinateOperatorViewModel {
        #region Fields    
        private MgrsConversion _mgrsConversion;
        /// <summary>
        /// The one member has value 0. Origo converts it to and from the domain enum by number.
        /// </summary>
        public enum OrigoEnum {
            LowerLeftCorner = 0
        };
        #endregion

        #region Constructor
        public MgrsConversionViewModel(GTransViewModelService viewModelService, MgrsConversion mgrsConversion)
            : base(viewModelService, mgrsConversion)
        {
            Initialize();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns null when the stored object is not an MgrsConversion.
        /// </summary>
        public MgrsConversion MgrsConversion {
            get {
                return GTransObject as MgrsConversion;
            }

            set {
                // The setter stores the value in the underlying object that the getter reads.
                if (MgrsConversion != value) {
                    if (MgrsConversion != null) {
                        // The handler is unhooked from the old object before the swap, so events
                        // from the replaced object no longer reach this view model.
                        MgrsConversion.PropertyChanged -= DomainModelPropertyChanged;
                    }
                    GTransObject = value;
                    OnPropertyChanged("MgrsConversion", true);
                    if (MgrsConversion != null) {
                        MgrsConversion.PropertyChanged += DomainModelPropertyChanged;
                    }

                }
            }
        }
        public override string ClassName {
            get {
                return "MgrsConversion";
            }
        }
        public OrigoEnum Origo {
            get {
                return (OrigoEnum)MgrsConversion.Origo;
            }

            // The setter has no equality check, so even an unchanged assignment marks the object
            // Modified unless it is locked.
            set {
                MgrsConversion.Origo = (MgrsConversion.OrigoEnum)value;
                OnPropertyChanged("Origo", true);
            }
        }
        public int OutputPrecision {
            get {
                return MgrsConversion.OutputPrecision;
            }

            set {
                MgrsConversion.OutputPrecision = value;
                OnPropertyChanged("OutputPrecision", true);
            }
        }
        #endregion


        #region Methods
        private void Initialize() {

        }
        public override string DisplayName {
            get {
                return Properties.ResourceKeys.MgrsConversion;
            }
        }
        #endregion
    }
}
