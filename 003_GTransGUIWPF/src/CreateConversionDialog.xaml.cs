/*
 * Code-behind for a WPF dialog window whose constructor only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace GTransGUI.WPF
{
    /// <summary>
    /// Interaction logic for CreateConversionDialog.xaml
    /// </summary>
    public partial class CreateConversionDialog : Window
    {
        public CreateConversionDialog()
        {
            InitializeComponent();
        }
    }
}
