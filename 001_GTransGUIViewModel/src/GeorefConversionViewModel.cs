using GTransCLR;
using System.ComponentModel;

namespace GTransGUI.ViewModel
{
   /// <summary>
   ///  The view model for the GeorefConversion dialog.
   /// </summary>
   public class GeorefConversionViewModel : CoordinateOperatorViewModel
   {
      /// <summary>
      /// LowerLeftCorner is the only origo value defined.
      /// </summary>
      public enum OrigoEnum { LowerLeftCorner };
      private GeorefConversion _georefConversion;

      /// <summary>
      /// Constructs a GeorefConversion view model.
      /// </summary>
      /// <param name="viewModelService">The view model service.</param>
      /// <param name="georefConversion">The georef conversion.</param>
      public GeorefConversionViewModel(GTransViewModelService viewModelService, GeorefConversion georefConversion) : base(viewModelService, georefConversion)
      {
         Initialize();
      }

      #region Properties
      /// <summary>
      /// Gets and sets the transformation.
      /// </summary>
      public GeorefConversion GeorefConversion
      {
         get
         {
            return GTransObject as GeorefConversion;
         }
         set
         {
            if (GeorefConversion != value)
            {
               // The handler is moved from the old object to the new one, so only the current
               // conversion raises change notifications here.
               if (GeorefConversion != null)
               {
                  GeorefConversion.PropertyChanged -= new PropertyChangedEventHandler(DomainModelPropertyChanged);
               }
               GTransObject = value;
               OnPropertyChanged("GeorefConversion");
               if (GeorefConversion != null)
               {
                  GeorefConversion.PropertyChanged += new PropertyChangedEventHandler(DomainModelPropertyChanged);
               }
            }
         }
      }

      /// <summary>
      /// Gets the class name of the domain model.
      /// </summary>
      public override string ClassName
      {
         get
         {
            return "GeorefConversion";
         }
      }

      /// <summary>
      /// Gets and sets the georeferencing origo.
      /// </summary>
      public OrigoEnum Origo
      {
         get
         {
            return (OrigoEnum)GeorefConversion.Origo;
         }
         set
         {
            // These setters write the value and raise a notification even when it has not changed,
            // unlike the comparing setters elsewhere.
            GeorefConversion.Origo = (GeorefConversion.OrigoEnum)value;
            OnPropertyChanged("Origo");
         }
      }

      /// <summary>
      /// Gets and sets the output precision.
      /// </summary>
      public int OutputPrecision
      {
         get
         {
            return GeorefConversion.OutputPrecision;
         }
         set
         {
            GeorefConversion.OutputPrecision = value;
            OnPropertyChanged("OutputPrecision");
         }
      }

      private void Initialize()
      {
      }

      /// <summary>
      /// Gets the dialog title.
      /// </summary>
      public override string DisplayName
      {
         get
         {
            return Properties.ResourceKeys.GeorefConversion;
         }
      }
      #endregion
   }
}
