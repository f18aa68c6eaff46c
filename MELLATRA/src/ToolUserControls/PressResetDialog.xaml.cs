/*
 * Modal window whose abort button ends it with a false dialog result.
 */
using System.Windows;
using System.Windows.Controls;

namespace MELLATRA.ToolUserControls
{
    /// <summary>
    /// Interaction logic for PressResetDialog.xaml
    /// </summary>
    public partial class PressResetDialog : Window
    {
        public PressResetDialog()
        {
            InitializeComponent();
        }

        private void AbortButton_Click(object sender, RoutedEventArgs e)
        {
            // When the window was opened with ShowDialog, this makes that call return false to the
            // caller.
            this.DialogResult = false;
            this.Close();
        }
    }
}
