/*
 * Brings a device into its boot loader over an FTDI USB link, then hands off to FirmwareDownloader
 * to send the firmware file. Run drives the sequence: BootLoader and then Downloader each run on a
 * pool thread, while dialogs are posted back to the synchronization context captured at
 * construction. BootLoader polls the device with '?' until it answers "OK\r\n" or the user cancels
 * the reset prompt, and the shared flags tell Run whether to go on. On success the port returns to
 * its default settings and BootladerSuccesfullyLoaded fires. On failure the main window is closed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MELLATRA.Business;
using MELLATRA.Common;
using MELLATRA.ToolUserControls;

namespace MELLATRA.Tools
{
    public class BootLoaderManager
    {
        private UsbFtdi         _usb;
        private MainWindow      _window;
        private FirmwareDownloader _downloader;
        private bool            _isRunning;
        private bool            _isSuccess;
        private bool            _isReady;
        /// <summary>
        /// Captured once in the constructor, and every dialog call is posted here. The manager
        /// therefore has to be created on the UI thread for PressResetDialog to open there.
        /// </summary>
        SynchronizationContext  synchronizationContext;
        /// <summary>
        /// Written by the dialog code on the UI thread and read by the polling loop on a pool
        /// thread. It is the only way that loop ends without a reply from the device.
        /// </summary>
        private bool            _cancelBoot;
        private PressResetDialog _pressResetDialog;

        public BootLoaderManager( MainWindow window, UsbFtdi usb)
        {
            _usb        = usb;
            _window     = window;
            _isRunning  = false;
            _isSuccess  = false;
            _isReady    = false;
            _downloader = new FirmwareDownloader(window, usb);
            InitSync();
        }

        public bool IsRunning
        {
            get { return _isRunning; }
            set { _isRunning = value; }
        }

        public bool IsSuccess
        {
            get { return _isSuccess; }
            set { _isSuccess = value; }
        }

        public bool IsReady
        {
            get { return _isReady; }
            set { _isReady = value; }
        }

        public EventHandler BootladerSuccesfullyLoaded { get; set; }

        /// <summary>
        /// Downloader contains no await, so the Task wrapping it finishes only when the whole
        /// download has returned, and _downloader.IsSuccess is final by then. After each await the
        /// method resumes on the captured context, so when Run starts on the UI thread, the message
        /// dialog and window close happen there.
        /// </summary>
        public async void Run()
        {
            await Task.Run(() => BootLoader());
            if (IsSuccess == true)
            {
                await Task.Run(() => Downloader());
                if (_downloader.IsSuccess == true)
                {
                    _usb.SetPortDefaultSetting();
                    RunBootladerSuccesfullyLoaded();
                }
                else
                {
                    string msg = "Failed to load the firmware";
                    MessageDialogModel messageModel = new MessageDialogModel { Title = "BootLoader Error", Text = msg, IconType = MessageDialogIconEnum.Error, ButtonType = MessageDialogButtonEnum.OK };
                    MessageDialogManager.Show(messageModel);
                    _window.Close();
                }
            }
            else
            {
                 _window.Close();
            }
        }

        /// <summary>
        /// Resets the flags, then discards any bytes already waiting so a stale reply cannot be
        /// taken for the answer. If counting or purging fails, it returns with _isSuccess false,
        /// and Run then closes the window.
        /// </summary>
        public void BootLoader()
        {
            _cancelBoot = false;
            _isRunning = true;
            _isReady = false;
            _isSuccess = false;
            byte[] outBuffer = new byte[1];
            UInt32 RxBytes1 = 0;
            UInt32 BytesRead = 0;
            FTD2XX_NET.FTDI.FT_STATUS ftStatus = FTD2XX_NET.FTDI.FT_STATUS.FT_OK;

            ftStatus = _usb.GetRxBytesAvailable(ref RxBytes1);
            if (ftStatus != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                return;
            }
            
            if (RxBytes1 != 0)
            {
                ftStatus = _usb.Purge((UInt32)(FTD2XX_NET.FTDI.FT_PURGE.FT_PURGE_TX | FTD2XX_NET.FTDI.FT_PURGE.FT_PURGE_RX));
                if (ftStatus != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
                {
                    return;
                }
                WaitTime(100);
            }

            UInt32 nbyteTransfered = 0;
            byte[] stringToSend = new byte[1];
            stringToSend[0] = (byte)'?';
            ftStatus = _usb.Write(stringToSend, stringToSend.Length, ref nbyteTransfered);
            if (ftStatus != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
            }
            WaitTime(50);

            String outputString = "";
            UInt32 RxBytes = 0;
            ftStatus = _usb.GetRxBytesAvailable(ref RxBytes);
            if (ftStatus != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
            }
            if (RxBytes != 0)
            {
                ftStatus = _usb.Read(out outputString, 4, ref BytesRead);
                if (ftStatus != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
                {
                }
            }
            // Up to 4 characters are read, exactly the length of "OK\r\n". Anything else,
            // including no reply at all, opens the reset prompt and starts the retry loop.
            if (outputString != "OK\r\n")
            {
                LaunchDisplayDialog();
                // Sends '?' roughly every 50 ms. The loop ends when a full "OK\r\n" is read or
                // when the prompt sets _cancelBoot.
                while (outputString != "OK\r\n" && _cancelBoot == false)
                {
                    ftStatus = _usb.Write(stringToSend, stringToSend.Length, ref nbyteTransfered);
                    if (ftStatus != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
                    {
                    }
                    WaitTime(50);
                    ftStatus = _usb.GetRxBytesAvailable(ref RxBytes);
                    if (ftStatus != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
                    {
                    }
                    if (RxBytes != 0)
                    {
                        ftStatus = _usb.Read(out outputString, 4, ref BytesRead);
                        if (ftStatus != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
                        {
                        }
                    }
                }
            }
            // Both branches post the prompt's close. That close does nothing while
            // _pressResetDialog is null, as when the device answered at once.
            if (_cancelBoot == true)
            {
                LaunchDestroyDialog();
                IsSuccess = false;
            }
            else
            {
                LaunchDestroyDialog();
                _isRunning = false;
                _isReady = true;
                _isSuccess = true;
            }
        }

        /// <summary>
        /// With the file missing, it shows an error and returns without running the downloader.
        /// _downloader.IsSuccess keeps whatever value it had, and Run reads that value next.
        /// </summary>
        public async void Downloader()
        {
            string firmFilename = ES0003Constants.BINFILE;
            if (System.IO.File.Exists(firmFilename) == false)
            {
                string msg = string.Format("Missing file {0}", firmFilename);
                MessageDialogModel messageModel = new MessageDialogModel { Title = "BootLoader Error", Text = msg, IconType = MessageDialogIconEnum.Error, ButtonType = MessageDialogButtonEnum.OK };
                MessageDialogManager.Show(messageModel);
                return;
            }
            _downloader.Run(firmFilename);
        }

        #region SYNCHRO
        private void InitSync()
        {
            // Get the current synchronization context
            synchronizationContext = SynchronizationContext.Current;
        }
        #endregion

        private void RunBootladerSuccesfullyLoaded()
        {
            BootladerSuccesfullyLoaded?.Invoke(this, null);
        }

        private void LaunchDisplayDialog()
        {
            synchronizationContext.Post(new SendOrPostCallback(o =>
            {
                BootLoaderDisplayDialog();
            }), null);
        }

        private void LaunchDestroyDialog()
        {
            synchronizationContext.Post(new SendOrPostCallback(o =>
            {
                DestroyDisplayDialog();
            }), null);
        }

        /// <summary>
        /// Runs on the UI thread through LaunchDisplayDialog and blocks there in ShowDialog until
        /// the prompt closes. A false result sets _cancelBoot so the polling loop stops.
        /// </summary>
        private void BootLoaderDisplayDialog()
        {
            _pressResetDialog = new PressResetDialog();
            _pressResetDialog.Owner = _window;
            _pressResetDialog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            var result = _pressResetDialog.ShowDialog();
            if (result == false)
            {
                _cancelBoot     = true;
            }
        }

        private void DestroyDisplayDialog()
        {
            if (_pressResetDialog != null) _pressResetDialog.Close();
        }
       
        /// <summary>
        /// Blocks the calling thread; BootLoader uses it while Run keeps that method on a pool
        /// thread.
        /// </summary>
        private void WaitTime(int ms)
        {
            System.Threading.Thread.Sleep(ms);
        }
    }
}
