/*
 * Holds the fields of the 16-byte header that FirmwareDownloader.SendHeader packs and writes
 * before the firmware data. The constructor fixes every field except Hash_size, which takes the
 * package count of the file being sent.
 */
using System;

namespace MELLATRA.Tools
{
    public class BinHeader
    {
        #region PROPERTIES
        public Byte Aes_active { get; set; }
        public Byte Hash_active { get; set; }
        public Byte Reserved { get; set; }
        public Byte Aes_control { get; set; }
        public UInt16 Hash_size { get; set; }
        public UInt32 Hash_value1 { get; set; }
        public UInt32 Hash_value2 { get; set; }
        public UInt32 Reserved2 { get; set; }
        #endregion

        #region CTOR/DTOR

        public BinHeader(UInt16 npackages)
        {
            Aes_active = 0x1A;
            Hash_active = 0x03;
            Reserved = 0xFF;
            Aes_control = 0;
            Hash_size = npackages;
            Hash_value1 = 0;
            Hash_value2 = 0;
            Reserved2 = 0xFFFFFFFF;

        }
        #endregion
    }
}
