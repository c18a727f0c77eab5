using global::MvvmDialogs;
using GTransGUI.ViewModel.CommonControls;
using Properties;

namespace GTransGUI.ViewModel
{
  /// <summary>
  /// View model for Chain
  /// </summary>
  public class CoordinateConversionChainViewModel : CoordinateOperatorViewModel
  {
    private GTransCLR.CoordinateConversionChain _chain;

    private CoordinateConversionMetaDataViewModel _selectedConversionVM;
    private CommonControls.CoordinateConversionTreeViewVM _selectedConversionTreeVM;

    /// <summary>
    /// Constructor for CoordinateConversionChainViewModel
    /// </summary>
    public CoordinateConversionChainViewModel(GTransViewModelService viewModelService, GTransCLR.CoordinateConversionChain chain) : base(viewModelService, chain)
    {
      _chain = chain;

      // create metaData object
      var metaData = CreateMetaDataFromChain(_chain);

      // Crete view model
      CoordinateConversionMetaDataViewModel viewModel = new CoordinateConversionMetaDataViewModel(viewModelService, metaData);

      // assign view model
      SelectedCoordinateConversionMetaDataViewModel = viewModel;

      // Can not change content of chain
      CurrentStatus = ObjectStatus.Chain;
    }

    /// <summary>
    /// Builds a flat description of the chain for display; it is never added to the chain itself.
    /// It recurses for inserted height conversions, which are chains too.
    /// </summary>
    private GTransCLR.CoordinateConversionMetaData CreateMetaDataFromChain(GTransCLR.CoordinateConversionChain chain)
    {
      GTransCLR.CoordinateConversionMetaData metaData = new GTransCLR.CoordinateConversionMetaData(chain.Name, "");
      metaData.FromCoordinateSystem = chain.FromCoordinateSystem;
      metaData.ToCoordinateSystem = chain.ToCoordinateSystem;

      // When either height insertion exists, the steps come from the original conversion, and the
      // chain's own conversion list is ignored entirely.
      if (chain.InsertedFrontHeightConversion != null  || chain.InsertedBackHeightConversion != null)
      {
        var operators = chain.OriginalConversion.CoordinateOperators;
        for (int counter = 0; counter <= operators.Count; counter++)
        {
          // A position is a zero-based index into the original operators, and the insert goes
          // before that operator. With positions 0 and 2 over operators A, B, C, the order is
          // front-height, A, B, back-height, C.
          if (chain.InsertedFrontHeightConversion != null && counter == chain.InsertedFrontHeightConversionPosition)
          {
            var conv = CreateMetaDataFromChain(chain.InsertedFrontHeightConversion);
            metaData.AddCoordinateOperator(conv);
          }
          // If both positions are equal, the front insertion comes first. A position equal to the
          // operator count matches in the last pass, after the last operator.
          if (chain.InsertedBackHeightConversion != null  && counter == chain.InsertedBackHeightConversionPosition)
          {
            var conv = CreateMetaDataFromChain(chain.InsertedBackHeightConversion);
            metaData.AddCoordinateOperator(conv);
          }
          // Each original operator is still added after any insert at its index.
          if (counter < operators.Count)
          {
            metaData.AddCoordinateOperator(operators[counter]);
          }
        }
      }
      else if (chain.CoordinateConversions != null && chain.CoordinateConversions.Length > 0)
      {
        // Without inserts, the chain's conversions come first, and the original conversion goes
        // after them as a single final step.
        foreach (var conversion in chain.CoordinateConversions)
        {
          metaData.AddCoordinateOperator(conversion);
        }
        // transformation of height, add to metadata because we not want to add it to the chain
        if (chain.OriginalConversion != null)
        {
          metaData.AddCoordinateOperator(chain.OriginalConversion);
        }
      }

      // If the chain has no inserts and no conversions, the result holds only the name and
      // systems, with no steps.
      return metaData;
    }

    /// <summary>
    /// Get chain object
    /// </summary>
    public GTransCLR.CoordinateConversionChain Chain => _chain;

    /// <summary>
    /// Get changed original conversion
    /// </summary>
    public GTransCLR.CoordinateConversion OriginalConversion => _chain.OriginalConversion;

    /// <summary>
    /// Get the className for this object
    /// </summary>
    public override string ClassName => "CoordinateConversionChain"; 

    /// <summary>
    /// Get weight
    /// </summary>
    public double Weight => _chain.Weight;

    /// <summary>
    /// get treeViewVm
    /// </summary>
    public CoordinateConversionTreeViewVM SelectedCoordinateConversionMetaDataTreeViewModel
    {
      get { return _selectedConversionTreeVM; }
      private set
      {
        // Checks the reference first so that an unchanged value raises no notification.
        if (_selectedConversionTreeVM != value)
        {
          _selectedConversionTreeVM = value;
          OnPropertyChanged(nameof(SelectedCoordinateConversionMetaDataTreeViewModel), true);
        }
      }
    }

    /// <summary>
    /// Get or set the selected tab model
    /// </summary>
    public CoordinateConversionMetaDataViewModel SelectedCoordinateConversionMetaDataViewModel
    {
      get { return _selectedConversionVM; }
      set
      {
        if (_selectedConversionVM != value)
        {
          _selectedConversionVM = value;
          // Every new selection gets a fresh tree view with search enabled. The selected view
          // model serves as both of the tree's arguments.
          SelectedCoordinateConversionMetaDataTreeViewModel = new CoordinateConversionTreeViewVM(SelectedCoordinateConversionMetaDataViewModel,  SelectedCoordinateConversionMetaDataViewModel) { ShowSearch = true};
          OnPropertyChanged(nameof(SelectedCoordinateConversionMetaDataViewModel), true);
        }
      }
    }

  }
}
