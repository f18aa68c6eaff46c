/*
 * User control that holds a register controller assigned by its owner through Controller;
 * construction loads the markup and then runs the private Initialize step.
 */
using System.Windows;
using System.Windows.Controls;
using MELLATRA.Controls;

namespace MELLATRA.UserControls
{
    /// <summary>
    /// Interaction logic for CBusRegistersUserControl.xaml
    /// </summary>
    public partial class CBusRegistersUserControl : UserControl
    {
        /// <summary>
        /// Backing field for Controller; it stays null until the owner assigns it.
        /// </summary>
        private ES0003CbusRegisterController _controller;

        public CBusRegistersUserControl()
        {
            InitializeComponent();
            Initialize();
        }

        public ES0003CbusRegisterController Controller
        {
            get { return _controller; }
            set { _controller = value; }
        }

        private void Initialize()
        {

        }



    }
}
