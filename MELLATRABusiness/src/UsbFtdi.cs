/*
 * The USB link to the PE0003 board: opens the board's FTDI device (the first one attached) and
 * moves bytes through FTDI's driver wrapper.
 */
using FTD2XX_NET;

namespace MELLATRA.Business
{
    public class UsbFtdi
    {
        /// <summary>Serial settings of the link once the firmware runs: 8 data bits, 1 stop bit, no parity.</summary>
        private const uint DEFAULT_BAUD_RATE = 115200;
        private const byte DATA_BITS_8 = 8, STOP_BITS_1 = 0, PARITY_NONE = 0;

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

        public FTDI.FT_STATUS Purge(uint mask)
        {
            return _ftdi.Purge(mask);
        }

        public FTDI.FT_STATUS Write(byte[] data, int count, ref uint written)
        {
            return _ftdi.Write(data, (uint)count, ref written);
        }

        public FTDI.FT_STATUS Read(out string text, uint count, ref uint read)
        {
            return _ftdi.Read(out text, count, ref read);
        }

        public UsbFtdiEnum ReadEEFTDIBuffer(byte[] buffer, ref uint size)
        {
            if (_ftdi.EEReadUserArea(buffer, ref size) != FTDI.FT_STATUS.FT_OK) return UsbFtdiEnum.FTDI_FAILED;
            return UsbFtdiEnum.SUCCESS;
        }

        public UsbFtdiEnum SetPortDefaultSetting()
        {
            if (_ftdi.SetBaudRate(DEFAULT_BAUD_RATE) != FTDI.FT_STATUS.FT_OK
                || _ftdi.SetDataCharacteristics(DATA_BITS_8, STOP_BITS_1, PARITY_NONE) != FTDI.FT_STATUS.FT_OK)
                return UsbFtdiEnum.FTDI_FAILED;
            return UsbFtdiEnum.FTDI_OK;
        }
    }
}
