/*
 * Modal window whose OK button sets a true dialog result, closing it when it was opened with
 * ShowDialog so that call returns true.
 */
using System.Windows;
using System.Windows.Controls;

namespace MELLATRA.UserControls.DialogControl
{
    /// <summary>
    /// Interaction logic for InsertDialog.xaml
    /// </summary>
    public partial class InsertDialog : Window
    {
        public InsertDialog()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
