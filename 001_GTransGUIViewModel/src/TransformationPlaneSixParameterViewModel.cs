namespace GTransGUI.ViewModel
{
    using System;
    using GTransCLR;
    using GTransGUI.DomainModel;
    using GTransGUI.ViewModel.Events;
    using Properties;
    using GTransGUI.ViewModel.Utilities;

    /// <summary>
    /// This class is the view model for the six prameter transformation in a plane
    /// </summary>
    public class TransformationPlaneSixParameterViewModel : CoordinateOperatorViewModel
    {
        #region Fields

        /// <summary>
        /// Six parameter types
        /// </summary>
        [System.ComponentModel.TypeConverter(typeof(BindingEnums.EnumDescriptionTypeConverter))]
        public enum SixParameterTypeDisplayEnum
        {
            /// <summary>
            /// Translation six parameter
            /// </summary>
            [BindingEnums.LocalizedDescription("Translation", typeof(ResourceKeys))]
            Translation,

            /// <summary>
            /// Orthogonal matrix six parameter
            /// </summary>
            [BindingEnums.LocalizedDescription("Unitary", typeof(ResourceKeys))]
            Unitary,

            /// <summary>
            /// Helmert six parameter
            /// </summary>
            [BindingEnums.LocalizedDescription("Helmert", typeof(ResourceKeys))]
            Helmert,

            /// <summary>
            /// Affin twist six parameter
            /// </summary>
            [BindingEnums.LocalizedDescription("Affine", typeof(ResourceKeys))]
            Affine
        }


        /// <summary>
        /// Six parameter types
        /// </summary>
        public enum SixParameterTypeEnum
        {
            /// <summary>
            /// Translation six parameter
            /// </summary>
            Translation,

            /// <summary>
            /// Orthogonal matrix six parameter
            /// </summary>
            Unitary,

            /// <summary>
            /// Helmert six parameter
            /// </summary>
            Helmert,

            /// <summary>
            /// Affin twist six parameter
            /// </summary>
            Affine
        }

        /// <summary>
        /// The six parameter transformation in a plane
        /// </summary>
        private TransformationPlaneSixParameter _transformationPlaneSixParameter;
        /// <summary>
        /// These fields hold the decomposed form of Values. Refresh fills them from Values, and
        /// Apply rebuilds Values from them.
        /// </summary>
        private double _translationX;
        private double _translationY;
        private double _scaleX;
        private double _scaleY;
        private double _rotation;
        private double _affinity;

        private bool _showTranslation;
        private bool _showUnitary;
        private bool _showHelmert;
        private bool _showAffine;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TransformationPlaneSixParameterViewModel" /> class
        /// </summary>
        /// <param name="viewModelService">The view model service</param>
        /// <param name="transformationPlaneSixParameter">The domain model of the <see cref="TransformationPlaneSixParameterViewModel" /></param>
        public TransformationPlaneSixParameterViewModel(GTransViewModelService viewModelService, TransformationPlaneSixParameter transformationPlaneSixParameter)
            : base(viewModelService, transformationPlaneSixParameter)
        {
            // Refresh indexes Values from 0 to 5, so it needs the domain model to be present and
            // Values to hold at least six entries.
            if (this.TransformationPlaneSixParameter != null)
            {
                Refresh();
            }

            this.Initialize();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets and sets the six parameter transformation in a plane
        /// </summary>
        public TransformationPlaneSixParameter TransformationPlaneSixParameter
        {
            get { return this.GTransObject as TransformationPlaneSixParameter; }
            set
            {
                if (this.TransformationPlaneSixParameter != value)
                {
                    if (this.TransformationPlaneSixParameter != null)
                    {
                        this.TransformationPlaneSixParameter.PropertyChanged -= this.DomainModelPropertyChanged;
                    }

                    this.GTransObject = value;
                    this.OnPropertyChanged("TransformationPlaneSixParameter");

                    if (this.TransformationPlaneSixParameter != null)
                    {
                        this.TransformationPlaneSixParameter.PropertyChanged += this.DomainModelPropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the class name
        /// </summary>
        public override string ClassName { get { return "TransformationPlaneSixParameter"; } }

        /// <summary>
        /// Gets and sets the type of six parameter
        /// </summary>
        public SixParameterTypeEnum SixParameterType
        {
            get { return (SixParameterTypeEnum)this.TransformationPlaneSixParameter.SixParameterType; }
            set
            {
                // Casts by numeric value, so the order of this enum must match the domain model's
                // SixParameterTypeEnum.
                this.TransformationPlaneSixParameter.SixParameterType = (TransformationPlaneSixParameter.SixParameterTypeEnum)value;
                this.OnPropertyChanged("SixParameterType");
            }
        }

        /// <summary>
        /// Gets and sets the displayed values of the sixpara
        /// </summary>
        public double[] Values
        {
            get { return this.TransformationPlaneSixParameter.Values; }
            set
            {
                this.TransformationPlaneSixParameter.Values = value;
                this.OnPropertyChanged("Values");
            }
        }

        /// <summary>
        /// Gets and sets the inverse parameter
        /// </summary>
        public bool InverseParam
        {
            get { return this.TransformationPlaneSixParameter.InverseParam; }
            set
            {
                this.TransformationPlaneSixParameter.InverseParam = value;
                this.OnPropertyChanged("InverseParam");
            }
        }

        #endregion

        /// <summary>
        /// Initializes the view model
        /// </summary>
        private void Initialize()
        {
            // Turning on one Show flag clears the others through HideAll, so exactly one section
            // is visible.
            switch (this.SixParameterType)
            {
                case SixParameterTypeEnum.Translation:
                    this.ShowTranslation = true;
                    break;

                case SixParameterTypeEnum.Unitary:
                    this.ShowUnitary = true;
                    break;

                case SixParameterTypeEnum.Helmert:
                    this.ShowHelmert = true;
                    break;

                case SixParameterTypeEnum.Affine:
                    this.ShowAffine = true;
                    break;
            }
        }

        /// <summary>
        /// returns display name (from resources)
        /// </summary>
        public override string DisplayName
        {
            get 
            {
                return ResourceKeys.TransformationPlaneSixParameter;
            } 
        }

        /// <summary>
        /// Gets and sets the type of six parameter
        /// </summary>
        public SixParameterTypeDisplayEnum SixParameterTypeDisplay
        {
            get { return (SixParameterTypeDisplayEnum)this.SixParameterType; }
            set
            {
                if(this.SixParameterTypeDisplay != value)
                {
                     // Any change of type resets the parameters to the identity, values {1, 0, 0,
                     // 1, 0, 0}, and then redecomposes them.
                     this.SixParameterType = (SixParameterTypeEnum)value;
                    double[] values = new double[6]{1, 0, 0, 1, 0, 0};
                    // This sets the domain model directly to skip the Values notice. Refresh then
                    // sets the fields without raising any notices.
                    this.TransformationPlaneSixParameter.Values = values;

                    Refresh();
                    StringsChanged();

                    switch (this.SixParameterType)
                    {
                        case SixParameterTypeEnum.Translation:
                            this.ShowTranslation = true;
                            break;

                        case SixParameterTypeEnum.Unitary:
                            this.ShowUnitary = true;
                            break;

                        case SixParameterTypeEnum.Helmert:
                            this.ShowHelmert = true;
                            break;

                        case SixParameterTypeEnum.Affine:
                            this.ShowAffine = true;
                            break;
                    }
                    this.OnPropertyChanged("DetailsName");
                    this.OnPropertyChanged("SixParameterType");
                }
            }
        }

        /// <summary>
        /// Handles the userSettingsChangedEvent 
        /// </summary>
        /// <param name="e">Event for change of the User definable Settings</param>
        public override void Handle(UserSettingsChangedEvent e)
        {
            // Precision settings changed, so every formatted string must be re-read.
            StringsChanged();
        }

        /// <summary>
        /// Refreshes all string values
        /// </summary>
        private void StringsChanged()
        {
            this.OnPropertyChanged("TranslationXStr", false);
            this.OnPropertyChanged("TranslationYStr", false);
            this.OnPropertyChanged("RotationStr", false);
            this.OnPropertyChanged("AffinityStr", false);
            this.OnPropertyChanged("ScaleXStr", false);
            this.OnPropertyChanged("ScaleYStr", false);
        }

        /// <summary>
        /// Gets the name of the deatils section
        /// </summary>
        public string DetailsName 
        { 
            get
            {
                return SixParameterType.ToString();
            }
            
            set
            {
            }
        }

        /// <summary>
        /// Sets all values to sixpara values after logic
        /// </summary>
        private void Refresh()
        {
            // Despite its name, 180 / pi converts radians to degrees, so the decomposed angles are
            // in degrees.
            double rad2gon = 180.0 / Math.PI;
            // The layout of the six values is [a0, a1, a2, a3, tx, ty]. Indexes 0 to 3 form the
            // matrix (values[0] values[1]; values[2] values[3]).
            double[] values = this.TransformationPlaneSixParameter.Values;

            switch (this.SixParameterType)
            {
                case SixParameterTypeEnum.Translation:
                    _rotation = 0.0;
                    _affinity = 0.0;
                    _scaleX = 1.0;
                    _scaleY = 1.0;
                    _translationX = values[4];
                    _translationY = values[5];
                    break;

                case SixParameterTypeEnum.Unitary:
                    _scaleX = 1.0;
                    _scaleY = 1.0;
                    _translationX = values[4];
                    _translationY = values[5];
                    // Atan2 keeps the quadrant, so the full range of rotations is recovered.
                    _rotation = (Math.Atan2(values[2], values[0]) * rad2gon);
                    _affinity = 0.0;
                    break;

                case SixParameterTypeEnum.Helmert:
                    _translationX = values[4];
                    _translationY = values[5];
                    // Atan2 keeps the quadrant. The scale is the length of the column
                    // (values[0], values[2]). Example:
                    // values[0] = 0, values[2] = 2 gives a rotation of 90 degrees.
                    double rotValue = Math.Atan2(values[2], values[0]);
                    double sx = Math.Sqrt(values[0] * values[0] + values[2] * values[2]);
                    _rotation = rotValue * rad2gon;
                    _affinity = 0.0;
                    _scaleX = sx;
                    _scaleY = sx;
                    break;

                case SixParameterTypeEnum.Affine:
                    _translationX = values[4];
                    _translationY = values[5];
                    double rotX = Math.Atan2(values[2], values[0]);
                    _scaleX = Math.Sqrt(values[0] * values[0] + values[2] * values[2]);
                    // The y-axis angle is taken from the column (-values[1], values[3]). Affinity
                    // is the y-axis angle minus the x-axis angle, so Apply recomputes the y-axis
                    // angle as Rotation + Affinity.
                    double rotY = Math.Atan2(-values[1], values[3]);
                    double affinity = rotY - rotX;
                    _scaleY = Math.Sqrt(values[1] * values[1] + values[3] * values[3]);
                    _rotation = rotX * rad2gon;
                    _affinity = affinity * rad2gon;
                    break;
            }
        }

        /// <summary>
        /// Sets the sixpara values to the current data
        /// </summary>
        private void Apply()
        {
            double[] values = new double[6]{1, 0, 0, 1, 0, 0};
            // Despite its name, pi / 180 converts degrees to radians.
            double rad2gon = Math.PI / 180.0;

            switch (this.SixParameterType)
            {
                case SixParameterTypeEnum.Translation:
                    // Only the translation is used; the matrix stays as the identity.
                    values[4] = TranslationX;
                    values[5] = TranslationY;
                    this.TransformationPlaneSixParameter.Values = values;
                    break;

                case SixParameterTypeEnum.Unitary:
                    values[4] = TranslationX;
                    values[5] = TranslationY;
                    // This writes a pure rotation matrix: [cos, -sin; sin, cos]. Example: at 90
                    // degrees the matrix is [0, -1; 1, 0].
                    double rot1SinValue = Math.Sin(Rotation * rad2gon);
                    double rot1CosValue = Math.Cos(Rotation * rad2gon);
                    values[0] = rot1CosValue;
                    values[1] = -rot1SinValue;
                    values[2] = rot1SinValue;
                    values[3] = rot1CosValue;

                    this.TransformationPlaneSixParameter.Values = values;
                    break;

                case SixParameterTypeEnum.Helmert:
                    values[4] = TranslationX;
                    values[5] = TranslationY;
                    double rot2SinValue = Math.Sin(Rotation * rad2gon);
                    double rot2CosValue = Math.Cos(Rotation * rad2gon);
                    // One scale is used for both axes, so ScaleY is ignored for this type.
                    values[0] = this.ScaleX * rot2CosValue;
                    values[1] = -this.ScaleX * rot2SinValue;
                    values[2] = this.ScaleX * rot2SinValue;
                    values[3] = this.ScaleX * rot2CosValue;

                    this.TransformationPlaneSixParameter.Values = values;
                    break;

                case SixParameterTypeEnum.Affine:
                    double rotXY = Rotation * rad2gon;
                    double rotYY = (Rotation + Affinity) * rad2gon;
                    values[0] = ScaleX * Math.Cos(rotXY);
                    values[1] = -ScaleY * Math.Sin(rotYY);
                    values[2] = ScaleX * Math.Sin(rotXY);
                    values[3] = ScaleY * Math.Cos(rotYY);
                    values[4] = TranslationX;
                    values[5] = TranslationY;

                    this.TransformationPlaneSixParameter.Values = values;
                    break;
            }
        }

        #region shown values

        /// <summary>
        /// Gets and sets the scale in x-direction
        /// </summary>
        public double ScaleX
        {
            get { return this._scaleX; }
            set
            {
                if (this._scaleX != value)
                {
                    this._scaleX = value;
                    // Apply rebuilds Values from every field, so the field must be set before this
                    // call.
                    Apply();
                    this.OnPropertyChanged("ScaleX");
                    this.OnPropertyChanged("ScaleXStr");
                }
            }
        }

        /// <summary>
        /// Gets and sets the scale in y-direction
        /// </summary>
        public double ScaleY
        {
            get { return this._scaleY; }
            set
            {
                if (this._scaleY != value)
                {
                    this._scaleY = value;
                    Apply();
                    this.OnPropertyChanged("ScaleY");
                    this.OnPropertyChanged("ScaleYStr");
                }
            }
        }

        /// <summary>
        /// Gets and sets the scale in x-direction for direct visualisation in text boxes
        /// </summary>
        public string ScaleXStr
        {
            get
            {
                int precisionOthers = ViewModelService.Settings.UserSettings.ExtraPrecisionOthers;

                return ConversionAndValidationUtilities.Scale(ScaleX, precisionOthers);
            }
            set
            {
                double result;

                // Text that cannot be parsed is ignored and no notice is raised, so the text box
                // keeps what the user typed.
                if (double.TryParse(value, out result))
                {
                    ScaleX = result;
                }
            }
        }

        /// <summary>
        /// Gets and sets the scale in y-direction for direct visualisation in text boxes
        /// </summary>
        public string ScaleYStr
        {
            get
            {
                int precisionOthers = ViewModelService.Settings.UserSettings.ExtraPrecisionOthers;

                return ConversionAndValidationUtilities.Scale(ScaleY, precisionOthers);
            }
            set
            {
                double result;

                if (double.TryParse(value, out result))
                {
                    ScaleY = result;
                }
            }
        }       

        /// <summary>
        /// Gets and sets the rotation about the z-axis
        /// </summary>
        public double Rotation
        {
            get { return this._rotation; }
            set
            {
                if (this._rotation != value)
                {
                    this._rotation = value;
                    Apply();
                    this.OnPropertyChanged("Rotation");
                    this.OnPropertyChanged("RotationStr");
                }
            }
        }

        /// <summary>
        /// Gets and sets the rotation about the z-axis for direct visualisation in text boxes
        /// </summary>
        public string RotationStr
        {
            get
            {
                int precisionOthers = ViewModelService.Settings.UserSettings.ExtraPrecisionOthers;

                return ConversionAndValidationUtilities.Rotation(Rotation, precisionOthers);
            }
            set
            {
                double result;

                if (double.TryParse(value, out result))
                {
                    Rotation = result;
                }
            }
        }

        /// <summary>
        /// Gets and sets the diffenrece of the rotation about the x and y-axis
        /// </summary>
        public double Affinity
        {
            get { return this._affinity; }
            set
            {
                if (this._affinity != value)
                {
                    this._affinity = value;
                    Apply();
                    this.OnPropertyChanged("Affinity");
                    this.OnPropertyChanged("AffinityStr");
                }
            }
        }

        /// <summary>
        /// Gets and sets the affinity for direct visualisation in text boxes
        /// </summary>
        public string AffinityStr
        {
            get
            {
                int precisionOthers = ViewModelService.Settings.UserSettings.ExtraPrecisionOthers;

                return ConversionAndValidationUtilities.Rotation(Affinity,precisionOthers);
            }
            set
            {
                double result;

                if (double.TryParse(value, out result))
                {
                    Affinity = result;
                }
            }
        }

        /// <summary>
        /// Gets and sets the translation in x-direction
        /// </summary>
        public double TranslationX
        {
            get { return this._translationX; }
            set
            {
                if (this._translationX != value)
                {
                    this._translationX = value;
                    Apply();
                    this.OnPropertyChanged("TranslationX");
                    this.OnPropertyChanged("TranslationXStr");
                }
            }
        }

        /// <summary>
        /// Gets and sets the translation in x-direction for direct visualisation in text boxes
        /// </summary>
        public string TranslationXStr
        {
            get
            {
                // Translation uses the plane precision setting; the other values use
                // ExtraPrecisionOthers.
                int precisionOthers = ViewModelService.Settings.UserSettings.ExtraPrecisionPlane;

                return ConversionAndValidationUtilities.DistanceCoordinate(TranslationX, precisionOthers);
            }
            set
            {
                double result;

                if (double.TryParse(value, out result))
                {
                    TranslationX = result;
                }
            }
        }

        /// <summary>
        /// Gets and sets the translation in y-direction for direct visualisation in text boxes
        /// </summary>
        public string TranslationYStr
        {
            get
            {
                int precisionOthers = ViewModelService.Settings.UserSettings.ExtraPrecisionPlane;

                return ConversionAndValidationUtilities.DistanceCoordinate(TranslationY, precisionOthers);
            }
            set
            {
                double result;

                if (double.TryParse(value, out result))
                {
                    TranslationY = result;
                }
            }
        }

        /// <summary>
        /// Gets and sets the translation in y-direction
        /// </summary>
        public double TranslationY
        {
            get { return this._translationY; }
            set
            {
                if (this._translationY != value)
                {
                    this._translationY = value;
                    Apply();
                    this.OnPropertyChanged("TranslationY");
                    this.OnPropertyChanged("TranslationYStr");
                }
            }
        }

        /// <summary>
        /// hides all parts of the gui
        /// </summary>
        private void HideAll()
        {
            this.ShowTranslation = false;
            this.ShowUnitary = false;
            this.ShowHelmert = false;
            this.ShowAffine = false;
        }

        /// <summary>
        /// Gets and sets whether the gui of the translation is to be shown
        /// </summary>
        public bool ShowTranslation
        {
            get { return this._showTranslation; }
            set
            {
                if (this._showTranslation != value)
                {
                    // Turning a flag off does not touch the other flags, so turning off the
                    // visible one leaves no section shown.
                    if (value)
                    {
                        // HideAll sets this flag to false as well. It was already false here,
                        // because value differs from the flag, so that assignment raises no
                        // notice.
                        this.HideAll();
                    }

                    this._showTranslation = value;
                    this.OnPropertyChanged("ShowTranslation");
                }
            }
        }

        /// <summary>
        /// Gets and sets whether the gui of the Unitary is to be shown
        /// </summary>
        public bool ShowUnitary
        {
            get { return this._showUnitary; }
            set
            {
                if (this._showUnitary != value)
                {
                    if (value)
                    {
                        this.HideAll();
                    }

                    this._showUnitary = value;
                    this.OnPropertyChanged("ShowUnitary");
                }
            }
        }

        /// <summary>
        /// Gets and sets whether the gui of the Helmert is to be shown
        /// </summary>
        public bool ShowHelmert
        {
            get { return this._showHelmert; }
            set
            {
                if (this._showHelmert != value)
                {
                    if (value)
                    {
                        this.HideAll();
                    }

                    this._showHelmert = value;
                    this.OnPropertyChanged("ShowHelmert");
                }
            }
        }

        /// <summary>
        /// Gets and sets whether the gui of the Affine is to be shown
        /// </summary>
        public bool ShowAffine
        {
            get { return this._showAffine; }
            set
            {
                if (this._showAffine != value)
                {
                    if (value)
                    {
                        this.HideAll();
                    }

                    this._showAffine = value;
                    this.OnPropertyChanged("ShowAffine");
                }
            }
        }

        #endregion
    }
}
