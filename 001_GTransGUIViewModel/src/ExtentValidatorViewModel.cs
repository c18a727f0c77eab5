using GTransCLR;
using System.ComponentModel;

namespace GTransGUI.ViewModel
{
   /// <summary>
   /// The task view model for the extent validator dialog.
   /// </summary>
   public class ExtentValidatorViewModel : ValidatorViewModel
   {
      /// <summary>
      /// Constructs an extent validator view model.
      /// </summary>
      /// <param name="viewModelService">The view model service.</param>
      /// <param name="validator">The validator.</param>
      public ExtentValidatorViewModel(GTransViewModelService viewModelService, ExtentValidator validator) : base(viewModelService, validator)
      {
         // Notifications raised by the domain validator are relayed through
         // DomainModelPropertyChanged, so the setters below do not raise their own.
         ExtentValidator.PropertyChanged += new PropertyChangedEventHandler(DomainModelPropertyChanged);
      }

      #region Properties
      /// <summary>
      /// Gets the validator.
      /// </summary>
      public ExtentValidator ExtentValidator
      {
         get
         {
            return GTransObject as ExtentValidator;
         }
      }

      /// <summary>
      /// The min x limit.
      /// </summary>
      public double MinX
      {
         get
         {
            return ExtentValidator.MinX;
         }
         set
         {  
            // The value is written to the validator only when it differs. No check is made here
            // that the minimum stays below the maximum.
            if (MinX != value)
            {
               ExtentValidator.MinX = value;
            }
         }
      }

      /// <summary>
      /// The min y limit.
      /// </summary>
      public double MinY
      {
         get
         {
            return ExtentValidator.MinY;
         }
         set
         {
            if (MinY != value)
            {
               ExtentValidator.MinY = value;
            }
         }
      }

      /// <summary>
      /// The max x limit.
      /// </summary>
      public double MaxX
      {
         get
         {
            return ExtentValidator.MaxX;
         }
         set
         {
            if (MaxX != value)
            {
               ExtentValidator.MaxX = value;
            }
         }
      }

      /// <summary>
      /// The max y limit.
      /// </summary>
      public double MaxY
      {
         get
         {
            return ExtentValidator.MaxY;
         }
         set
         {
            if (MaxY != value)
            {
               ExtentValidator.MaxY = value;
            }
         }
      }
      #endregion
   }
}
