using System.Windows;
using System.Windows.Controls;

namespace MELLATRA.UserControls.ToolBars
{
    /// <summary>
    /// Interaction logic for MainToolBarUserControl.xaml
    /// </summary>
    public partial class MainToolBarUserControl : UserControl
    {
        /// <summary>
        /// Toolbar layout is defined entirely in XAML.
        /// </summary>
        public MainToolBarUserControl()
        {
            InitializeComponent();
        }
    }
}
