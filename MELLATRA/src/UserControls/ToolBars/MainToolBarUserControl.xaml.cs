/*
 * Toolbar control whose info button opens the about dialog modally over the window that hosts it.
 */
using System.Windows;
using System.Windows.Controls;
using MELLATRA.UserControls.DialogControl;

namespace MELLATRA.UserControls.ToolBars
{
    /// <summary>
    /// Interaction logic for MainToolBarUserControl.xaml
    /// </summary>
    public partial class MainToolBarUserControl : UserControl
    {
        public MainToolBarUserControl()
        {
            InitializeComponent();
        }

        private void InfoButton_Click(object sender, RoutedEventArgs e)
        {
            InfoDialog dialog = new InfoDialog();
            // Owning the dialog by the hosting window keeps it above that window; ShowDialog
            // blocks this handler until it closes.
            dialog.Owner = Window.GetWindow(this);
            dialog.ShowDialog();
        }
    }
}
