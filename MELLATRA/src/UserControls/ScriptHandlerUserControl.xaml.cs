/*
 * User control showing a script console that keeps itself scrolled to the newest text. Three
 * public flags, for script, console and run-button state, start false and are read and changed by
 * other code.
 */
using System.Windows;
using System.Windows.Controls;

namespace MELLATRA.UserControls
{
    /// <summary>
    /// Interaction logic for ScriptHandlerUserControl.xaml
    /// </summary>
    public partial class ScriptHandlerUserControl : UserControl
    {
        public bool _isScriptLoaded;
        public bool _isConsoleDirty;
        public bool _buttonRunState;
        public ScriptHandlerUserControl()
        {
            InitializeComponent();
            this._buttonRunState = false;
            this._isScriptLoaded = false;
            this._isConsoleDirty = false;
        }

        int CONSOLE_MAX_LINES = 2000;

        /// <summary>
        /// Scrolls both the console text box and the outer _scrollBar on every change, so appended
        /// output stays in view.
        /// </summary>
        private void _consoleScript_TextChanged(object sender, TextChangedEventArgs e)
        {
            this._consoleScript.ScrollToEnd();
            this._scrollBar.ScrollToEnd();
        }

    }
}
