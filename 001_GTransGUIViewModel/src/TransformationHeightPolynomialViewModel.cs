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
    using System.ComponentModel;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// This class is the view model for the polynomial height transformation
    /// </summary>
    public class TransformationHeightPolynomialViewModel : CoordinateOperatorViewModel
    {

        #region Fields

        /// <summary>
        /// The polynomial height transformation
        /// </summary>
        private TransformationHeightPolynomial _transformationHeightPolynomial;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TransformationHeightPolynomialViewModel" /> class
        /// </summary>
        /// <param name="viewModelService">The view model service</param>
        /// <param name="transformationHeightPolynomial">The domain model of the <see cref="TransformationHeightPolynomialViewModel" /></param>
        public TransformationHeightPolynomialViewModel(GTransViewModelService viewModelService, TransformationHeightPolynomial transformationHeightPolynomial)
            : base(viewModelService, transformationHeightPolynomial)
        {
            // Reads the domain model once through the typed property; the result is not used.
            var ignoredBinding1 = TransformationHeightPolynomial;

            Initialize();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets and sets the polynomial height transformation
        /// </summary>
        public TransformationHeightPolynomial TransformationHeightPolynomial
        {
            get { return this.GTransObject as TransformationHeightPolynomial; }
            set
            {
                if (this.TransformationHeightPolynomial != value)
                {
                    if (this.TransformationHeightPolynomial != null)
                    {
                        this.TransformationHeightPolynomial.PropertyChanged -= this.DomainModelPropertyChanged;
                    }

                    // Stores the value in the underlying object that the getter reads.
                    this.GTransObject = value;
                    this.OnPropertyChanged("TransformationHeightPolynomial");

                    if (this.TransformationHeightPolynomial != null)
                    {
                        this.TransformationHeightPolynomial.PropertyChanged += this.DomainModelPropertyChanged;
                    }
                }
            }
        }

        public override string ClassName { get { return "TransformationHeightPolynomial"; } }

        public Vector2<double> Translation
        {
            get { return this.TransformationHeightPolynomial.Translation; }
            set
            {
                this.TransformationHeightPolynomial.Translation = value;
                this.OnPropertyChanged("Translation");
            }
        }

        public double DivisionConstant
        {
            get { return this.TransformationHeightPolynomial.DivisionConstant; }
            set
            {
                this.TransformationHeightPolynomial.DivisionConstant = value;
                this.OnPropertyChanged("DivisionConstant");
            }
        }

        public int Degrees
        {
            get { return this.TransformationHeightPolynomial.Degrees; }
            set
            {
                this.TransformationHeightPolynomial.Degrees = value;
                this.OnPropertyChanged("Degrees");
            }
        }

        public double[] Coefficients
        {
            get { return this.TransformationHeightPolynomial.Coefficients; }
            set
            {
                this.TransformationHeightPolynomial.Coefficients = value;
                this.OnPropertyChanged("Coefficients");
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
                return ResourceKeys.TransformationHeightPolynom;
            } 
        }

        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="isValue">if set to <c>true</c> [is value].</param>
        public override void OnPropertyChanged(string propertyName, bool isValue = true)
        {
            // A change of Degrees discards all coefficients and replaces them with zeros sized for
            // the new degree. This also happens when Degrees is set to the value it already has.
            if (propertyName == "Degrees")
            {
                // The setter of Coefficients calls this method again with "Coefficients", which
                // does not match this branch, so the recursion stops after one level.
                this.Coefficients = new double[this.NrExpectedCoefficients];

                this.OnPropertyChanged("CoefficientsString");
            }

            base.OnPropertyChanged(propertyName, isValue);
        }

        /// <summary>
        /// Calculates number of expected coefficients in general polynom
        /// </summary>
        private int NrExpectedCoefficients
        {
            get
            {
                // Gives the number of terms of a full bivariate polynomial up to the given degree.
                // Degree 2 gives 3 * 4 / 2 = 6, and degree 0 gives 1.
                return ((Degrees + 1) * (Degrees + 2) / 2);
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
                var messageBuilder = new StringBuilder();

                // An empty or null column name asks for every error at once, as
                // IDataErrorInfo.Error would.
                if (string.IsNullOrEmpty(columnName) || columnName == "CoefficientsString")
                {
                    if (this.Coefficients.Length != this.NrExpectedCoefficients)
                    {
                        // Each message ends with "\n", and the final trailing newline is removed
                        // before returning.
                        messageBuilder.Append(string.Format(Resource.CreateEnterCoefficientsError, this.NrExpectedCoefficients, this.Coefficients.Length) +"\n");
                    }
                }

                if (string.IsNullOrEmpty(columnName) || columnName == "DivisionConstant")
                {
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
                    return messageBuilder.Remove(messageBuilder.Length - 1, 1).ToString();
                }

                return null;
            }
        }

        /// <summary>
        /// Gets and sets the list of Coefficients in string form
        /// Splits on semicolons
        /// </summary>
        public string CoefficientsString
        {
            get
            {
                double[] coefficients = this.Coefficients;
                string str = string.Join("; ", coefficients);

                return str;
            }

            set
            {
                // When the text is unchanged nothing is parsed, so re-committing the same text
                // cannot throw.
                if (this.CoefficientsString != value)
                {
                    // double.Parse throws on an empty or non-numeric part, for example a trailing
                    // ";". It uses the current culture and accepts surrounding spaces, so "1; 2"
                    // parses.
                    double[] coefficientValues = Array.ConvertAll(value.Split(';'), double.Parse);
                    this.Coefficients = coefficientValues;

                    this.OnPropertyChanged("CoefficientsString");
                }
            }
        }
    }
}
