/*
 * Panel for picking a CBUS port and issuing a single register write, a single register read or a
 * reset through a shared controller. Each button handler copies the form's fields into the
 * controller's CBusControlModel and then calls the matching controller operation. The read handler
 * also copies the model's read data back into the form afterwards. The owner must assign
 * Controller before any button is used, and port choices only reach Sheet once it is set.
 */
using System.Windows;
using System.Windows.Controls;
using MELLATRA.Controls;

namespace MELLATRA.UserControls
{
    /// <summary>
    /// Interaction logic for CBusControlUserControl.xaml
    /// </summary>
    public partial class CBusControlUserControl : UserControl
    {
        public CBusControlUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Every button handler uses this without a null check, so it must be assigned before the
        /// buttons are clicked.
        /// </summary>
        public ES0003CbusRegisterController Controller { get; set; }

        public ES0003Sheet Sheet { get; set; }

        private void CBusSel_Checked(object sender, RoutedEventArgs e)
        {
            // CBUS 1 is checked while the XAML loads, before the sheet is set; the sheet starts on 1.
            if (Sheet != null) Sheet.CBusPort = _cbus2Sel.IsChecked == true ? 2 : 1;
        }

        private void CBusWriteButton_Click(object sender, RoutedEventArgs e)
        {
            // The size code is 1 when the 16-bit option is checked and 0 otherwise; the address
            // and data go to the model as raw text.
            Controller.CBusControlModel.CBusWriteSize = _cbusWrite16Bits.IsChecked == true ? 1 : 0;
            Controller.CBusControlModel.CBusWriteAddress = _cbusWriteAddress.Text;
            Controller.CBusControlModel.CBusWriteData = _cbusWriteData.Text;
            Controller.CBusWriteOperation(null);
        }

        private void CBusReadButton_Click(object sender, RoutedEventArgs e)
        {
            Controller.CBusControlModel.CBusReadSize = _cbusRead16Bits.IsChecked == true ? 1 : 0;
            Controller.CBusControlModel.CBusReadAddress = _cbusReadAddress.Text;
            Controller.CBusReadOperation(null);
            // The model's read data is copied right after the call returns, so the box shows
            // whatever the operation left there.
            _cbusReadData.Text = Controller.CBusControlModel.CBusReadData;
        }

        private void GenResetButton_Click(object sender, RoutedEventArgs e)
        {
            Controller.CBusResetOperation(null);
        }
    }
}
