namespace GTransGUI.ViewModel
{
    using GTransCLR;
    using GTransGUI.DomainModel;
    using GTransGUI.ViewModel.Events;
    using Properties;
    using MvvmDialogs;
    using System.Text;

    /// <summary>
    /// This class is the view model for the transformation of the height in an inclined plane
    /// </summary>
    public class TransformationHeightInclinedPlaneViewModel : CoordinateOperatorViewModel
    {
        
        #region Fields

        /// <summary>
        /// The transformation of the height in an inclined plane
        /// </summary>
        private TransformationHeightInclinedPlane _transformationHeightInclinedPlane;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TransformationHeightInclinedPlaneViewModel" /> class
        /// </summary>
        /// <param name="viewModelService">The view model service</param>
        /// <param name="transformationHeightInclinedPlane">The domain model of the <see cref="TransformationHeightInclinedPlaneViewModel" /></param>
        public TransformationHeightInclinedPlaneViewModel(GTransViewModelService viewModelService, TransformationHeightInclinedPlane transformationHeightInclinedPlane)
            : base(viewModelService, transformationHeightInclinedPlane)
        {
            // Reads the domain model once through the typed property; the result is not used.
            var ignoredBinding1 = TransformationHeightInclinedPlane;

            Initialize();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets and sets the transformation of the height in an inclined plane
        /// </summary>
        public TransformationHeightInclinedPlane TransformationHeightInclinedPlane
        {
            // Returns null when the base object is not a TransformationHeightInclinedPlane, and
            // the property getters below then throw.
            get { return this.GTransObject as TransformationHeightInclinedPlane; }
            set
            {
                if (this.TransformationHeightInclinedPlane != value)
                {
                    if (this.TransformationHeightInclinedPlane != null)
                    {
                        this.TransformationHeightInclinedPlane.PropertyChanged -= this.DomainModelPropertyChanged;
                    }

                    // Stores the value in the underlying object that the getter reads.
                    this.GTransObject = value;
                    this.OnPropertyChanged("TransformationHeightInclinedPlane");

                    if (this.TransformationHeightInclinedPlane != null)
                    {
                        this.TransformationHeightInclinedPlane.PropertyChanged += this.DomainModelPropertyChanged;
                    }
                }
            }
        }

        public override string ClassName { get { return "TransformationHeightInclinedPlane"; } }

        /// <summary>
        /// The NormalX, NormalY and NormalZ setters change this vector in place, so they raise no
        /// change notice for Normal itself.
        /// </summary>
        public Vector3<double> Normal
        {
            get { return this.TransformationHeightInclinedPlane.Normal; }
            set
            {
                this.TransformationHeightInclinedPlane.Normal = value;
                this.OnPropertyChanged("Normal");
            }
        }

        public double Offset
        {
            get { return this.TransformationHeightInclinedPlane.Offset; }
            set
            {
                this.TransformationHeightInclinedPlane.Offset = value;
                this.OnPropertyChanged("Offset");
            }
        }

        public bool InverseParam
        {
            get { return this.TransformationHeightInclinedPlane.InverseParam; }
            set
            {
                this.TransformationHeightInclinedPlane.InverseParam = value;
                this.OnPropertyChanged("InverseParam");
            }
        }

        #endregion

        /// <summary>
        /// Initializes the view model
        /// </summary>
        private void Initialize()
        {
        }

        /// <summary>
        /// returns display name (from resources)
        /// </summary>
        public override string DisplayName
        {
            get 
            {
                return ResourceKeys.TransformationHeightInclinedPlane;
            } 
        }


        /// <summary>
        /// Gets an error message indicating what is wrong with the specified property or field.
        /// </summary>
        /// <param name="columnName">name of the property or field</param>
        /// <returns>Error message</returns>
        public override string this[string columnName]
        {
            get
            {
                // Nothing is ever appended here, so this indexer always returns null.
                var messageBuilder = new StringBuilder();

                if (messageBuilder.Length != 0)
                {
                    return messageBuilder.Remove(messageBuilder.Length - 1, 1).ToString();
                }

                return null;
            }
        }

        /// <summary>
        /// X component of the normal
        /// </summary>
        public double NormalX
        {
            get { return this.Normal.X; }
            set
            {
                if (this.NormalX != value)
                {
                    // All three component notices are raised together, so any binding on one
                    // component re-reads the others.
                    this.Normal.X = value;
                    this.OnPropertyChanged("NormalX");
                    this.OnPropertyChanged("NormalY");
                    this.OnPropertyChanged("NormalZ");
                }
            }
        }

        /// <summary>
        /// Y component of the normal
        /// </summary>
        public double NormalY
        {
            get { return this.Normal.Y; }
            set
            {
                if (this.NormalY != value)
                {
                    this.Normal.Y = value;
                    this.OnPropertyChanged("NormalX");
                    this.OnPropertyChanged("NormalY");
                    this.OnPropertyChanged("NormalZ");
                }
            }
        }

        /// <summary>
        /// Z component of the normal
        /// </summary>
        public double NormalZ
        {
            get { return this.Normal.Z; }
            set
            {
                if (this.NormalZ != value)
                {
                    this.Normal.Z = value;
                    this.OnPropertyChanged("NormalX");
                    this.OnPropertyChanged("NormalY");
                    this.OnPropertyChanged("NormalZ");
                }
            }
        }

        /// <summary>
        /// Calculates square of lenght of the normal
        /// </summary>
        private double NormalLengthSqrd()
        {
            // Gives the squared length, with no square root. For a normal of (3, 4, 0) it returns
            // 25.
            return this.Normal.X * this.Normal.X + this.Normal.Y * this.Normal.Y + this.Normal.Z * this.Normal.Z;
        }
    }
}
