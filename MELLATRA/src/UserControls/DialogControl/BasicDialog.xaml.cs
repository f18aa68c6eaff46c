/*
 * Defines a bindable model for a dialog's title, message and typed input, plus a window whose OK
 * button closes it. DialogModel raises change notifications through its ViewModelBase base only
 * when a value really changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace MELLATRA.UserControls.DialogControl
{
    public class DialogModel : Util.ViewModelBase
    {
        private string _title;
        private string _text;
        private string _inputText;

        /// <summary>
        /// All three strings start empty rather than null, so bound text shows blank and the
        /// equality checks compare strings.
        /// </summary>
        public DialogModel()
        {
            _title = "";
            _text = "";
            _inputText = "";
        }

        public string Title
        {
            get { return _title; }
            set
            {
                // Assigning the same value twice raises PropertyChanged only the first time, so
                // bound views skip redundant refreshes.
                if (_title == value)
                    return;
                _title = value;
                RaisePropertyChanged("Title");
            }
        }

        public string Text
        {
            get { return _text; }
            set
            {
                if (_text == value)
                    return;
                _text = value;
                RaisePropertyChanged("Text");
            }
        }

        public string InputText
        {
            get { return _inputText; }
            set
            {
                if (_inputText == value)
                    return;
                _inputText = value;
                RaisePropertyChanged("InputText");
            }
        }

    }


    /// <summary>
    /// Interaction logic for BasicDialog.xaml
    /// </summary>
    public partial class BasicDialog : Window
    {
        public BasicDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closes without setting DialogResult, unlike the dialogs that report true on OK.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }


}
