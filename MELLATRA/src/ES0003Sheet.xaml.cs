using System;
using System.Windows.Controls;
using MELLATRA.Business;
using MELLATRA.Business.RegisterModels;
using MELLATRA.Common.Helpers;
using MELLATRA.Controls;
using MELLATRA.NorralinScriptHandler;
using MELLATRA.Tools;

namespace MELLATRA
{
    /// <summary>
    /// The main window's page: the script page, the CBus register page and the CBus control, each
    /// joined to its controller over the one board.
    /// </summary>
    public partial class ES0003Sheet : UserControl
    {
        private const string REGISTERS_FILE = "ES9400Registers.txt";

        private MainWindow _window;

        public ES0003Sheet()
        {
            InitializeComponent();
            CBusPort = 1;
        }

        public PE0003Board BoardControl { get; private set; }

        /// <summary>CBus port of the register page and the CBus control, set from the bus select.</summary>
        public int CBusPort { get; set; }

        /// <summary>The board's script handler; a CBus reset resets its run state.</summary>
        public ScriptHandler ES9400Controller { get; private set; }

        public void Initialize(MainWindow window, PE0003Board boardControl)
        {
            _window = window;
            BoardControl = boardControl;
            ES9400Controller = new ScriptHandler(boardControl);

            _scriptPage.DataContext = new ES0003ScriptHandlerController(window, this, boardControl);
            ES0003CbusRegisterController registerController = new ES0003CbusRegisterController(window, this, new CBusRegisters(REGISTERS_FILE));
            _registersPage.Controller = registerController;
            _registersPage.DataContext = registerController;
            _cbusControl.Controller = registerController;
            _cbusControl.Sheet = this;
        }

        // The script handler raises these on its reading thread; MessageDialogManager and the
        // dispatcher bring them to the window's thread.
        public void ProjectMessageBoxHandler(object sender, ProjectMessageBoxEventArgs e)
        {
            MessageDialogManager.Show(new MessageDialogModel
            {
                Title = e.Title,
                Text = e.Text,
                IconType = e.IsError ? MessageDialogIconEnum.Error : MessageDialogIconEnum.Warning,
                ButtonType = MessageDialogButtonEnum.OK
            });
        }

        public void ProjectMessageForceCloseAppHandler(object sender, ProjectMessageBoxEventArgs e)
        {
            ProjectMessageBoxHandler(sender, e);
            ProjectForceCloseAppHandler(sender, e);
        }

        public void ProjectForceCloseAppHandler(object sender, EventArgs e)
        {
            Dispatcher.Invoke(() => _window.Close());
        }
    }
}
