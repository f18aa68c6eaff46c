/*
 * Outcome of a UsbFtdi transfer.
 */
namespace MELLATRA.Business
{
    public enum UsbFtdiEnum
    {
        FTDI_OK,
        FTDI_FAILED,
        SUCCESS = FTDI_OK,
    }
}
