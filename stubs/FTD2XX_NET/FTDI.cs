/*
 * Stand-in for FTDI's .NET wrapper of its USB driver (FTD2XX_NET), which no package registry
 * serves. It holds only the members that MELLATRA.Business.UsbFtdi calls. Opening a device
 * connects to the board stand-in that is attached (Pe0003StandIn.Attached); the calls then move
 * bytes between the host and that device.
 */
using System.Text;

namespace FTD2XX_NET
{
    public class FTDI
    {
        public enum FT_STATUS
        {
            FT_OK,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED,
        }

        public class FT_PURGE
        {
            public const byte FT_PURGE_RX = 0x01;
            public const byte FT_PURGE_TX = 0x02;
        }

        private Pe0003StandIn _device;
        private uint _baudRate;
        private byte _dataBits, _stopBits, _parity;

        public FT_STATUS OpenByIndex(uint index)
        {
            // A single board can be attached, so only index 0 names a device.
            if (index != 0 || Pe0003StandIn.Attached == null) return FT_STATUS.FT_DEVICE_NOT_FOUND;
            _device = Pe0003StandIn.Attached;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetRxBytesAvailable(ref uint rxQueue)
        {
            if (_device == null) return FT_STATUS.FT_DEVICE_NOT_OPENED;
            rxQueue = (uint)_device.PendingToHost;
            return FT_STATUS.FT_OK;
        }

        /// <summary>Takes up to numBytesToRead bytes the device has sent, without waiting.</summary>
        public FT_STATUS Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            if (_device == null) return FT_STATUS.FT_DEVICE_NOT_OPENED;
            numBytesRead = (uint)_device.TakeToHost(dataBuffer, (int)numBytesToRead);
            return FT_STATUS.FT_OK;
        }

        /// <summary>Takes up to numBytesToRead bytes as ASCII text.</summary>
        public FT_STATUS Read(out string dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            byte[] bytes = new byte[numBytesToRead];
            FT_STATUS status = Read(bytes, numBytesToRead, ref numBytesRead);
            dataBuffer = Encoding.ASCII.GetString(bytes, 0, (int)numBytesRead);
            return status;
        }

        /// <summary>Drops the bytes waiting in the receive (FT_PURGE_RX) and transmit (FT_PURGE_TX) queues.</summary>
        public FT_STATUS Purge(uint purgemask)
        {
            if (_device == null) return FT_STATUS.FT_DEVICE_NOT_OPENED;
            _device.Purge((purgemask & FT_PURGE.FT_PURGE_RX) != 0, (purgemask & FT_PURGE.FT_PURGE_TX) != 0);
            return FT_STATUS.FT_OK;
        }

        /// <summary>The stand-in board's EEPROM user area is blank, so nothing is read.</summary>
        public FT_STATUS EEReadUserArea(byte[] userAreaDataBuffer, ref uint numBytesRead)
        {
            if (_device == null) return FT_STATUS.FT_DEVICE_NOT_OPENED;
            numBytesRead = 0;
            return FT_STATUS.FT_OK;
        }

        // The line to the stand-in has no speed or framing, so the serial settings are only kept.
        public FT_STATUS SetBaudRate(uint baudRate)
        {
            if (_device == null) return FT_STATUS.FT_DEVICE_NOT_OPENED;
            _baudRate = baudRate;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS SetDataCharacteristics(byte dataBits, byte stopBits, byte parity)
        {
            if (_device == null) return FT_STATUS.FT_DEVICE_NOT_OPENED;
            _dataBits = dataBits;
            _stopBits = stopBits;
            _parity = parity;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Write(byte[] dataBuffer, uint numBytesToWrite, ref uint numBytesWritten)
        {
            if (_device == null) return FT_STATUS.FT_DEVICE_NOT_OPENED;
            _device.ReceiveFromHost(dataBuffer, (int)numBytesToWrite);
            numBytesWritten = numBytesToWrite;
            return FT_STATUS.FT_OK;
        }
    }
}
