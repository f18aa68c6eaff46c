/*
 * The USB link to the PE0003 board: opens the board's FTDI device (the first one attached) and
 * moves bytes through FTDI's driver wrapper.
 */
using System.Text;
using FTD2XX_NET;

namespace MELLATRA.Business
{
    public class UsbFtdi
    {
        private FTDI _ftdi;

        public UsbFtdi()
        {
            _ftdi = new FTDI();
            // A failed open leaves every later call answering FT_DEVICE_NOT_OPENED.
            _ftdi.OpenByIndex(0);
        }

        public FTDI.FT_STATUS GetRxBytesAvailable(ref uint rxBytes)
        {
            return _ftdi.GetRxBytesAvailable(ref rxBytes);
        }

        /// <summary>Reads up to count bytes; with all set, fewer than count is a failure.</summary>
        public UsbFtdiEnum ReadRxBuffer(ref byte[] buffer, ref uint read, uint count, bool all)
        {
            FTDI.FT_STATUS status = _ftdi.Read(buffer, count, ref read);
            if (status != FTDI.FT_STATUS.FT_OK || (all && read != count)) return UsbFtdiEnum.FTDI_FAILED;
            return UsbFtdiEnum.FTDI_OK;
        }

        /// <summary>Writes count bytes; with all set, writing fewer is a failure.</summary>
        public UsbFtdiEnum WriteBytes(byte[] buffer, uint count, bool all)
        {
            uint written = 0;
            FTDI.FT_STATUS status = _ftdi.Write(buffer, count, ref written);
            if (status != FTDI.FT_STATUS.FT_OK || (all && written != count)) return UsbFtdiEnum.FTDI_FAILED;
            return UsbFtdiEnum.FTDI_OK;
        }
    }
}
