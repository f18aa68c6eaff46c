/*
 * Modal message window whose OK button sets a true dialog result, closing it so ShowDialog returns
 * true.
 */
using System.Windows;
using System.Windows.Controls;

namespace MELLATRA.UserControls.DialogControl
{
    /// <summary>
    /// Interaction logic for GeneralDialog.xaml
    /// </summary>
    public partial class GeneralDialog : Window
    {
        public GeneralDialog()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
