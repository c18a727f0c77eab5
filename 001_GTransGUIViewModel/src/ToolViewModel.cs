namespace GTransGUI.ViewModel
{
    /// <summary>
    /// A base view model that fires Changed events as needed
    /// </summary>
    public class ToolViewModel : ViewModelBase
    {
        #region Member Variables

        /// <summary>
        /// The name that is displayed on the menu for selecting the tool
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// The tooltip that is displayed when hovering over the menu item
        /// </summary>
        public string ToolTip { get; set; }

        #endregion
    }
}
