/*
 * Base view model for nodes in the coordinate operator tree: it keeps the wrapped operator, a
 * parent link, expansion and selection state, and a case-insensitive text search used to filter
 * the tree. Expanding a node expands each ancestor up to the root, and choosing a new
 * SelectedOperator deselects the previous one. Subclasses override ChildOperators, ClassName and
 * the search to add their own content.
 */
using System.Collections.ObjectModel;
using GTransCLR;

namespace GTransGUI.ViewModel
{
   public abstract class CoordinateOperatorViewModel : GTransObjectViewModel
   {
      private readonly CoordinateOperator _coordinateOperator;
      private readonly ObservableCollection<CoordinateOperatorViewModel> _childOperators;
      private CoordinateOperatorViewModel _selectedOperator;
      private bool _isReadOnly;
      private bool _isExpanded;
      private bool _isSelected;

      public CoordinateOperatorViewModel(GTransViewModelService viewModelService, CoordinateOperator coordinateOperator)
          : this(viewModelService, coordinateOperator, null)
      {
      }

      /// <summary>
      /// The public constructor always passes null, so Parent starts unset here.
      /// </summary>
      private CoordinateOperatorViewModel(GTransViewModelService viewModelService, CoordinateOperator coordinateOperator, CoordinateOperatorViewModel parent)
          : base(viewModelService, coordinateOperator)
      {
         Parent = parent;
         _coordinateOperator = coordinateOperator;
      }

      public virtual ObservableCollection<CoordinateOperatorViewModel> ChildOperators
      {
         get
         {
            return _childOperators;
         }
      }

      /// <summary>
      /// The previous operator has IsSelected cleared; the new one is not marked here, its own
      /// IsSelected is set separately.
      /// </summary>
      public CoordinateOperatorViewModel SelectedOperator
      {
         get { return _selectedOperator; }
         set
         {
            if (!ReferenceEquals(_selectedOperator, value))
            {
               if (_selectedOperator != null)
               {
                  _selectedOperator.IsSelected = false;
               }

               _selectedOperator = value;

               OnPropertyChanged("SelectedOperator", false);
            }
         }
      }

      /// <summary>
      /// Lower-cases the query and tests name, description, EPSG code digits, display name and
      /// class name in turn, returning on the first hit; for example "30" matches an EPSG code of
      /// 3006. An empty or null query matches nothing.
      /// </summary>
      public virtual bool SearchContainingText(string searchString)
      {
         if (!string.IsNullOrEmpty(searchString))
         {
            string searchstringLower = searchString.ToLower();
            if (Name.ToLower().Contains(searchstringLower))
            {
               return true;
            }
            if (Description.ToLower().Contains(searchstringLower))
            {
               return true;
            }
            if (Epsg.HasValue)
            {
               if (Epsg.ToString().Contains(searchstringLower))
               {
                  return true;
               }
            }
            if (DisplayName.ToLower().Contains(searchstringLower))
            {
               return true;
            }
            if (ClassName.ToLower().Contains(searchstringLower))
            {
               return true;
            }
         }
         return false;
      }

      /// <summary>
      /// True when this node has no parent.
      /// </summary>
      public bool IsRootCoordinateOperator
      {
         get { return Parent == null; }
      }

      public bool IsExpanded
      {
         get { return _isExpanded; }
         // The ancestor step runs even if the value did not change, so setting true again
         // re-expands the whole chain; it stops at the root, whose Parent is null.
         set
         {
            if (value != _isExpanded)
            {
               _isExpanded = value;
               OnPropertyChanged("IsExpanded", false);
            }

            // Expand all the way up to the root.
            if (_isExpanded && Parent != null)
            {
               ((CoordinateOperatorViewModel)Parent).IsExpanded = true;
            }
         }
      }

      /// <summary>
      /// Raises a change only when the value differs.
      /// </summary>
      public bool IsSelected
      {
         get { return _isSelected; }
         set
         {
            if (value != _isSelected)
            {
               _isSelected = value;
               OnPropertyChanged("IsSelected", false);
            }
         }
      }
   }
}
