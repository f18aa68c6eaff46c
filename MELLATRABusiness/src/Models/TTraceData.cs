/*
 * One record of the board's trace buffer: a CBus access as the board recorded it. On the line a
 * record is 8 bytes: timestamp (16 bits, big-endian), CBus port, device, address, bytes per access
 * with 0x80 set for a write, and the data word (big-endian).
 */
namespace MELLATRA.Business.Models
{
    public class TTraceData
    {
        public const int SIZE = 8;

        public int Id { get; set; }
        public ushort Timestamp { get; set; }
        public byte CBus { get; set; }
        public byte Device { get; set; }
        public byte Address { get; set; }
        public byte BytesPerAccess { get; set; }
        public bool IsWrite { get; set; }
        public ushort Data { get; set; }
    }
}
