/*
 * Modal window whose OK button sets a true dialog result and then closes it, so ShowDialog returns
 * true.
 */
using System.Windows;
using System.Windows.Controls;
using MELLATRA.Common;

namespace MELLATRA.UserControls.OtherControls
{
    /// <summary>
    /// Interaction logic for TraceDialog.xaml
    /// </summary>
    public partial class TraceDialog : Window
    {
        public TraceDialog()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }
    }
}
