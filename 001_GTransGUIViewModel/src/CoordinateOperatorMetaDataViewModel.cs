/*
 * Gives an operator that has only metadata a view model whose class name comes from that metadata
 * rather than a fixed string.
 */
using GTransCLR;

namespace GTransGUI.ViewModel
{
   public class CoordinateOperatorMetaDataViewModel : CoordinateOperatorViewModel
   {
      private CoordinateOperatorMetaData _coordinateOperatorMetaData;

      public CoordinateOperatorMetaDataViewModel(GTransViewModelService viewModelService, CoordinateOperatorMetaData coordinateOperatorMetaData)
          : base(viewModelService, coordinateOperatorMetaData)
      {
         _coordinateOperatorMetaData = coordinateOperatorMetaData;
      }

      /// <summary>
      /// Search in the base class matches against this model-supplied class name.
      /// </summary>
      public override string ClassName
      {
         get
         {
            return _coordinateOperatorMetaData.ClassName;
         }
      }
   }
}
