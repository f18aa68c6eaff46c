/*
 * About window that fills three labels from the SettingsES0003 application settings when it is
 * built. It also hands hyperlinks clicked in its content to Process.Start.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Navigation;

namespace MELLATRA.UserControls.DialogControl
{
    /// <summary>
    /// Interaction logic for InfoDialog.xaml
    /// </summary>
    public partial class InfoDialog : Window
    {
        public InfoDialog()
        {
            InitializeComponent();
            Properties.SettingsES0003 settings = Properties.SettingsES0003.Default;
            // The labels are built once here, so settings changed afterwards show only in a newly
            // created dialog.
            _softwareInfoLabel.Content = string.Format("{0} software {1}, ES9400 {2}", settings.ProjectName, settings.ES0003Version, settings.ES9400Version);
            _firmwareInfoLabel.Content = string.Format("Firmware EF0003 {0}", settings.EF0003Version);
            _copyrightInfoLabel.Content = string.Format("Copyright {0}", settings.CopyrightYear);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Passes the link's absolute URI to Process.Start; marking the event handled keeps WPF
            // from also navigating.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
