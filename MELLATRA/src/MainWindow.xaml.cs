using System;
using System.Windows;
using MELLATRA.Business;
using MELLATRA.Common;
using MELLATRA.Tools;

namespace MELLATRA
{
    /// <summary>
    /// The program's window. It loads the settings, opens the board and, for the flashless board,
    /// loads its firmware through the bootloader before the sheet is started; the settings are
    /// saved when it closes.
    /// </summary>
    public partial class MainWindow : Window
    {
        private UsbFtdi _usb;
        private PE0003Board _boardControl;

        public MainWindow()
        {
            InitializeComponent();
            ES0003Registry.Load();
            MessageDialogManager.WindowOwner = this;
            _usb = new UsbFtdi();
            _boardControl = new PE0003Board(_usb);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!ES0003Constants.FLASHLESS_DEVICE)
            {
                StartSheet(this, null);
                return;
            }
            // Created here, on the window's thread, so its dialogs are posted to this thread.
            BootLoaderManager bootLoader = new BootLoaderManager(this, _usb);
            bootLoader.BootladerSuccesfullyLoaded += StartSheet;
            bootLoader.Run();
        }

        private void StartSheet(object sender, EventArgs e)
        {
            _sheet.Initialize(this, _boardControl);
            _sheet.IsEnabled = true;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            ES0003Registry.Save();
        }
    }
}
