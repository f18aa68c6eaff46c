/*
 * Modal question window: Yes sets DialogResult true and No sets it false. Either assignment closes
 * a window opened with ShowDialog, whose return value carries the answer.
 */
using System.Windows;
using System.Windows.Controls;

namespace MELLATRA.UserControls.DialogControl
{
    /// <summary>
    /// Interaction logic for YesNoDialog.xaml
    /// </summary>
    public partial class YesNoDialog : Window
    {
        public YesNoDialog()
        {
            InitializeComponent();
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
