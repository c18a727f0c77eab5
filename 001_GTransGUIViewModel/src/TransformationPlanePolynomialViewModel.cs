/*
 * Wraps a planar polynomial transformation domain object for data binding, passing each edit
 * straight to that object and raising change notifications. The polynomial kind and the degree fix
 * how many A and B coefficients are expected, and changing either one replaces both arrays with
 * zero-filled arrays of the new length. Coefficients are edited as semicolon-separated text and
 * the translation as formatted strings. The indexer reports a wrong coefficient count, a zero
 * division constant or a negative degree as validation messages. Conversions between the two local
 * enums and the domain enum go by integer value.
 */
namespace GTransGUI.ViewModel
{
    using GTransCLR;
    using GTransGUI.DomainModel;
    using GTransGUI.ViewModel.Events;
    using Properties;
    using GTransGUI.ViewModel.Utilities;
    using MvvmDialogs;
    using MvvmDialogs.Behaviors;
    using MvvmDialogs.ViewModels;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// This class is the view model for the polynomial transformation in a plane
    /// </summary>
    public class TransformationPlanePolynomialViewModel : CoordinateOperatorViewModel
    {

        #region Fields
        /// <summary>
        /// Bound to the view; its member order must match PolynomTypeEnum, because the two are cast
        /// into each other by integer value (Conformal 0, General 1).
        /// </summary>
        [System.ComponentModel.TypeConverter(typeof(BindingEnums.EnumDescriptionTypeConverter))]
        public enum PolynomDisplayTypeEnum
        {
            [BindingEnums.LocalizedDescription("Conformal", typeof(ResourceKeys))]
            Conformal,

            [BindingEnums.LocalizedDescription("General", typeof(ResourceKeys))]
            General
        }

        /// <summary>
        /// Polynom type
        /// </summary>
        public enum PolynomTypeEnum
        {
            /// <summary>
            /// Conformal polynom
            /// </summary>
            Conformal,

            /// <summary>
            /// General polynom
            /// </summary>
            General
        }

