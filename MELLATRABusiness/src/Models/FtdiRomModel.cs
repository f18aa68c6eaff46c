/*
 * The FTDI EEPROM of the board, the type of FirmwareDownloader's _eeprom field, which nothing reads
 * or writes, so it holds nothing.
 */
namespace MELLATRA.Business.Models
{
    public class FtdiRomModel
    {
    }
}
