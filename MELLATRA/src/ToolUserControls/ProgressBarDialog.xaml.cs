/*
 * Window wrapping a progress bar that callers move through the Value property while it is shown.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MELLATRA.ToolUserControls
{
    /// <summary>
    /// Interaction logic for ProgressBarDialog.xaml
    /// </summary>
    public partial class ProgressBarDialog : Window
    {
        /// <summary>
        /// Passes straight through to the bar, so WPF coerces any value into the bar's Minimum to
        /// Maximum range instead of keeping it as given.
        /// </summary>
        public double Value
        {
            get { return _progressBar.Value; }
            set { _progressBar.Value = value; }
        }

        public ProgressBarDialog()
        {
            InitializeComponent();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
        }

        
    }
}
