/*
 * Sends a firmware file to a device over an FTDI USB link: a 16-byte header carrying the package
 * count, then the file in fixed-size packages, then a check that the device's reply contains "OK".
 * DownloadFirmware blocks on writes and sleeps, and BootLoaderManager calls it from a pool thread.
 * Each Launch method posts its progress-bar action to the synchronization context captured at
 * construction, so the modal ProgressBarDialog lives on that thread. _isSuccess becomes true only
 * after the final reply check passes. Failures to read the file or the reply show a message
 * dialog, while failed writes just return false.
 */
using MELLATRA.Business;
using MELLATRA.Business.Models;
using MELLATRA.Common;
using MELLATRA.Tools;
using MELLATRA.ToolUserControls;
using System;
using System.IO;
using System.Threading;
using System.Diagnostics;

namespace MELLATRA.Tools
{
    public class FirmwareDownloader
    {
        private UsbFtdi _usb;
        private MainWindow _window;
        private string _filename;
        private FtdiRomModel _eeprom;
        private bool _isRunning;
        private bool _isSuccess;
        private bool _isReady;
        SynchronizationContext synchronizationContext;
        /// <summary>
        /// Percent added per StepProgressBar call. LaunchSetStepProgressBar sets it from the
        /// constant before any step is posted.
        /// </summary>
        private int _stepSize = 1;
        private ProgressBarDialog _progressDialog;
        public FirmwareDownloader(MainWindow window, UsbFtdi usb )
        {
            _usb = usb;
            _window = window;
            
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

        public string Filename
        {
            get { return _filename; }
            set { _filename = value; }
        }

        public void Run(string filename)
        {
            _filename = filename;
            // A download that stops early still closes its progress bar and ends its run.
            if (DownloadFirmware() == false)
            {
                LaunchDestroyProgressBar();
                _isRunning = false;
            }
        }
        
        /// <summary>
        /// The show is posted before any value is set because SetProgressBar and StepProgressBar
        /// use _progressDialog, and posted callbacks run in order. ShowDialog's nested message loop
        /// keeps handling the later posts while the dialog is open.
        /// </summary>
        public bool DownloadFirmware()
        {
            _isRunning = true;
            _isReady = false;
            _isSuccess = false;

            byte[] binData = null;

            // Show progressbar
            LaunchShowProgressBar();
            LaunchSetProgressBar(0);
            // Called directly rather than posted, since it only stores a number and touches no
            // window.
            LaunchSetStepProgressBar(ES0003Constants.PROGRESSBAR_STEP_SIZE);

            // Process BIN file
            bool ret = BinProcessFile(_filename, ref binData);
            if (ret == false)
            {
                return false;
            }

            // Calculate number of packages
            int totalSize = binData.Length;
            // Ceiling division. Were the package size 256, a 1000-byte file would need (1000 +
            // 255) / 256 = 4 packages, the last one partial. An empty file gives 0 packages, and
            // only the header is sent. The count is cast to 16 bits for Hash_size, so counts above
            // 65535 wrap.
            int npackages = (totalSize + ES0003Constants.BIN_PACKAGE_SIZE - 1) / ES0003Constants.BIN_PACKAGE_SIZE;

            // Send Header
            BinHeader header = new BinHeader((ushort)npackages);
            if (SendHeader(header) == false)
            {
                return false;
            }

            // variables
            int nStepProgress = 100 / ES0003Constants.PROGRESSBAR_STEP_SIZE;
            // Progress is stepped by bytes sent: nStepProgress steps cover the file, each worth
            // packetSize bytes. Were the step 10, a 5000-byte file with 256-byte packages gives
            // packetSize 500. After two packages, currentPacket is 512, so one step is posted and
            // 12 carries over. A file smaller than nStepProgress bytes makes packetSize 0, so
            // every package posts a step, and StepProgressBar caps the value at 100.
            int packetSize = totalSize / nStepProgress;
            int size = ES0003Constants.BIN_PACKAGE_SIZE;
            byte[] dataBuffer = new byte[ES0003Constants.BIN_PACKAGE_SIZE];
            int currentPackage = 0;
            int currentPacket = 0;
            UInt32 nbyteTransfered = 0;

            // Each pass copies the next full package by its index and writes it. It then reads and
            // discards whatever the device has sent so far, so only bytes arriving after that
            // point remain for the final OK check.
            while (totalSize >= size)
            {
                // Setup data buffer
                Array.Copy(binData, currentPackage * size, dataBuffer, 0, size);

                // write package
                FTD2XX_NET.FTDI.FT_STATUS ftStatus = _usb.Write(dataBuffer, size, ref nbyteTransfered);
                if (ftStatus != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
                {
                    return false;
                }

                totalSize -= size;
                currentPacket += size;

                if (currentPacket >= packetSize)
                {
                    currentPacket = currentPacket - packetSize;
                    LaunchStepProgressBar();
                }

                UInt32 RxBytesAvail = 0;
                _usb.GetRxBytesAvailable(ref RxBytesAvail);
                if (RxBytesAvail != 0)
                {
                    UInt32 BytesRead = 0;
                    string outputString;
                    FTD2XX_NET.FTDI.FT_STATUS readStatus = _usb.Read(out outputString, RxBytesAvail, ref BytesRead);
                }

                currentPackage++;
            }

            // The leftover bytes, fewer than a full package, are copied to the start of the buffer
            // and written as the last package.
            if (totalSize > 0)
            {
                Array.Copy(binData, currentPackage * size, dataBuffer, 0, binData.Length - (currentPackage * size));
                FTD2XX_NET.FTDI.FT_STATUS ftStatus = _usb.Write(dataBuffer, size, ref nbyteTransfered);
                if (ftStatus != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
                {
                    return false;
                }
            }

            // complete progress bar
            LaunchSetProgressBar(100);
            // The 100 ms wait gives the device time to answer before the available byte count is
            // read.
            WaitTime(100);

            UInt32 RxBytes = 0;
            FTD2XX_NET.FTDI.FT_STATUS ftStatus1 = _usb.GetRxBytesAvailable(ref RxBytes);
            if (ftStatus1 != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                return false;
            }

            // Transfer is OK ?
            string outputString1;
            UInt32 BytesRead1 = 0;
            FTD2XX_NET.FTDI.FT_STATUS ftStatus2 = _usb.Read(out outputString1, RxBytes, ref BytesRead1);
            if (ftStatus2 != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                string msg = "Failed to load bin file";
                MessageDialogModel messageModel = new MessageDialogModel { Title = "BootLoader Error", Text = msg, IconType = MessageDialogIconEnum.Error, ButtonType = MessageDialogButtonEnum.OK };
                MessageDialogManager.Show(messageModel);
                return false;
            }
            // Any reply containing "OK" anywhere in the text read counts as success.
            bool res = outputString1.Contains("OK");
            if (res == false)
            {
                string msg = "Failed to load bin file";
                MessageDialogModel messageModel = new MessageDialogModel { Title = "BootLoader Error", Text = msg, IconType = MessageDialogIconEnum.Error, ButtonType = MessageDialogButtonEnum.OK };
                MessageDialogManager.Show(messageModel);
                return false;
            }
            _isSuccess = true;

            // complete progress bar
            LaunchSetProgressBar(100);
            WaitTime(100);

            // Hide progress bar
            LaunchDestroyProgressBar();

            _isRunning = false;
            _isReady = true;

            return true;
        }

        /// <summary>
        /// Reads up to 256 bytes of the adapter EEPROM into a local buffer. On any status other
        /// than success it shows a USB error dialog.
        /// </summary>
        private void ReadEEProm()
        {
            UInt32 eeSize = 256;
            byte[] eeData = new byte[eeSize];
            UsbFtdiEnum ftStatus = _usb.ReadEEFTDIBuffer(eeData, ref eeSize);
            if (ftStatus != UsbFtdiEnum.SUCCESS)
            {
                string msg = "Failed to read the FTDI EEPROM";
                MessageDialogModel messageModel = new MessageDialogModel { Title = "USB Error", Text = msg, IconType = MessageDialogIconEnum.Error, ButtonType = MessageDialogButtonEnum.OK };
                MessageDialogManager.Show(messageModel);
            }
        }

        /// <summary>
        /// Packs the header into 16 bytes, with multi-byte values little-endian. Byte 0 holds the
        /// low 6 bits of Aes_active plus the low 2 bits of Hash_active in its top bits; with the
        /// constructor values, 0x1A + (0x03 &lt;&lt; 6) = 0xDA. Byte 1 likewise gives 0x3F + (0
        /// &lt;&lt; 6) = 0x3F. A Hash_size of 300 (0x012C) becomes 0x2C, 0x01 in bytes 2 and 3.
        /// Bytes 12 to 15 are fixed at 0xFF rather than taken from Reserved2.
        /// </summary>
        private bool SendHeader(BinHeader header)
        {
            byte[] headersize = new byte[16];

            headersize[0] = (byte)((header.Aes_active & 0x3F) + ((header.Hash_active & 0x03) << 6));
            headersize[1] = (byte)((header.Reserved & 0x3F) + ((header.Aes_control & 0x03) << 6));
            headersize[3] = (byte)((header.Hash_size >> 8) & 0xFF);
            headersize[2] = (byte)(header.Hash_size & 0xFF);
            headersize[7] = (byte)((header.Hash_value1 >> 24) & 0xFF);
            headersize[6] = (byte)((header.Hash_value1 >> 16) & 0xFF);
            headersize[5] = (byte)((header.Hash_value1 >> 8) & 0xFF);
            headersize[4] = (byte)(header.Hash_value1 & 0xFF);
            headersize[11] = (byte)((header.Hash_value2 >> 24) & 0xFF);
            headersize[10] = (byte)((header.Hash_value2 >> 16) & 0xFF);
            headersize[9] = (byte)((header.Hash_value2 >> 8) & 0xFF);
            headersize[8] = (byte)(header.Hash_value2 & 0xFF);
            headersize[12] = 0xFF;
            headersize[13] = 0xFF;
            headersize[14] = 0xFF;
            headersize[15] = 0xFF;
            UInt32 nbyteTransfered = 0;
            FTD2XX_NET.FTDI.FT_STATUS ftStatus = _usb.Write(headersize, 16, ref nbyteTransfered);
            if (ftStatus != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                return false;
            }
            return true;
        }

        #region SYNCHRO
        private void InitSync()
        {
            // Get the current synchronization context
            synchronizationContext = SynchronizationContext.Current;
        }
        #endregion

        private void LaunchSetStepProgressBar(int step)
        {
            SetStepProgressBar(step);
        }

        private void LaunchStepProgressBar()
        {
            synchronizationContext.Post(new SendOrPostCallback(o =>
            {
                StepProgressBar();
            }), null);
        }

        private void LaunchShowProgressBar()
        {
            synchronizationContext.Post(new SendOrPostCallback(o =>
            {
                ShowProgressBar();
            }), null);
        }

        private void LaunchSetProgressBar(int val)
        {
            synchronizationContext.Post(new SendOrPostCallback(o =>
            {
                SetProgressBar((int)o);
            }), val);
        }

        private void LaunchDestroyProgressBar()
        {
            synchronizationContext.Post(new SendOrPostCallback(o =>
            {
                DestroyProgressBar();
            }), null);
        }

        /// <summary>
        /// Values above 100 are ignored and the previous step kept. Zero or negative values are
        /// stored as given.
        /// </summary>
        public void SetStepProgressBar(int step)
        {
            if (step > 100) return;

            _stepSize = step;
        }

        /// <summary>
        /// Has to run on the UI thread after ShowProgressBar has created the dialog. The value is
        /// capped at 100.
        /// </summary>
        public void StepProgressBar()
        {
            double val = _progressDialog.Value;
            val += _stepSize;
            if (val > 100.0) val = 100.0;
            _progressDialog.Value = val;
        }

        /// <summary>
        /// ShowDialog blocks the posted callback until the dialog closes, yet later posts still run
        /// inside its message loop. The cancel button is collapsed, so the dialog offers no way to
        /// stop the transfer.
        /// </summary>
        public void ShowProgressBar()
        {
            _progressDialog = new ProgressBarDialog();
            _progressDialog.Owner = _window;
            _progressDialog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            _progressDialog._cancelButton.Visibility = System.Windows.Visibility.Collapsed;
            _progressDialog.ShowDialog();
        }

        /// <summary>
        /// Only the upper end is clamped; this class passes only 0 and 100.
        /// </summary>
        public void SetProgressBar(int val)
        {
            if (val > 100) val = 100;
            double v = val;
            _progressDialog.Value = v;
        }

        /// <summary>
        /// Does nothing when no dialog has been created yet.
        /// </summary>
        public void DestroyProgressBar()
        {
            if (_progressDialog != null) _progressDialog.Close();
        }

        /// <summary>
        /// Reads the whole file into memory. Any exception, such as a missing or locked file, shows
        /// an error dialog and returns false with data unchanged.
        /// </summary>
        private bool BinProcessFile(string filename, ref byte[] data)
        {
            try
            {
                data = File.ReadAllBytes(filename);
            }
            catch (Exception)
            {
                string msg = "Failed to read bin file";
                MessageDialogModel messageModel = new MessageDialogModel { Title = "BootLoader Error", Text = msg, IconType = MessageDialogIconEnum.Error, ButtonType = MessageDialogButtonEnum.OK };
                MessageDialogManager.Show(messageModel);
                return false;
            }
            return true;
        }

        private void WaitTime(int ms)
        {
            System.Threading.Thread.Sleep(ms);
        }
    }
}
