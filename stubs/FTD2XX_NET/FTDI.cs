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

        private Pe0003StandIn _device;

        public bool IsOpen
        {
            get { return _device != null; }
        }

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

        public FT_STATUS Write(byte[] dataBuffer, uint numBytesToWrite, ref uint numBytesWritten)
        {
            if (_device == null) return FT_STATUS.FT_DEVICE_NOT_OPENED;
            _device.ReceiveFromHost(dataBuffer, (int)numBytesToWrite);
            numBytesWritten = numBytesToWrite;
            return FT_STATUS.FT_OK;
        }
    }
}
