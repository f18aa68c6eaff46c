using System.Windows;
using System.Windows.Controls;

namespace MELLATRA.UserControls
{
    /// <summary>
    /// Interaction logic for CBusControlUserControl.xaml
    /// </summary>
    public partial class CBusControlUserControl : UserControl
    {
        /// <summary>
        /// Write, read and reset act on the 8 or 16 bit choice, address and data boxes and the bus
        /// select set in XAML.
        /// </summary>
        public CBusControlUserControl()
        {
            InitializeComponent();
        }

        private void CBusWriteButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void CBusReadButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void GenResetButton_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