        /// <summary>
        /// The polynomial transformation in a plane
        /// </summary>
        private TransformationPlanePolynomial _transformationPlanePolynomial;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TransformationPlanePolynomialViewModel" /> class
        /// </summary>
        /// <param name="viewModelService">The view model service</param>
        /// <param name="transformationPlanePolynomial">The domain model of the <see cref="TransformationPlanePolynomialViewModel" /></param>
        public TransformationPlanePolynomialViewModel(GTransViewModelService viewModelService, TransformationPlanePolynomial transformationPlanePolynomial)
            : base(viewModelService, transformationPlanePolynomial)
        {
            var ignoredBinding1 = TransformationPlanePolynomial;

            Initialize();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets and sets the polynomial transformation in a plane
        /// </summary>
        public TransformationPlanePolynomial TransformationPlanePolynomial
        {
            // The as cast yields null when GTransObject holds some other type, and the forwarding
            // properties below would then fail on dereference.
            get { return this.GTransObject as TransformationPlanePolynomial; }
            set
            {
                // Assigning the same instance does nothing, so the handler is never attached twice
                // to one object.
                if (this.TransformationPlanePolynomial != value)
                {
                    if (this.TransformationPlanePolynomial != null)
                    {
                        // Detaches from the old object first, so its later changes no longer reach
                        // this view model.
                        this.TransformationPlanePolynomial.PropertyChanged -= this.DomainModelPropertyChanged;
                    }

                    // Stores the value in the underlying object that the getter reads.
                    this.GTransObject = value;
                    this.OnPropertyChanged("TransformationPlanePolynomial");

                    // Subscribes only after GTransObject holds the new object; a null value leaves
                    // no handler attached.
                    if (this.TransformationPlanePolynomial != null)
                    {
                        this.TransformationPlanePolynomial.PropertyChanged += this.DomainModelPropertyChanged;
                    }
                }
            }
        }

        public override string ClassName { get { return "TransformationPlanePolynomial"; } }

        public PolynomTypeEnum PolynomType
        {
            // Converted from the domain enum by integer value, so the members of both enums must
            // line up.
            get { return (PolynomTypeEnum)this.TransformationPlanePolynomial.PolynomType; }
            set
            {
                this.TransformationPlanePolynomial.PolynomType = (TransformationPlanePolynomial.PolynomTypeEnum)value;
                this.OnPropertyChanged("PolynomType");
            }
        }

        public Vector2<double> Translation
        {
            get { return this.TransformationPlanePolynomial.Translation; }
            set
            {
                this.TransformationPlanePolynomial.Translation = value;
                this.OnPropertyChanged("Translation");
            }
        }

        public int Degrees
        {
            get { return this.TransformationPlanePolynomial.Degrees; }
            set
            {
                this.TransformationPlanePolynomial.Degrees = value;
                // Raising "Degrees" goes through the override below, which resets both coefficient
                // arrays.
                this.OnPropertyChanged("Degrees");
            }
        }

        public double DivisionConstant
        {
            get { return this.TransformationPlanePolynomial.DivisionConstant; }
            set
            {
                this.TransformationPlanePolynomial.DivisionConstant = value;
                this.OnPropertyChanged("DivisionConstant");
            }
        }

        /// <summary>
        /// The setter does not check the length; a mismatch with the expected count shows up only
        /// through the indexer.
        /// </summary>
        public double[] ACoefficients
        {
            get { return this.TransformationPlanePolynomial.ACoefficients; }
            set
            {
                this.TransformationPlanePolynomial.ACoefficients = value;
                this.OnPropertyChanged("ACoefficients");
            }
        }

        public double[] BCoefficients
        {
            get { return this.TransformationPlanePolynomial.BCoefficients; }
            set
            {
                this.TransformationPlanePolynomial.BCoefficients = value;
                this.OnPropertyChanged("BCoefficients");
            }
        }
        #endregion

        /// <summary>
        /// Initializes the view model
        /// </summary>
        private void Initialize()
        {
            // The display getter is derived from PolynomType, so the setter sees equal values and
            // keeps the loaded coefficients instead of resetting them.
            this.PolynomDisplayType = (PolynomDisplayTypeEnum) this.PolynomType;
        }

        /// <summary>
        /// returns display name (from resources)
        /// </summary>
        public override string DisplayName
        {
            get 
            {
                return ResourceKeys.TransformationPlanePolynom;
            } 
        }

        /// <summary>
        /// Gets and sets the polynom type to be displayed
        /// </summary>
        public PolynomDisplayTypeEnum PolynomDisplayType
        {
            // Has no field of its own: the display type is PolynomType cast by integer value.
            get { return (PolynomDisplayTypeEnum)this.PolynomType; }
            set
            {
                if(this.PolynomDisplayType != value)
                {
                    // PolynomType must be written first, because NrExpectedCoefficients reads it
                    // through this getter to size the new arrays. Example: switching to General at
                    // Degrees 2 gives six zeros in each array instead of three.
                    this.PolynomType = (PolynomTypeEnum)value;
                    this.ACoefficients = new double[this.NrExpectedCoefficients];
                    this.BCoefficients = new double[this.NrExpectedCoefficients];

                    this.OnPropertyChanged("PolynomDisplayType");
                    // The array setters only raise "ACoefficients" and "BCoefficients", so the
                    // text properties are notified here to make the boxes re-read.
                    this.OnPropertyChanged("ACoefficientsString");
                    this.OnPropertyChanged("BCoefficientsString");
                }
            }
        }
        
        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="isValue">if set to <c>true</c> [is value].</param>
        public override void OnPropertyChanged(string propertyName, bool isValue = true)
        {
            // Every change of Degrees discards the entered coefficients. Setting ACoefficients
            // here raises "ACoefficients", which fails this test, so the override does not
            // recurse.
            if (propertyName == "Degrees")
            {
                this.ACoefficients = new double[this.NrExpectedCoefficients];
                this.BCoefficients = new double[this.NrExpectedCoefficients];

                this.OnPropertyChanged("ACoefficientsString");
                this.OnPropertyChanged("BCoefficientsString");
            }

            // All other names, and "Degrees" after the reset, pass straight to the base.
            base.OnPropertyChanged(propertyName, isValue);
        }

        /// <summary>
        /// Calculates number of expected coefficients in A and B polynoms
        /// </summary>
        private int NrExpectedCoefficients
        {
            get
            {
                if((PolynomTypeEnum)this.PolynomDisplayType == PolynomTypeEnum.Conformal)
                {
                    // Conformal expects one coefficient per degree from zero up: Degrees 3 gives
                    // 4.
                    return (Degrees + 1);
                }

                if (this.PolynomDisplayType == PolynomDisplayTypeEnum.General)
                {
                    // General expects the triangular number (Degrees+1)(Degrees+2)/2: Degrees 3
                    // gives 4·5/2 = 10.
                    return ((Degrees + 1)*(Degrees + 2)/2);
                }

                // Reached only for a value outside the two named members.
                return 0;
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
                // A null or empty column name runs every check at once; a named column runs only
                // its own check. Each message is followed by a newline separator.
                var messageBuilder = new StringBuilder();

                if (string.IsNullOrEmpty(columnName) || columnName == "ACoefficientsString")
                {
                    if (this.ACoefficients.Length != this.NrExpectedCoefficients)
                    {
                        // Format arguments are the expected count, then the actual length; for
                        // example 6 expected and 5 entered.
                        messageBuilder.Append(string.Format(Resource.CreateEnterCoefficientsError, this.NrExpectedCoefficients, this.ACoefficients.Length) + "\n");
                    }
                }

                if (string.IsNullOrEmpty(columnName) || columnName == "BCoefficientsString")
                {
                    if (this.BCoefficients.Length != this.NrExpectedCoefficients)
                    {
                        messageBuilder.Append(string.Format(Resource.CreateEnterCoefficientsError, this.NrExpectedCoefficients, this.BCoefficients.Length) + "\n");
                    }
                }


                if (string.IsNullOrEmpty(columnName) || columnName == "DivisionConstant")
                {
                    // The test is an exact comparison with zero.
                    if (this.DivisionConstant == 0)
                    {
                        messageBuilder.Append(Resource.CreateEnterDivisionConstantError + "\n");
                    }
                }

                if (string.IsNullOrEmpty(columnName) || columnName == "Degrees")
                {
                    if (this.Degrees < 0)
                    {
                        messageBuilder.Append(Resource.CreateEnterDegreesError + "\n");
                    }
                }

                if (messageBuilder.Length != 0)
                {
                    // Strips the trailing separator, so two failures read "first\nsecond". Null
                    // means the column is valid.
                    return messageBuilder.Remove(messageBuilder.Length - 1, 1).ToString();
                }

                return null;
            }
        }

        /// <summary>
        /// Gets and sets the list of A coefficients in string form
        /// Splits on semicolons
        /// </summary>
        public string ACoefficientsString
        {
            get
            {
                double[] coefficients = this.ACoefficients;
                // Joins with "; " in the current culture's number format; an empty array gives an
                // empty string.
                string str = string.Join("; ", coefficients);

                return str;
            }

            set
            {
                // Text equal to the current rendering is skipped, so rebinding unchanged text does
                // not replace the array.
                if (this.ACoefficientsString != value)
                {
                    // double.Parse uses the current culture and accepts surrounding spaces, so the
                    // getter's "1; 2.5" round-trips to {1, 2.5}. An empty piece, from a trailing
                    // ';' or an empty box, throws FormatException and leaves the array as it was.
                    double[] coefficientValues = Array.ConvertAll(value.Split(';'), double.Parse);
                    this.ACoefficients = coefficientValues;

                    this.OnPropertyChanged("ACoefficientsString");
                }
            }
        }

        /// <summary>
        /// Gets and sets the list of B coefficients in string form
        /// Splits on semicolons
        /// </summary>
        public string BCoefficientsString
        {
            get
            {
                double[] coefficients = this.BCoefficients;
                string str = string.Join("; ", coefficients);

                return str;
            }

            set
            {
                if (this.BCoefficientsString != value)
                {
                    // Same parsing rules as ACoefficientsString; the resulting length is checked
                    // only by the indexer.
                    double[] coefficientValues = Array.ConvertAll(value.Split(';'), double.Parse);
                    this.BCoefficients = coefficientValues;

                    this.OnPropertyChanged("BCoefficientsString");
                }
            }
        }

        /// <summary>
        /// Gets and sets the Translation.X component of the Translation Vector(in string form)
        /// for direct visualisation in text box
        /// </summary>
        public string TranslationXStr
        {
            get
            {
                // The number of extra digits comes from the user's plane precision setting.
                int precisionOthers = ViewModelService.Settings.UserSettings.ExtraPrecisionPlane;

                return ConversionAndValidationUtilities.DistanceCoordinate(Translation.X, precisionOthers);
            }
            set
            {
                double result;

                // Unparsable text leaves Translation.X unchanged, and the notification below is
                // still raised so the box shows the stored value again.
                if (double.TryParse(value, out result))
                {
                    // Writes into the vector held by the domain object, bypassing the Translation
                    // setter, so no "Translation" notification is raised.
                    Translation.X = result;
                }

                this.OnPropertyChanged("TranslationXStr");
            }
        }

        /// <summary>
        /// Gets and sets the Translation.Y component of the Translation Vector(in string form)
        /// for direct visualisation in text box
        /// </summary>
        public string TranslationYStr
        {
            get
            {
                int precisionOthers = ViewModelService.Settings.UserSettings.ExtraPrecisionPlane;

                return ConversionAndValidationUtilities.DistanceCoordinate(Translation.Y, precisionOthers);
            }
            set
            {
                double result;

                // Works the same way as TranslationXStr, for the Y component.
                if (double.TryParse(value, out result))
                {
                    Translation.Y = result;
                }

                this.OnPropertyChanged("TranslationYStr");
            }
        }       
    }
}
