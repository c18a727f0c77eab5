/*
 * Code-behind for the result grid that keeps the grid in step with the
 * EstimationResultControlViewModel in its data context. While the grid is loaded it subscribes to
 * the view model's StartEstimation event, and on that event it commits any pending row edit or new
 * row and clears the column sort indicators. A plain mouse press on a cell's text selects that
 * row's ResultCoordinate through the view model.
 */
using GTransGUI.ViewModel;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows; 

namespace GTransGUI.WPF
{
    /// <summary>
    /// Interaction logic for EstimationResultControl.xaml
    /// </summary>
    public partial class EstimationResultControl : UserControl
    {
        public EstimationResultControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Subscription and removal are paired with Loaded and Unloaded, so a grid that is reloaded
        /// does not handle the event twice.
        /// </summary>
        private void resultDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var viewModel = (EstimationResultControlViewModel)DataContext;
            viewModel.StartEstimation += StartEstimation;
        }

        private void resultDataGrid_Unloaded(object sender, RoutedEventArgs e)
        {
            var viewModel = (EstimationResultControlViewModel)DataContext;
            viewModel.StartEstimation -= StartEstimation;
        }

        private void StartEstimation()
        {
            // End editing of the DataGrid when an estimation is started
            ListCollectionView view = (ListCollectionView)CollectionViewSource.GetDefaultView(resultDataGrid.ItemsSource);
            if (view == null) { return; }
            // Committing here pushes values still being edited into the items before the
            // estimation reads them.
            if (view.IsEditingItem)
            {
                view.CommitEdit();
            }
            if (view.IsAddingNew)
            {
                view.CommitNew();
            }

            // Remove sorting
            foreach (var column in resultDataGrid.Columns)
                column.SortDirection = null;
        }

        /// <summary>
        /// Acts only when the press lands on a TextBlock whose DataContext is a ResultCoordinate;
        /// with exactly Ctrl or exactly Shift held it does nothing.
        /// </summary>
        private void resultDataGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var viewModel = (EstimationResultControlViewModel)DataContext;
            var contextViewModel = this.DataContext as EstimationResultControlViewModel;
            var textBlock = e.OriginalSource as TextBlock;
            if (contextViewModel != null && textBlock != null)
            {
                var resultCoordinate = textBlock.DataContext as ResultCoordinate;
                if (resultCoordinate != null)
                {
                    if (!(Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift))
                    {
                        viewModel.SelectResultCoordinates(new ResultCoordinate[] { resultCoordinate });
                    }
                }
            }
        }
    }
}
